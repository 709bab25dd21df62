/*
 * An immutable room key made of a ride kind and a numeric id. It is written as a short then an
 * int, and ordered by kind, then by id.
 */
using System;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
	public struct RoomId : IComparable<RoomId>, IMPNetSerializable
	{
		public RoomId(RideKind kind, int id)
		{
			Kind = kind;
			Id = id;
		}
		/// <summary>
		/// The read-only properties can only be set in a constructor, so this one performs
		/// deserialization and Deserialize throws instead.
		/// </summary>
		public RoomId(NetDataReader r, uint version)
		{
			Kind = (RideKind)r.GetShort();
			Id = r.GetInt();
		}

		public RideKind Kind { get; }
		public int Id { get; }
		/// <summary>
		/// Ids of zero or below count as fake rooms.
		/// </summary>
		public bool IsFake => Id <= 0;

		public void Serialize(NetDataWriter w, uint version)
		{
			w.Put((short)Kind);
			w.Put(Id);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			throw new InvalidOperationException("use ctor to deserialize struct");
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}", Kind, Id);
		}

		public int CompareTo(RoomId other)
		{
			var kindComparison = Kind.CompareTo(other.Kind);
			if (kindComparison != 0) return kindComparison;
			return Id.CompareTo(other.Id);
		}
	}

}
