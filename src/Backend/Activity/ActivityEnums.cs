/*
 * Defines the activity phases with the string names EnumMember gives them when serialized, and the
 * states an activity upload can be in.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
    public enum ActivityPhase
    {
        /// <summary>
        /// This member serializes as "activity", not as its member name.
        /// </summary>
        [EnumMember(Value = "activity")]
        Normal = 0,

        [EnumMember(Value = "warmUp")]
        Warmup,

        [EnumMember(Value = "coolDown")]
        Cooldown
    }

    public enum ActivityUploadState
    {
        None = 0,
        Uploading,
        Uploaded,
        Success,
        Error,
        Pending,
        DuplicateNotUploaded
    }
}
