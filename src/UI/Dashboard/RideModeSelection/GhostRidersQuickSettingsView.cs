/*
 * Shows the ghost rider count as a value label inside a black rounded pill, between a minus and a
 * plus button. Button clicks go to the view's own controller, which saves the stepped count and
 * calls UpdateGhostRiderCount back on this view to refresh the label. The view holds no count
 * itself; it only displays what it is given.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class GhostRidersQuickSettingsView : UIView
    {
        public UIButton MinusButton { get; private set; }
        public UIButton PlusButton { get; private set; }
        
        private UILabel ghostRidersLabel;
        private UIView pillBackground;
        private UILabel ghostRidersValueLabel;
        /// <summary>
        /// Added in Awake and used by the button listeners; the controller in turn finds this view
        /// with GetComponent.
        /// </summary>
        private GhostRidersQuickSettingsViewController controller;

        protected override void Awake()
        {
            controller = AddComponent<GhostRidersQuickSettingsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Big label.
            ghostRidersLabel = LabelFactory.Create(transform);
            ghostRidersLabel.name = nameof(ghostRidersLabel);
            ghostRidersLabel.Color = Colors.White;
            ghostRidersLabel.Text = I18n.Dashboard.Get("quickSettingsGhostRidersTitle");

            // Floating big black background.
            pillBackground = Create<UIView>(transform);
            pillBackground.Height = 48;
            pillBackground.BackgroundColor = Colors.Black;
            // A radius of half the 48 height, 24, gives fully rounded ends.
            pillBackground.SetCornerRadius(pillBackground.Height / 2);

            // Value label.
            ghostRidersValueLabel = LabelFactory.Create(pillBackground.transform);
            ghostRidersValueLabel.name = nameof(ghostRidersValueLabel);
            ghostRidersValueLabel.Color = Colors.White;
            // Shown until the controller's Start pushes the stored count.
            ghostRidersValueLabel.Text = "0";

            // Plus button.
            PlusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "+", null, ButtonSize.Plain, ButtonStyle.Plain);
            PlusButton.name = nameof(PlusButton);
            PlusButton.Size = new Vector2(34, 34);
            
            PlusButton.OnClick.AddListener(() =>
            {
                controller.IncreaseGhostRidersCount();
            });
            
            // Minus button.
            MinusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "-", null, ButtonSize.Plain, ButtonStyle.Plain);
            MinusButton.name = nameof(MinusButton);
            MinusButton.Size = new Vector2(34, 34);
            
            MinusButton.OnClick.AddListener(() =>
            {
                controller.DecreaseGhostRidersCount();
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            ghostRidersLabel.TrimSize();
            // The value label is re-trimmed on every pass, so a wider number such as 10 stays
            // centred.
            ghostRidersValueLabel.TrimSize();

            pillBackground.Top = ghostRidersLabel.Bottom + 8;
            pillBackground.Width = Width;

            ghostRidersValueLabel.CenterY = pillBackground.Height / 2;
            ghostRidersValueLabel.CenterX = Width / 2;
            
            // With a 34-unit button in a 48-unit pill, an offset of 7 centres it vertically: (48 -
            // 34) / 2 = 7.
            MinusButton.Top = 7;
            MinusButton.Left = 7;
            
            PlusButton.Top = 7;
            PlusButton.Right = pillBackground.Right - 7;
        }

        public void UpdateGhostRiderCount(int count)
        {
            ghostRidersValueLabel.Text = count.ToString();
            // The text width may change, so a new layout pass is requested to re-trim and recentre
            // the label.
            NeedsLayoutChildren = true;
        }
    }
}
