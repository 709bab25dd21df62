using System;
using PeldaRia.Assetbundles;

namespace PeldaRia.AR
{
    /// <summary>
    /// The avatar part categories as the avatar data names them, and their part types.
    /// </summary>
    public static class AvatarConstants
    {
        /// <summary>
        /// Every category, in the order of <see cref="PartType"/>.
        /// </summary>
        public static readonly string[] AllCategoriesStrings =
        {
            "jersey", "bibs", "helmet", "shoes", "glasses", "gloves", "socks", "body", "watch", "wheels", "frame", "hair", "head"
        };

        private static readonly PartType[] Types =
        {
            PartType.Jersey, PartType.Bibs, PartType.Helmet, PartType.Shoes, PartType.Glasses, PartType.Gloves, PartType.Socks,
            PartType.BodyType, PartType.Watch, PartType.Wheels, PartType.Frame, PartType.Hair, PartType.Head
        };

        /// <summary>
        /// The part type of a category; an unknown category throws ArgumentException.
        /// </summary>
        public static PartType StringToPartType(string category)
        {
            var index = Array.IndexOf(AllCategoriesStrings, category);
            if (index < 0)
            {
                throw new ArgumentException("Unknown avatar part category: " + category, nameof(category));
            }

            return Types[index];
        }
    }
}
