/*
 * Identifies a token source by its Id and an optional ParentId. Two definitions are equal only
 * when both strings match, which makes them usable as dictionary keys. GetParentDefinition maps
 * the three well-known ids back to their shared instances and builds a parentless definition for
 * any other id. GetChildDefinition makes a definition whose parent is this one.
 */
using System;
using Sydenor.Backend.Common.Cancellation;

namespace Sydenor.Backend.Common.Cancellation
{
    public class TokenSourceDefinition : IEquatable<TokenSourceDefinition>
    {
        public TokenSourceDefinition(string id, string parentId = null)
        {
            Id = id;
            ParentId = parentId;
        }

        public string Id { get; }

        public string ParentId { get; }
        
        public bool Equals(TokenSourceDefinition other)
        {
            return Id == other?.Id && ParentId == other?.ParentId;
        }
        
        /// <summary>
        /// An empty ParentId counts as no parent, the same as null.
        /// </summary>
        public bool HasParent => !string.IsNullOrEmpty(ParentId);
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((TokenSourceDefinition) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal definitions hash alike.
            return ((Id != null ? Id.GetHashCode() : 0) * 397) ^ (ParentId != null ? ParentId.GetHashCode() : 0);
        }

        public TokenSourceDefinition GetParentDefinition()
        {
            // Example: for ("y", "x") this returns ("x", null), which is a different key from
            // ("x", "Root").
            return string.IsNullOrEmpty(ParentId) ? null : ParentId switch
            {
                CancellationTokenSourceDefinitions.RootTokenSourceId => CancellationTokenSourceDefinitions.RootTokenDefinition,
                CancellationTokenSourceDefinitions.ApiOperationTokenSourceId => CancellationTokenSourceDefinitions.OperationTokenDefinition,
                CancellationTokenSourceDefinitions.AuthApiOperationTokenSourceId => CancellationTokenSourceDefinitions.UserOperationTokenDefinition,
                _ => new TokenSourceDefinition(ParentId)
            };
        }

        public TokenSourceDefinition GetChildDefinition(string id)
        {
            return new TokenSourceDefinition(id, Id);
        }
    }
}
