using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI
{
    /// <summary>
    /// Shows the flag of a country given by its two-letter code, from the Flags resources; no code
    /// shows no flag.
    /// </summary>
    public class CountryFlagImage : UIRawImage
    {
        private const string FlagsResourcePath = "Flags/";

        private string countryCode;

        public string CountryCode
        {
            get => countryCode;
            set
            {
                countryCode = value;
                Texture = LoadFlag(value);
            }
        }

        /// <summary>
        /// The flag as a sprite covering the whole texture, or null for no code.
        /// </summary>
        public static Sprite CreateSprite(string countryCode)
        {
            var texture = LoadFlag(countryCode);
            return texture == null
                ? null
                : texture.CreateSprite();
        }

        public void SetNativeSize()
        {
            Size = NativeSize;
        }

        private static Texture2D LoadFlag(string countryCode)
        {
            return string.IsNullOrEmpty(countryCode)
                ? null
                : Resources.Load<Texture2D>(FlagsResourcePath + countryCode.ToLowerInvariant());
        }
    }
}
