/*
 * Runs a dialog for editing FTP. An integer field is checked against the UserData.MmdFtp range on
 * every change, which toggles the error label, the border colour and the second dialog button. The
 * auto-estimate button fills the field with the value passed to SetEstimatedFtp and reveals a
 * description of it. AdjustHeight adds each visible element to the base height, and LayoutChildren
 * stacks the elements below the message label at a fixed width of 440. UpdateNavigation links the
 * field, the estimate button and the dialog buttons for directional navigation.
 */
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Dialogs;
using TMPro;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class ChangeFtpDialog : BaseDialog
    {
        private const int DefaultMaxWidth = 440;
        private const int DefaultSpacing = 24;
        private static readonly Insets DefaultInsets = new Insets(32);

        private UIInputField ftpInputField;
        private UIButton autoEstimateButton;
        private UILabel autoEstimateDescriptionLabel;
        private UILabel ftpOutOfRangeLabel;

        /// <summary>
        /// Zero until SetEstimatedFtp is called, so ShowEstimation before then writes 0 into the
        /// field.
        /// </summary>
        private int estimatedFtp;

        public int Ftp
        {
            // The value round-trips through the field's text; there is no separate stored number.
            get => int.Parse(ftpInputField.Text);
            set => ftpInputField.Text = value.ToString();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            MaxWidth = DefaultMaxWidth;

            ftpInputField = InputFieldFactory.Workouts.Create(transform);
            ftpInputField.name = nameof(ftpInputField);
            // The width is the dialog width less the horizontal insets, so the field fills the
            // content area.
            ftpInputField.Size = new UnityEngine.Vector2(MaxWidth - Insets.leftRight, 56);
            // IntegerNumber restricts typing to an optional sign and digits.
            ftpInputField.ContentType = TMP_InputField.ContentType.IntegerNumber;
            ftpInputField.OnValueChanged.AddListener(OnFtpInputFieldValueChanged);

            autoEstimateButton = ButtonFactory.CreateTransparent(transform, I18n.Workout.Get("autoEstimate"), size: ButtonSize.Plain);
            autoEstimateButton.name = nameof(autoEstimateButton);
            autoEstimateButton.Label.Color = Colors.Workouts.Jonquil;
            autoEstimateButton.OnClick.AddListener(ShowEstimation);

            autoEstimateDescriptionLabel = UIRect.Create<UILabel>(transform);
            autoEstimateDescriptionLabel.name = nameof(autoEstimateDescriptionLabel);
            LabelFactory.Workouts.SetDialogMessageStyle(autoEstimateDescriptionLabel);
            autoEstimateDescriptionLabel.EnableWordWrapping = true;
            autoEstimateDescriptionLabel.Hidden = true;

            ftpOutOfRangeLabel = LabelFactory.Create(transform, 16, font: Fonts.Workouts.Roboto400);
            ftpOutOfRangeLabel.name = nameof(ftpOutOfRangeLabel);
            // The range bounds are formatted in once, when the dialog is created.
            ftpOutOfRangeLabel.Text = string.Format(I18n.Workout.Get("ftpOutOfRange"), UserData.MmdFtp.Min, UserData.MmdFtp.Max);
            ftpOutOfRangeLabel.Color = Colors.Workouts.ImperialRed;
            ftpOutOfRangeLabel.TrimSize();
            ftpOutOfRangeLabel.Hidden = true;
        }

        private void ShowFtpErrorMessage(bool show)
        {
            if (show)
            {
                ftpInputField.BorderColor = Colors.Workouts.ImperialRed;
            }
            else
            {
                ftpInputField.BorderColor = Colors.Workouts.White24;
            }

            // Toggling Active changes whether AdjustHeight counts this label.
            ftpOutOfRangeLabel.Active = show;
            ftpInputField.OnDeselected.AddListener(i => i.BorderWidth = show ? 1 : 0);

            AdjustHeight();
        }

        private void OnFtpInputFieldValueChanged(string s)
        {
            // The text must parse and also fall inside the range; empty text fails the parse and
            // shows the error.
            if (int.TryParse(s, out var ftp) && UserData.MmdFtp.IsValid(ftp))
            {
                ShowFtpErrorMessage(false);

                // The count check skips dialogs with fewer than two buttons. The second button is
                // enabled only for valid values.
                if (buttons.Count > 1 && buttons[1] != null)
                {
                    buttons[1].Interactable = true;
                }

                // For example, with an estimate of 250, typing 250 hides the button and 251 shows
                // it again.
                autoEstimateButton.Active = ftp != estimatedFtp;
            }
            else
            {
                ShowFtpErrorMessage(true);

                if (buttons.Count > 1 && buttons[1] != null)
                {
                    buttons[1].Interactable = false;
                }

                // The button stays offered while the input is invalid, so the estimate can replace
                // a bad value.
                autoEstimateButton.Active = true;
            }
        }

        public void SetEstimatedFtp(int estimatedFtp)
        {
            this.estimatedFtp = estimatedFtp;
            // The description is formatted here, so it is ready before ShowEstimation reveals it.
            autoEstimateDescriptionLabel.Text = string.Format(I18n.Workout.Get("autoEstimateDescription"), estimatedFtp);
        }

        private void ShowEstimation()
        {
            autoEstimateDescriptionLabel.Active = true;
            autoEstimateButton.Active = false;
            // The button is hidden before Ftp is assigned, so it ends up hidden when the field
            // equals the estimate.
            Ftp = estimatedFtp;
            AdjustHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The field sits 16 below the message label. The estimate button is vertically centred
            // on it and flush with its right edge.
            ftpInputField.Top = messageLabel.Bottom + 16;
            ftpInputField.Left = Insets.left;
            
            autoEstimateButton.CenterY = ftpInputField.CenterY;
            autoEstimateButton.Right = ftpInputField.Right;
            
            ftpOutOfRangeLabel.Left = Insets.left;
            ftpOutOfRangeLabel.Top = ftpInputField.Bottom + 8;

            autoEstimateDescriptionLabel.Left = Insets.left;
            // The description goes below the error label when it is shown, otherwise below the
            // field, then a 24 gap.
            autoEstimateDescriptionLabel.Top = (ftpOutOfRangeLabel.Active ? ftpOutOfRangeLabel.Bottom : ftpInputField.Bottom) + Spacing;
        }

        protected override void AdjustHeight()
        {
            base.AdjustHeight();

            // The fields are null until Initialize creates them.
            if (ftpInputField != null)
            {
                // For example, a 56-high field adds 80, and each visible label adds its height
                // plus 24.
                Height += ftpInputField.Height + Spacing;
            }

            if (ftpOutOfRangeLabel != null && ftpOutOfRangeLabel.Active)
            {
                Height += ftpOutOfRangeLabel.Height + Spacing;
            }

            if (autoEstimateDescriptionLabel != null && autoEstimateDescriptionLabel.Active)
            {
                Height += autoEstimateDescriptionLabel.Height + Spacing;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Each label is first fitted to its text, then rewrapped if it exceeds the content width.
        /// For example, a 500-wide label with 64 of insets exceeds 440 and is trimmed to 376.
        /// </summary>
        public override void SetPreferredSize()
        {
            if (titleLabel != null)
            {
                titleLabel.TrimSize();
            }

            if (messageLabel != null)
            {
                messageLabel.TrimSize();
            }

            if (autoEstimateDescriptionLabel != null)
            {
                autoEstimateDescriptionLabel.TrimSize();
            }

            if (MaxWidth > 0)
            {
                if (titleLabel != null && titleLabel.Width + Insets.leftRight > MaxWidth)
                {
                    titleLabel.TrimSize(MaxWidth - Insets.leftRight);
                }

                if (messageLabel != null && messageLabel.Width + Insets.leftRight > MaxWidth)
                {
                    messageLabel.TrimSize(MaxWidth - Insets.leftRight);
                }

                if (autoEstimateDescriptionLabel != null && autoEstimateDescriptionLabel.Width + Insets.leftRight > MaxWidth)
                {
                    autoEstimateDescriptionLabel.TrimSize(MaxWidth - Insets.leftRight);
                }
            }

            foreach (var button in buttons)
            {
                button.SetPreferredWidth();
            }

            AdjustWidth();
            AdjustHeight();
        }

        protected override void AdjustWidth()
        {
            // The width is fixed at 440 whatever the content.
            Width = DefaultMaxWidth;
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            navigation.Deselect();
            // Clearing first lets repeated calls rebuild the graph instead of adding duplicate
            // nodes.
            navigation.Clear();

            var nodeFtp = ftpInputField != null ? navigation.Add(ftpInputField.InputFieldComponent) : null;
            var nodeAutoEstimate = navigation.Add(autoEstimateButton.ButtonComponent);

            if (buttons != null && buttons.Count > 0)
            {
                var buttonNodes = buttons.Select(button => navigation.Add(button.ButtonComponent)).ToList();

                if (buttonNodes.Count > 1)
                {
                    // Middle buttons link both ways; the two ends link inward only. With three
                    // buttons, 0 is linked to 1 and 1 to 2.
                    for (var i = 1; i < buttonNodes.Count - 1; i++)
                    {
                        buttonNodes[i].Left(buttonNodes[i - 1]).Right(buttonNodes[i + 1]);
                    }

                    buttonNodes.First().Right(buttonNodes[1]);
                    buttonNodes.Last().Left(buttonNodes[buttonNodes.Count - 2]);
                }

                foreach (var node in buttonNodes)
                {
                    // Up from any dialog button leads to the FTP field, and Down from both the
                    // field and the estimate button leads to the last button.
                    node.Up(nodeFtp);
                }

                nodeFtp?.Down(buttonNodes.Last());
                nodeAutoEstimate.Down(buttonNodes.Last());
            }

            nodeFtp?.Right(nodeAutoEstimate);
            nodeAutoEstimate.Left(nodeFtp);

            // The FTP field is the starting selection.
            navigation.Default = nodeFtp;
            navigation.UpdateTopology();
        }
    }
}
