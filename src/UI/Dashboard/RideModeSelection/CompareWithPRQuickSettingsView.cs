/*
 * Builds a titled on/off toggle that shows and edits whether the rider is compared with a personal
 * best. The view owns its controller. Initialize reads the controller's PersonalBestEnabled to
 * pick the starting toggle, then routes every toggle change back into that property, which saves
 * it.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class CompareWithPRQuickSettingsView : UIView
    {
        public UIToggleBar CompareWithPRToggleBar { get; private set; }
        public CompareWithPRQuickSettingsViewController Controller { get; private set; }
        
        private UILabel compareWithPRLabel;

        protected override void Awake()
        {
            // Initialize reads Controller, so it must exist before Initialize runs.
            Controller = AddComponent<CompareWithPRQuickSettingsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            compareWithPRLabel = LabelFactory.Create(transform);
            compareWithPRLabel.name = nameof(compareWithPRLabel);
            compareWithPRLabel.Color = Colors.White;
            compareWithPRLabel.Text = I18n.Dashboard.Get("quickSettingsCompareWithPRTitle");
            
            // The option order fixes what the index means: index 0 is the on label and index 1 the
            // off label.
            CompareWithPRToggleBar = ToggleBarFactory.Create(transform, new [] {I18n.General.Get("onLabel"), I18n.General.Get("offLabel")});
            CompareWithPRToggleBar.name = nameof(CompareWithPRToggleBar);
            
            // The index is set before the listener is attached, so this first selection is not
            // written back through the setter.
            CompareWithPRToggleBar.SelectedIndex = Controller.PersonalBestEnabled ? 0 : 1;
            CompareWithPRToggleBar.OnValueChanged.AddListener(i => Controller.PersonalBestEnabled = i switch
            {
                0 => true,
                1 => false,
                _ => throw new ArgumentOutOfRangeException()
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            compareWithPRLabel.TrimSize();

            CompareWithPRToggleBar.Top = compareWithPRLabel.Bottom + 8;
            CompareWithPRToggleBar.Width = Width;
            CompareWithPRToggleBar.Height = 48;
        }
    }
}
