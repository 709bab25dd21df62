/*
 * Defines share-image kinds and training types, with each training type's serialized string given
 * by EnumMember.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    /// <summary>
    /// These members have no EnumMember attributes, so they serialize by name or number.
    /// </summary>
    public enum ActivityShareImageType
    {
        LevelUp = 0,
        PersonalRecord
    }

    public enum ActivityTrainingType
    {
        /// <summary>
        /// Unspecified serializes as "unknown".
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unspecified = 0,

        [EnumMember(Value = "freeride")]
        FreeRide,

        [EnumMember(Value = "route")]
        Route,

        /// <summary>
        /// The serialized value is "routeTimetrial" with a lowercase t, and string matching must
        /// use that exact casing.
        /// </summary>
        [EnumMember(Value = "routeTimetrial")]
        RouteTimeTrial,

        [EnumMember(Value = "workout")]
        Workout,

        [EnumMember(Value = "workoutFtpTest")]
        WorkoutFtpTest,

        [EnumMember(Value = "race")]
        Race,

        [EnumMember(Value = "groupRide")]
        GroupRide,

        [EnumMember(Value = "instantRide")]
        InstantRide
    }
}
