using System.Globalization;

namespace Sydenor.Backend.Device.Ant.Extensions
{
    /// <summary>
    /// Readable names for ANT+ manufacturer ids.
    /// </summary>
    public static class ManufacturerExtensions
    {
        /// <summary>
        /// The id's name with underscores as spaces and words capitalised, e.g. wahoo_fitness gives
        /// "Wahoo Fitness"; an id missing from the list gives its number.
        /// </summary>
        public static string ManufacturerToString(this ManufacturerId id)
        {
            var name = id.ToString();
            if (ushort.TryParse(name, out _))
            {
                return name;
            }

            var words = name.Trim('_').Split('_');
            for (var i = 0; i < words.Length; i++)
            {
                if (words[i].Length > 0)
                {
                    words[i] = char.ToUpper(words[i][0], CultureInfo.InvariantCulture) + words[i].Substring(1);
                }
            }

            return string.Join(" ", words);
        }
    }
}
