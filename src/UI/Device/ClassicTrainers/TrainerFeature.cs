/*
 * Holds one row of the features list: a fixed feature type and display name, plus a selected value
 * that the controller overwrites whenever the user picks one. The value is null while nothing has
 * been chosen.
 */
namespace Sydenor.UI.Device.ClassicTrainers
{
    public class TrainerFeature
    {
        public TrainerFeatureType TrainerFeatureType { get; }
        public string FeatureName { get; }
        public string SelectedValue { get; set; }

        public TrainerFeature(TrainerFeatureType trainerFeatureType, string featureName, string selectedValue = null)
        {
            TrainerFeatureType = trainerFeatureType;
            FeatureName = featureName;
            SelectedValue = selectedValue;
        }
    }
}
