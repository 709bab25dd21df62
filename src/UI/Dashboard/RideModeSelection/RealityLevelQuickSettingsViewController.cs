/*
 * Steps the saved reality level through the ordered list UserSettingsDataRemote.RealityLevels and
 * keeps the view's percentage label and the time-trial availability in step. Each change reads the
 * current level from remote settings and saves the neighbouring value. It then refreshes the label
 * and runs UpdateTimeTrialAvailabilityAction, which Start also does once.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class RealityLevelQuickSettingsViewController : ViewController
    {
        private IUserManager userManager;
        private RealityLevelQuickSettingsView view;
        public Action UpdateTimeTrialAvailabilityAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<RealityLevelQuickSettingsView>();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();
            
            UpdateRealityLevelIndicator();
            // The action must be assigned before Start, since invoking a null delegate throws.
            UpdateTimeTrialAvailabilityAction();
        }
        
        public void DecreaseRealityLevel()
        {
            var index = Array.IndexOf(Backend.User.Settings.UserSettingsDataRemote.RealityLevels, userManager.GetRemoteSettings().RealityLevel);
            // Already at the lowest level, or the level is not in the list.
            if (index <= 0)
            {
                return;
            }

            var newValue = Backend.User.Settings.UserSettingsDataRemote.RealityLevels[index - 1];
            userManager.Save((s) => s.RealityLevel = newValue);
            
            UpdateRealityLevelIndicator();
            UpdateTimeTrialAvailabilityAction();
        }
        
        public void IncreaseRealityLevel()
        {
            // A level missing from the list gives index -1, so increasing moves to the first
            // level; at the top level nothing changes.
            var index = Array.IndexOf(Backend.User.Settings.UserSettingsDataRemote.RealityLevels, userManager.GetRemoteSettings().RealityLevel);
            if (index >= Backend.User.Settings.UserSettingsDataRemote.RealityLevels.Length - 1)
            {
                return;
            }

            var newValue = Backend.User.Settings.UserSettingsDataRemote.RealityLevels[index + 1];
            userManager.Save((s) => s.RealityLevel = newValue);
            
            UpdateRealityLevelIndicator();
            UpdateTimeTrialAvailabilityAction();
        }

        private void UpdateRealityLevelIndicator()
        {
            // The stored level is multiplied by 100 for display, so a level of 1 shows as "100 %".
            view.UpdateRealityLevel($"{userManager.GetRemoteSettings().RealityLevel * 100} %");
        }
    }
}
