/*
 * A sign-up step that lists three requirements before the user looks for a trainer. Awake attaches
 * an AutoscanCheckScreenController. Initialize then builds a close button, a header, a subtitle,
 * three numbered requirement cards from the subclass factory, a start-scan button, a
 * manual-connection button and a hint, and binds both action buttons to the controller. The
 * controller calls SetState whenever adapter availability changes. LayoutChildren stacks the
 * header, subtitle and cards down from the logo using spacings supplied by the subclass, and pins
 * the action buttons to the bottom corners.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AutoscanCheckScreenBase : BaseSignUpScreen
    {
        /// <summary>
        /// The margin between the screen edges and the logo, header, cards, close button and bottom
        /// buttons.
        /// </summary>
        private const int Inset = 72;
        private const string CloseImagePath = "Images/Common/close-segmentation";
        private const string CheckImagePath = "Images/Common/check-circle";

        private UILabel connectTrainerHeader;
        private UILabel connectTrainerCheckLabel;
        private AutoscanCheckCardBase requirementCard1;
        private AutoscanCheckCardBase requirementCard2;
        private AutoscanCheckCardBase requirementCard3;
        protected UIButton StartScanButton;
        protected UIButton ConnectManuallyButton;
        private UILabel connectManuallyHint;
        
        protected UIButton CloseButton;
        /// <summary>
        /// Added in Awake. Initialize binds button listeners to its methods, so it must exist
        /// before Initialize runs.
        /// </summary>
        protected AutoscanCheckScreenController controller;

        protected abstract int HeaderFontSize();
        protected abstract int SubtitleFontSize();
        protected abstract AutoscanCheckCardBase CreateCheckCard(string name);
        /// <summary>
        /// Must return at least three entries, or LayoutChildren indexes past the end. Index 0 is
        /// the gap from header to subtitle, index 1 the gap from logo to header and between cards,
        /// and index 2 the gap from subtitle to the first card.
        /// </summary>
        protected abstract int[] GetLayoutVerticalSpaces();

        protected override void Awake()
        {
            base.Awake();
            
            controller = this.AddComponent<AutoscanCheckScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The factory gets no text or icon. A 19x19 icon is then set inside a 48x48 button
            // with a clear background.
            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(19, 19);
            CloseButton.Icon = Resources.Load<Sprite>(CloseImagePath);
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(Close);
            CloseButton.GetAnalytics().Init("ConnectTrainer_ExitScreen",
                "AutoscanCheckScreen_CloseButton");

            connectTrainerHeader = LabelFactory.Create(transform, I18n.Other.Get("autoscanCheckTitle"), HeaderFontSize(), Fonts.WorkSansBlack);
            connectTrainerHeader.name = "connectTrainerHeader";
            connectTrainerHeader.Color = Colors.White;
            // This size is only a starting value, because LayoutChildren calls TrimSize to fit the
            // label to its text.
            connectTrainerHeader.Size = new Vector2(600, 48);
            connectTrainerHeader.Alignment = TextAnchor.MiddleLeft;
            
            connectTrainerCheckLabel = LabelFactory.Create(transform, I18n.Other.Get("autoscanCheckSubTitle"), SubtitleFontSize(), Fonts.WorkSansBlack);
            connectTrainerCheckLabel.name = "connectTrainerCheckLabel";
            connectTrainerCheckLabel.Color = Colors.White;
            connectTrainerCheckLabel.Size = new Vector2(1000, 32);
            connectTrainerCheckLabel.Alignment = TextAnchor.MiddleLeft;

            requirementCard1 = CreateCheckCard("requirementCard1");
            // Only the first card gets a right image, a green check. Cards 2 and 3 pass null, so
            // Set hides their right image. SetState later turns the check on or off.
            requirementCard1.Set(1.ToString(), CheckImagePath, I18n.Other.Get("autoscanCheckTurnOnAdapterLabel"));
            requirementCard1.IconRight.Color = Colors.Green;

            requirementCard2 = CreateCheckCard("requirementCard2");
            requirementCard2.Set(2.ToString(), null, I18n.Other.Get("autoscanCheckTurnOnTrainerLabel"));
            
            requirementCard3 = CreateCheckCard("requirementCard3");
            requirementCard3.Set(3.ToString(), null, I18n.Other.Get("autoscanCheckPedalTrainerLabel"));
            
            StartScanButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("autoscanCheckStartScanButton"));
            StartScanButton.name = "StartScanButton";
            StartScanButton.OnClick.AddListener(controller.StartAutoscan);
            StartScanButton.GetAnalytics().Init("ConnectTrainer_StartLookingForTrainer",
                "AutoscanCheckScreen_StartScanButton");

            ConnectManuallyButton = ButtonFactory.CreateWithBorder(transform, I18n.Other.Get("autoscanCheckManualScanButton"), Colors.White8, Colors.White80, Colors.White80);
            ConnectManuallyButton.name = "ConnectManuallyButton";
            ConnectManuallyButton.OnClick.AddListener(controller.StartManualConnection);
            ConnectManuallyButton.GetAnalytics().Init("ConnectTrainer_ConnectTrainerManually",
                "AutoscanCheckScreen_ConnectManuallyButton");

            connectManuallyHint = LabelFactory.Create(transform, I18n.Other.Get("autoscanCheckManualScanLabel"), 14, Fonts.WorkSansBlack);
            connectManuallyHint.name = "connectManuallyHint";
            connectManuallyHint.Color = Colors.White;
            connectManuallyHint.Size = new Vector2(200, 60);
            connectManuallyHint.Alignment = TextAnchor.MiddleLeft;
            // The hint wraps within 200 pixels of width, and any lines beyond the 60-pixel height
            // are cut off.
            connectManuallyHint.HorizontalOverflow = HorizontalWrapMode.Wrap;
            connectManuallyHint.VerticalOverflow = VerticalWrapMode.Truncate;
        }
        
        /// <summary>
        /// When isAdapterOn is false, the first card's check is hidden and cards 2 and 3 and both
        /// action buttons stop being interactable. The close button and card 1's interactability
        /// are never changed here.
        /// </summary>
        public virtual void SetState(bool isAdapterOn)
        {
            requirementCard1.IconRight.Active = isAdapterOn;
            requirementCard2.Interactable = isAdapterOn;
            requirementCard3.Interactable = isAdapterOn;
            StartScanButton.Interactable = isAdapterOn;
            ConnectManuallyButton.Interactable = isAdapterOn;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var spaceHeights = GetLayoutVerticalSpaces();
            
            SydenorLogoImage.Top = Inset;
            SydenorLogoImage.Left = Inset;

            connectTrainerHeader.TrimSize();
            // For example, with spacings {8, 24, 40} and the logo's bottom at 92, the header top
            // is 92 + 24 = 116 and the subtitle follows 8 pixels below the header.
            connectTrainerHeader.Top = SydenorLogoImage.Bottom + spaceHeights[1];
            connectTrainerHeader.Left = Inset;

            connectTrainerCheckLabel.TrimSize();
            connectTrainerCheckLabel.Top = connectTrainerHeader.Bottom + spaceHeights[0];
            connectTrainerCheckLabel.Left = Inset;

            // The cards span the width between the two insets: on a 1920-wide screen that is 1920
            // - 144 = 1776.
            requirementCard1.Width =  Width - Inset * 2;
            requirementCard1.Top = connectTrainerCheckLabel.Bottom + spaceHeights[2];
            requirementCard1.Left = Inset;

            requirementCard2.Width =  Width - Inset * 2;
            requirementCard2.Top = requirementCard1.Bottom + spaceHeights[1];
            requirementCard2.Left = Inset;
            
            requirementCard3.Width =  Width - Inset * 2;
            requirementCard3.Top = requirementCard2.Bottom + spaceHeights[1];
            requirementCard3.Left = Inset;

            CloseButton.Top = Inset;
            CloseButton.Right = Width - Inset;

            StartScanButton.Bottom = Height - Inset;
            StartScanButton.Right = Width - Inset;

            ConnectManuallyButton.Bottom = Height - Inset;
            ConnectManuallyButton.Left = Inset;

            // The hint sits 25 pixels to the right of the manual button and is centered on it
            // vertically.
            connectManuallyHint.CenterY = ConnectManuallyButton.CenterY;
            connectManuallyHint.Left = ConnectManuallyButton.Right + 25;
        }
    }
}
