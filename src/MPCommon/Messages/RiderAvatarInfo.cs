/*
 * Describes a rider's avatar for multiplayer messages as a preset id and an ordered list of parts,
 * each part made of three strings. Both types write their strings with LiteNetLib and map an empty
 * string read back to null. Equality treats a null Parts list like an empty one and compares parts
 * in order, so the same parts in another order are unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// The avatar a rider shows to others: a preset and the parts worn, each with its colour.
    /// </summary>
    public class RiderAvatarInfo : IMPNetSerializable, IEquatable<RiderAvatarInfo>
    {
        public string PresetId { get; set; }
        public List<RiderAvatarPartInfo> Parts { get; set; } = new List<RiderAvatarPartInfo>();

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(PresetId);
            // A null Parts list is written as an empty collection, so it reads back as an empty
            // list.
            w.PutCollection(version, Parts ?? new List<RiderAvatarPartInfo>());
        }

        /// <summary>
        /// Empty strings read back as null, as RiderInfo does for its names.
        /// </summary>
        public void Deserialize(NetDataReader r, uint version)
        {
            var presetId = r.GetString();
            PresetId = string.IsNullOrEmpty(presetId) ? null : presetId;
            // A fresh list is assigned before filling, so a previously assigned list is neither
            // changed nor appended to.
            Parts = new List<RiderAvatarPartInfo>();
            r.GetCollection(version, Parts);
        }

        public bool Equals(RiderAvatarInfo other)
        {
            if (other == null)
                return false;
            var parts = Parts ?? new List<RiderAvatarPartInfo>();
            var otherParts = other.Parts ?? new List<RiderAvatarPartInfo>();
            // String == compares values, and SequenceEqual calls RiderAvatarPartInfo.Equals on
            // each pair in order.
            return PresetId == other.PresetId && parts.SequenceEqual(otherParts);
        }

        public override bool Equals(object obj)
        {
            return obj is RiderAvatarInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds each part into the preset's hash by multiplying by 397 and XOR-ing.
                // Unchecked lets the products wrap instead of throwing. A null Parts list and an
                // empty one give the same hash, which matches Equals.
                var hashCode = PresetId?.GetHashCode() ?? 0;
                if (Parts != null)
                {
                    foreach (var part in Parts)
                        hashCode = (hashCode * 397) ^ part.GetHashCode();
                }
                return hashCode;
            }
        }
    }

    /// <summary>
    /// One avatar part: its category (jersey, helmet...), id and colour.
    /// </summary>
    public class RiderAvatarPartInfo : IMPNetSerializable, IEquatable<RiderAvatarPartInfo>
    {
        public string Category { get; set; }
        public string Id { get; set; }
        public string Color { get; set; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(Category);
            w.Put(Id);
            w.Put(Color);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            // Each received string goes through EmptyToNull, so an empty field becomes null.
            Category = EmptyToNull(r.GetString());
            Id = EmptyToNull(r.GetString());
            Color = EmptyToNull(r.GetString());
        }

        private static string EmptyToNull(string s) => string.IsNullOrEmpty(s) ? null : s;

        public bool Equals(RiderAvatarPartInfo other)
        {
            return other != null && Category == other.Category && Id == other.Id && Color == other.Color;
        }

        public override bool Equals(object obj)
        {
            return obj is RiderAvatarPartInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash is built from settable properties, so changing a part while it is a key
                // in a hash-based collection makes it unfindable there.
                var hashCode = Category?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ (Id?.GetHashCode() ?? 0);
                return (hashCode * 397) ^ (Color?.GetHashCode() ?? 0);
            }
        }
    }
}
