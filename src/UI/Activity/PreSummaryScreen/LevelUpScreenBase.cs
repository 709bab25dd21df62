/*
 * Base for the level-up form of the pre-summary overlay. Awake attaches a LevelUpScreenController.
 * Initialize fills the title and text with localized strings and sends Save and Skip clicks to
 * that controller. SetScreenshot shows the texture and passes it, with the level change and the
 * activity, to the controller for publishing.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using UnityEngine;

namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public abstract class LevelUpScreenBase : PreSummaryScreen
  {
    private LevelUpScreenController controller;

    protected override string AnalyticsBaseInteractionId => LevelUpScreenController.AnalyticsBaseInteractionId;

    protected override string AnalyticsBaseUiId => LevelUpScreenController.AnalyticsBaseUiId;

    protected override void Awake()
    {
      base.Awake();
      controller = AddComponent<LevelUpScreenController>();
    }

    protected override void Initialize()
    {
      base.Initialize();

      TitleLabel.Text = I18n.Other.Get("PreSummaryLevelUpTitleLabel");
      TitleLabel.TrimSize();

      TextLabel.Text = I18n.Other.Get("PreSummaryLevelUpTextLabel");
      TextLabel.TrimSize();

      SaveButton.OnClick.AddListener(controller.Save);
      SkipButton.OnClick.AddListener(controller.Skip);
    }

    /// <summary>
    /// Save publishes the image the controller builds here, so this must run before the user can
    /// press Save.
    /// </summary>
    public void SetScreenshot(Texture2D texture, CareerLevelChange levelInfo, ActivityData activityData)
    {
      SetScreenshot(texture);
      controller.SetData(texture, levelInfo, activityData);
    }
  }
}
