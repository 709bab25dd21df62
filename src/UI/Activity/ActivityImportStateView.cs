/*
 * Shows an activity's upload status as a fixed-size card with a circular icon, a title, an info
 * line and an optional action button. Initialize builds the children and ends by calling Set with
 * Uploading, so a new card starts out showing the spinner. Each later Set call swaps the icon, its
 * colour, the text and the button's handler to match the state, then reruns the layout so the new
 * text and button width are applied.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.Backend.Activity;
using Sydenor.UI.Factories;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.Activity
{
  public class ActivityImportStateView : UIView
  {
    private const int ViewHeight = 186;
    private const int ViewWidth = 214;

    public const string IconSuccess = "Images/Icons/status-success";
    public const string IconError = "Images/Icons/status-error";
    
    protected UILabel titleLabel;
    protected UILabel infoTextLabel;
    protected UIView importStateImageBackground;
    protected UIImage importStateImage;
    private UIWaitingIndicatorView waitingIndicator;
    public UIButton ActionButton { get; private set; }

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(ViewWidth, ViewHeight);
      BackgroundColor = Colors.DarkGray;
      SetCornerRadius(16);

      titleLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
      titleLabel.name = "titleLabel";
      titleLabel.Color = Colors.White;
      titleLabel.Text = I18n.Other.Get("activityDetailUploadStatusTitleLabel");
      titleLabel.Size = new Vector2(263, 19);
      titleLabel.Alignment = TextAnchor.MiddleCenter;
      // The localized title can be wider than its 263-unit box; only then is auto-sizing enabled,
      // with vertical truncation.
      if (titleLabel.GetTrimmedSize().x > titleLabel.Size.x) {
        titleLabel.EnableAutoSizing = true;
        titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      }

      infoTextLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
      infoTextLabel.name = "infoTextLabel";
      infoTextLabel.Color = Colors.White50;
      infoTextLabel.Size = new Vector2(262, 14);
      infoTextLabel.Alignment = TextAnchor.UpperCenter;

      ActionButton = ButtonFactory.CreateBlue(transform, string.Empty);
      ActionButton.name = "ActionButton";
      // The button stays hidden until Set reaches a state that offers an action.
      ActionButton.Hidden = true;
      
      importStateImageBackground = Create<UIView>(transform, "importStateImageBackground");
      importStateImageBackground.Size = new Vector2(42, 42);
      importStateImageBackground.BackgroundColor = Colors.White;
      importStateImageBackground.SetCornerRadius(21);
      
      importStateImage = Create<UIImage>(importStateImageBackground.transform, "importStateImage");
      
      waitingIndicator = Create<UIWaitingIndicatorView>(transform, "waitingIndicator");
      // The spinner is attached to the icon circle, so it shows where the status icon sits.
      waitingIndicator.SetTarget(importStateImageBackground);

      Set(ActivityUploadState.Uploading, string.Empty, null, null);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      
      // The title is stretched to the card width, which replaces the 263 set during Initialize.
      titleLabel.Width = Width;
      titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 69);

      // The info text is trimmed to at most 204 units (214 minus 10), so it stays inside the card.
      infoTextLabel.TrimSize(ViewWidth - 10);
      infoTextLabel.Layout(0.5f, 0, 0.5f, 0, 0, 89);

      importStateImageBackground.Layout(0.5f, 0, 0.5f, 0, 0, 15);
      importStateImage.Layout(0.5f, 0.5f, 0.5f, 0.5f);

      ActionButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 16);
    }
    
    /// <summary>
    /// States not handled by the switch change nothing except the icon size and the layout. Pending
    /// and Success offer the same training diary button. Pending passes an empty id and Success
    /// passes activityId.
    /// </summary>
    public void Set(ActivityUploadState uploadState, string activityId, Action<string> showTrainingDiaryAction, Action reUploadAction)
    {
      switch (uploadState) {
        case ActivityUploadState.Uploading:
          waitingIndicator.Show();
          infoTextLabel.Text = I18n.Other.Get("activityDetailUploadingInfoLabel");
          ActionButton.Hidden = true;
          break;
        case ActivityUploadState.Error:
          importStateImage.Sprite = UnityEngine.Resources.Load<Sprite>(IconError);
          importStateImage.Color = Colors.Orange;
          waitingIndicator.Hide();
          infoTextLabel.Text = I18n.Other.Get("activityDetailErrorInfoLabel");
          ActionButton.Hidden = false;
          ActionButton.Text = I18n.Other.Get("activityUploadAgain");
          // Earlier listeners are removed first, so repeated Set calls leave exactly one handler
          // on the button.
          ActionButton.OnClick.RemoveAllListeners();
          ActionButton.OnClick.AddListener(() => { reUploadAction?.Invoke(); });
          ActionButton.SetPreferredWidth();
          break;
        case ActivityUploadState.Pending:
          importStateImage.Sprite = UnityEngine.Resources.Load<Sprite>(IconSuccess);
          importStateImage.Color = Colors.Orange;
          waitingIndicator.Hide();
          infoTextLabel.Text = I18n.Other.Get("activityDetailPendingInfoLabel");
          // The training diary button appears only when an external browser may be used. Otherwise
          // it is hidden, so the Error button from a previous call does not remain.
          if (AppConfig.CanUseExternalBrowser) {
            ActionButton.Hidden = false;
            ActionButton.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
            ActionButton.OnClick.RemoveAllListeners();
            ActionButton.OnClick.AddListener(() => { showTrainingDiaryAction?.Invoke(String.Empty); });
            ActionButton.SetPreferredWidth();
          } else {
            ActionButton.Hidden = true;
          }

          break;
        case ActivityUploadState.Success:
          importStateImage.Sprite = UnityEngine.Resources.Load<Sprite>(IconSuccess);
          importStateImage.Color = Colors.Green;
          waitingIndicator.Hide();
          infoTextLabel.Text = I18n.Other.Get("activityDetailSuccessInfoLabel");
          if (AppConfig.CanUseExternalBrowser) {
            ActionButton.Hidden = false;
            ActionButton.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
            ActionButton.OnClick.RemoveAllListeners();
            ActionButton.OnClick.AddListener(() => { showTrainingDiaryAction?.Invoke(activityId); });
            ActionButton.SetPreferredWidth();
          } else {
            ActionButton.Hidden = true;
          }
          break;
      }

      // The icon is drawn at half its native size, so a 48x48 sprite shows as 24x24 in the 42x42
      // circle.
      importStateImage.Size = importStateImage.NativeSize / 2;
      LayoutChildren();
    }
  }
}
