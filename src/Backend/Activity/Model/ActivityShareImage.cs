/*
 * Image of an activity used for sharing, tagged with a share type and the activity it belongs to.
 * The Texture2D constructor encodes the texture to PNG bytes.
 */
using System;

namespace Sydenor.Backend.Activity.Model
{
    public class ActivityShareImage : ImageBase
    {
        public ActivityShareImageType Type { get; }

        public ActivityData Activity { get; }

        public ActivityShareImage(string name, ActivityShareImageType type, byte[] imageData, ActivityData activity) : base(name, imageData)
        {
            Type = type;
            Activity = activity;
        }

        public ActivityShareImage(string name, ActivityShareImageType type, UnityEngine.Texture2D imageData, ActivityData activity)
            : this(name, type, imageData.EncodeToPNG(), activity)
        {
        }

        /// <summary>
        /// Null parts fall back to "no name", 0 bytes and "none", so ToString never fails on a
        /// partly filled image.
        /// </summary>
        public override string ToString() => $"ActivityShareImage \"{Name ?? "no name"}\" {{ {ImageData?.Length ?? 0} bytes, Activity local id {Activity?.LocalId.ToString() ?? "none"} }}";

        public string TypeAsString() => Type.ImageTypeToString();
    }
    
    public static class ActivityShareImageTypeExtension
    {
        public static string ImageTypeToString(this ActivityShareImageType me)
        {
            // Types without a mapping give an empty string.
            return me switch
            {
                ActivityShareImageType.LevelUp => "levelUp",
                ActivityShareImageType.PersonalRecord => "personalRecord",
                _ => string.Empty
            };
        }
    }
}
