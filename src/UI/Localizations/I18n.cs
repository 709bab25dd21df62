using Sydenor.Translation;

namespace Sydenor
{
    /// <summary>
    /// The app's translated texts: one bundle a screen area, all switched by Instance.SetLang.
    /// The first supported language is the default, whose texts ship in Resources/I18n.
    /// </summary>
    public class I18n : I18nManager
    {
        protected I18n() : base("en", "de", "fr")
        {
        }

        public static I18n Instance { get; } = new I18n();

        public static I18nBundle Other { get; } = Instance.Add(nameof(Other));
        public static I18nBundle Dashboard { get; } = Instance.Add(nameof(Dashboard));
        public static I18nBundle Workout { get; } = Instance.Add(nameof(Workout));
        public static I18nBundle Training { get; } = Instance.Add(nameof(Training));
        public static I18nBundle General { get; } = Instance.Add(nameof(General));
        public static I18nBundle Settings { get; } = Instance.Add(nameof(Settings));
        public static I18nBundle Route { get; } = Instance.Add(nameof(Route));
        public static I18nBundle Backend { get; } = Instance.Add(nameof(Backend));
    }
}

namespace Sydenor.UI.Localizations
{
    /// <summary>
    /// Another name for Sydenor.I18n.
    /// </summary>
    public class I18n : Sydenor.I18n
    {
    }
}

namespace Sydenor.Localization
{
    /// <summary>
    /// Another name for Sydenor.I18n.
    /// </summary>
    public class I18n : Sydenor.I18n
    {
    }
}
