/*
 * Steps the saved ghost rider count through the fixed list
 * UserSettingsDataRemote.GhostRiderCountValues, one position per call, and mirrors the result on
 * the view. The count is never cached here. Each step reads the current value from the user
 * manager's remote settings, saves the neighbouring value, then reads again to refresh the view.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class GhostRidersQuickSettingsViewController : ViewController
    {
        private IUserManager userManager;
        private GhostRidersQuickSettingsView view;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<GhostRidersQuickSettingsView>();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();
            
            UpdateGhostRiderCount();
        }

        private void UpdateGhostRiderCount()
        {
            view.UpdateGhostRiderCount(userManager.GetRemoteSettings().GhostRiderCount);
        }

        public void DecreaseGhostRidersCount()
        {
            var index = Array.IndexOf(UserSettingsDataRemote.GhostRiderCountValues, userManager.GetRemoteSettings().GhostRiderCount);
            // Already at the first allowed value, or the count is not in the list.
            if (index <= 0)
            {
                return;
            }

            var newValue = UserSettingsDataRemote.GhostRiderCountValues[index - 1];
            userManager.Save((s) => s.GhostRiderCount = newValue);
            
            UpdateGhostRiderCount();
        }
        
        public void IncreaseGhostRidersCount()
        {
            // If the current count is not in the list, IndexOf gives -1 and the step goes to the
            // first allowed value; at the last value nothing happens.
            var index = Array.IndexOf(UserSettingsDataRemote.GhostRiderCountValues, userManager.GetRemoteSettings().GhostRiderCount);
            if (index >= UserSettingsDataRemote.GhostRiderCountValues.Length - 1)
            {
                return;
            }

            var newValue = UserSettingsDataRemote.GhostRiderCountValues[index + 1];
            userManager.Save((s) => s.GhostRiderCount = newValue);
            
            // The label is refreshed from the settings read after Save, not from newValue.
            UpdateGhostRiderCount();
        }
    }
}
