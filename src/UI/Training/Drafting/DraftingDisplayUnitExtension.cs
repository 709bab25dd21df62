/*
 * Turns a drafting display unit into its localized settings label. Any value other than Percent or
 * Watt yields the fixed, untranslated text Unknown value.
 */
namespace Sydenor.UI.Training.Drafting
{
    public static class DraftingDisplayUnitExtension
    {
        public static string HumanReadableValue(this DraftingDisplayUnit thiz)
        {
            switch (thiz)
            {
                case DraftingDisplayUnit.Percent:
                    return I18n.Settings.Get("settingsDraftingSavingPercent");
                case DraftingDisplayUnit.Watt:
                    return I18n.Settings.Get("settingsDraftingSavingWatt");
                default:
                    return "Unknown value";
            }
        }
    }
}
