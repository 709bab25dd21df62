/*
 * Runs the two-step classic trainer picker. The brand screen is seeded with the bike device set's
 * current trainer. Picking a model opens the features screen for it. Confirming features closes
 * both screens, writes the tire size and trainer data back to the bike device set if there is one,
 * and then calls finalAction. Cancel on either screen closes only that screen, so cancelling
 * features returns to the brand list, and finalAction is not called.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Device.Trainers.Extensions;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Device.ClassicTrainers;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public static class ScreensHelper
    {
        public static void ShowClassicTrainerSelectionScreen(DeviceSetManager deviceSetManager, ScreensController screensController, Action finalAction)
        {
            // The null check runs before any screen is built or pushed, so a bad call leaves the
            // screen stack untouched.
            if (finalAction == null)
            {
                throw new ArgumentNullException(nameof(finalAction));
            }

            var trainerHelper = CreateClassicTrainerHelper(deviceSetManager);

            var brandScreen = SelectTrainerBrandScreen.CreateScreen(trainerHelper);

            // The brand controller passes the helper it has been editing in place, with Brand and
            // Name already set by the user's picks.
            brandScreen.Controller.OkAction = trainer =>
            {
                var featuresScreen = SelectTrainerFeaturesScreen.CreateScreen(trainer);

                featuresScreen.Controller.OkAction = finalClassicTrainerHelper =>
                {
                    // Both screens close before settings are written, so the stack is back where
                    // it was when finalAction runs.
                    featuresScreen.Close();
                    brandScreen.Close();

                    var bikeDeviceSet = deviceSetManager.BikeDeviceSet;
                    // With no bike device set, the chosen values are dropped, but finalAction
                    // still runs.
                    if ( bikeDeviceSet != null )
                    {
                        bikeDeviceSet.TireSize      = finalClassicTrainerHelper.TireSize;
                        bikeDeviceSet.ClassicTrainer = finalClassicTrainerHelper.TrainerData;
                    }
                    
                    finalAction();
                };
                
                featuresScreen.Controller.CancelAction = () =>
                {
                    featuresScreen.Close();
                };

                screensController.Push(featuresScreen);
            };

            brandScreen.Controller.CancelAction = () =>
            {
                brandScreen.Close();
            };
            
            screensController.Push(brandScreen);
        }

        /// <summary>
        /// Copies the current selection into a fresh helper. Each field is null when the bike
        /// device set or its classic trainer is missing, and the brand screen then preselects
        /// nothing.
        /// </summary>
        public static ClassicTrainerHelper CreateClassicTrainerHelper(DeviceSetManager deviceSetManager)
        {
            return new ClassicTrainerHelper
            {
                Brand           = deviceSetManager.BikeDeviceSet?.ClassicTrainer?.Brand,
                Name            = deviceSetManager.BikeDeviceSet?.ClassicTrainer?.Name,
                ResistanceLevel = deviceSetManager.BikeDeviceSet?.ClassicTrainer?.ResistanceLevel,
                TireSize        = deviceSetManager.BikeDeviceSet?.TireSize
            };
        }
    }
}
