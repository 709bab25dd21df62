// Stand-in for the Unity engine: UnityEngine.Serialization.
using System;

namespace UnityEngine.Serialization
{
    /// <summary>Names a field's earlier serialized name.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
