/*
 * Lays out four 198 by 80 quick-setting panels in one centred horizontal row, with 24 units
 * between them. Set hands the route id and a time-trial callback to the child panels and can
 * remove the ghost riders panel. ShowPROption shows or hides the personal-best panel, which starts
 * hidden.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class QuickSettingsView : UIView
    {
        public VirtualPartnersQuickSettingsView VirtualPartnersView { get; private set; }
        public RealityLevelQuickSettingsView RealityLevelView { get; private set; }
        public GhostRidersQuickSettingsView GhostRidersView { get; private set; }
        public CompareWithPRQuickSettingsView CompareWithPRView { get; private set; }

        private HorizontalLayoutGroup layout;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.White8;
            
            layout = AddComponent<HorizontalLayoutGroup>();
            
            VirtualPartnersView = Create<VirtualPartnersQuickSettingsView>(transform, "VirtualPartnersView");
            VirtualPartnersView.Size = new Vector2(198f, 80);
            
            GhostRidersView = Create<GhostRidersQuickSettingsView>(transform, "GhostRidersView");
            GhostRidersView.Size = new Vector2(198f, 80);

            RealityLevelView = Create<RealityLevelQuickSettingsView>(transform, "RealityLevelView");
            RealityLevelView.Size = new Vector2(198f, 80);

            CompareWithPRView = Create<CompareWithPRQuickSettingsView>(transform, "CompareWithPRView");
            CompareWithPRView.Size = new Vector2(198f, 80);
            // Stays hidden until ShowPROption is called with true.
            CompareWithPRView.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Child control is off, so the layout group positions the panels without overriding
            // their fixed sizes.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.spacing = 24;
            layout.childAlignment = TextAnchor.MiddleCenter;
        }

        public void Set(int routeId, bool showGhostRidersView, Action timeTrialAvailabilityAction)
        {
            VirtualPartnersView.Set(routeId);
            // The reality level controller calls this action in its Start and after every level
            // step, so it must be assigned before that Start runs.
            RealityLevelView.Controller.UpdateTimeTrialAvailabilityAction = timeTrialAvailabilityAction;
            
            if (!showGhostRidersView)
            {
                // DestroyImmediate removes the panel at once rather than at frame end. The
                // property becomes null, so later users must check it.
                DestroyImmediate(GhostRidersView.gameObject);
                GhostRidersView = null;
            }
        }

        public void ShowPROption(bool pbExists)
        {
            CompareWithPRView.Active = pbExists;
        }
    }
}
