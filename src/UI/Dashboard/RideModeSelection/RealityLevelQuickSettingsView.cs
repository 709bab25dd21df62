/*
 * Shows the reality level as text inside a black rounded pill, between a minus and a plus button,
 * under a title label. The view creates its controller in Awake and exposes it, so the parent
 * panel can set its time-trial callback. Button clicks call the controller's step methods, and the
 * controller writes the formatted level back through UpdateRealityLevel.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class RealityLevelQuickSettingsView : UIView
    {
        public UIButton MinusButton { get; private set; }
        public UIButton PlusButton { get; private set; }
        /// <summary>
        /// Public so QuickSettingsView can assign UpdateTimeTrialAvailabilityAction on it.
        /// </summary>
        public RealityLevelQuickSettingsViewController Controller { get; private set; }
        
        private UILabel realityLevelLabel;
        private UIView pillBackground;
        private UILabel realityLevelValueLabel;

        protected override void Awake()
        {
            Controller = AddComponent<RealityLevelQuickSettingsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Big label.
            realityLevelLabel = LabelFactory.Create(transform);
            realityLevelLabel.name = nameof(realityLevelLabel);
            realityLevelLabel.Color = Colors.White;
            realityLevelLabel.Text = I18n.Dashboard.Get("quickSettingsRealityLevelTitle");

            // Floating big black background.
            pillBackground = Create<UIView>(transform);
            pillBackground.Height = 48;
            pillBackground.BackgroundColor = Colors.Black;
            // Half the 48 height, 24, rounds both ends of the pill fully.
            pillBackground.SetCornerRadius(pillBackground.Height / 2);

            // Value label.
            realityLevelValueLabel = LabelFactory.Create(pillBackground.transform);
            realityLevelValueLabel.name = nameof(realityLevelValueLabel);
            realityLevelValueLabel.Color = Colors.White;
            // Shown until the controller's Start supplies the formatted level.
            realityLevelValueLabel.Text = "0";

            // Plus button.
            PlusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "+", null, ButtonSize.Plain, ButtonStyle.Plain);
            PlusButton.name = nameof(PlusButton);
            PlusButton.Size = new Vector2(34, 34);
            
            PlusButton.OnClick.AddListener(() =>
            {
                Controller.IncreaseRealityLevel();
            });
            
            // Minus button.
            MinusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "-", null, ButtonSize.Plain, ButtonStyle.Plain);
            MinusButton.name = nameof(MinusButton);
            MinusButton.Size = new Vector2(34, 34);
            
            MinusButton.OnClick.AddListener(() =>
            {
                Controller.DecreaseRealityLevel();
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            realityLevelLabel.TrimSize();
            // Re-trimmed on each pass because value text such as "100 %" changes width.
            realityLevelValueLabel.TrimSize();

            pillBackground.Top = realityLevelLabel.Bottom + 8;
            pillBackground.Width = Width;

            // Centred inside the pill; because the pill spans the full view width, half of Width
            // is also the pill's middle.
            realityLevelValueLabel.CenterY = pillBackground.Height / 2;
            realityLevelValueLabel.CenterX = Width / 2;
            
            // Offsets of 7 centre the 34-unit buttons in the 48-unit pill: (48 - 34) / 2 = 7.
            MinusButton.Top = 7;
            MinusButton.Left = 7;
            
            PlusButton.Top = 7;
            PlusButton.Right = pillBackground.Right - 7;
        }

        public void UpdateRealityLevel(string value)
        {
            realityLevelValueLabel.Text = value;
            // Asks for a layout pass so the new text is re-trimmed and recentred.
            NeedsLayoutChildren = true;
        }
    }
}
