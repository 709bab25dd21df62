/*
 * Phone version of the activity card: it is 85 px taller than the desktop card and adds an
 * upload-status area along the bottom edge. The status area has a white circle with a status icon,
 * a state caption beside it, an info line above it, a spinner over the circle and one shared black
 * action button. SetImportState switches these widgets between uploading, error, pending and
 * success, and rebinds the button each time. Initialize finishes by applying the uploading state,
 * so the card starts with the spinner shown.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityInfoViewMobile : ActivityInfoViewBase
    {
        private UILabel importStateInfoTextLabel;
        /// <summary>
        /// One button serves the error, pending and success states; its text and click handler are
        /// replaced on every state change.
        /// </summary>
        private UIButton ActionButton { get; set; }
        private UILabel importStateLabel;
        private UIView importStateImageBackground;
        private UIImage importStateImage;
        private UIWaitingIndicatorView waitingIndicator;
        
        protected override int ViewHeight => 476;
        
        /// <summary>
        /// Calls the base first, which also sets the size from ViewHeight and creates the summary
        /// widgets, then adds the status widgets on top of them.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            
            importStateInfoTextLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            importStateInfoTextLabel.Color = Colors.Black;
            importStateInfoTextLabel.Size = new Vector2(262, 21);
            importStateInfoTextLabel.Alignment = TextAnchor.UpperLeft;
            
            // Created with empty text and hidden; the states that need it give it text, width and
            // a handler later.
            ActionButton = ButtonFactory.CreateBlack(transform, String.Empty, null,
                Factories.ButtonSize.Plain);
            ActionButton.Hidden = true;
            
            importStateImageBackground = UIRect.Create<UIView>(transform);
           
            importStateImageBackground.Size = new Vector2(44, 44);
            importStateImageBackground.BackgroundColor = Colors.White;
            importStateImageBackground.SetCornerRadius(22);

            // The status icon is a child of the white circle, so centring it in LayoutChildren
            // places it inside the circle.
            importStateImage = UIRect.Create<UIImage>(importStateImageBackground.transform);

            importStateLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            importStateLabel.Color = Colors.Black;
            // Its height equals the circle's 44 px, which LayoutChildren relies on when it copies
            // the circle's CenterY.
            importStateLabel.Size = new Vector2(180, importStateImageBackground.Height);
            importStateLabel.Alignment = TextAnchor.UpperLeft;

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(importStateImageBackground);
            
            // Starting in the uploading state shows the spinner and hides the button before any
            // caller sets a real state; null actions are allowed here because the uploading state
            // binds no handler.
            SetImportState(ActivityUploadState.Uploading, string.Empty, null, null);
        }

        /// <summary>
        /// Either action may be null, because both are invoked with ?.; activityId is used only by
        /// the success state.
        /// </summary>
        public void SetImportState(ActivityUploadState uploadState, string activityId, Action<string> showTrainingDiaryAction, Action reUploadAction)
        {
            switch (uploadState)
            {
                // Leaves the status icon sprite unchanged and only swaps the texts, hides the
                // button and shows the spinner over the circle.
                case ActivityUploadState.Uploading:
                    importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailUploadingInfoLabel");
                    importStateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");
                    ActionButton.Hidden = true;
                    waitingIndicator.Show();

                    break;
                
                case ActivityUploadState.Error:
                    importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-error");
                    importStateImage.Color = Colors.Orange;
                    importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailErrorInfoLabel");
                    importStateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");
                    ActionButton.Hidden = false;
                    ActionButton.Label.Text = I18n.Other.Get("activityUploadAgain");
                    // The label is re-centred after its text changes, and SetPreferredWidth then
                    // resizes the button to fit the new text.
                    ActionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                    ActionButton.SetPreferredWidth();
                    // Clearing old listeners first means repeated state changes never stack
                    // handlers, so one click runs only the latest action.
                    ActionButton.OnClick.RemoveAllListeners();
                    ActionButton.OnClick.AddListener((() =>
                        reUploadAction?.Invoke()
                    ));
                    
                    waitingIndicator.Hide();
                    break;
                
                // Passes an empty id to the diary action, whereas the success state passes the
                // real activityId; the two text labels keep whatever they showed before.
                case ActivityUploadState.Pending:
                    importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-success");
                    importStateImage.Color = Colors.Orange;
                    
                    waitingIndicator.Hide();
                    
                    ActionButton.Hidden = false;
                    ActionButton.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                    ActionButton.OnClick.RemoveAllListeners();
                    ActionButton.OnClick.AddListener((() =>
                        showTrainingDiaryAction?.Invoke(string.Empty)
                    ));
                    ActionButton.SetPreferredWidth();
                    
                    break;
                
                case ActivityUploadState.Success:
                    importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-success");
                    importStateImage.Color = Colors.Green;
                    importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailSuccessInfoLabel");
                    importStateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");
                    ActionButton.Hidden = false;
                    ActionButton.Label.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                    ActionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                    ActionButton.SetPreferredWidth();
                    ActionButton.OnClick.RemoveAllListeners();
                    ActionButton.OnClick.AddListener((() =>
                        showTrainingDiaryAction?.Invoke(activityId)
                    ));
                    waitingIndicator.Hide();
                    break;
            }
            
            // Runs for every state: the current status sprite is drawn at half its native size
            // inside the 44 px circle.
            importStateImage.Size = importStateImage.NativeSize / 2;
            
            LayoutChildren();
        }

        /// <summary>
        /// Adds the status area after the base layout; the circle must be placed before the three
        /// labels that are positioned from its edges.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The button is offset 20 px and 10 px from the card's bottom-right corner, and the
            // circle 20 px and 10 px from the bottom-left.
            ActionButton.Layout(1,1,1,1, 0,0,20,10);
            importStateImageBackground.Layout(0,1,0,1,20,0,0,10);
            importStateImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            importStateLabel.CenterY = importStateImageBackground.CenterY;
            // The state caption starts 15 px past the circle's right edge, so with a 44 px circle
            // it begins 59 px right of the circle's left edge.
            importStateLabel.Left = importStateImageBackground.Right + 15;
            importStateInfoTextLabel.Left = importStateImageBackground.Left;
            // The info line shares the circle's left edge and ends 10 px above the circle's top.
            importStateInfoTextLabel.Bottom = importStateImageBackground.Top - 10;
            
        }
    }
}
