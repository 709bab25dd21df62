/*
 * Abstract overlay shared by the pre-summary screens. It shows a rounded screenshot at the top, a
 * title and a text label below it, and Skip and Save buttons centred side by side at the bottom.
 * Initialize creates these elements and tags the buttons for analytics with ids built from the
 * subclass's base ids. LayoutChildren gives the screenshot whatever height is left after margins,
 * spacing, labels and buttons. Subclasses set the image through SetScreenshot and may call
 * UpdateNavigation, and Close raises OnClose after the base close.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public abstract class PreSummaryScreen : OverlayScreen
  {
    public UnityEvent OnClose = new UnityEvent();

    public UIButton SaveButton;
    public UIButton SkipButton;

    protected UILabel TitleLabel;
    protected UILabel TextLabel;

    private UIRawImageView screenshot;

    /// <summary>
    /// Empty here. Subclasses override these because Initialize builds the button analytics ids
    /// from them.
    /// </summary>
    protected virtual string AnalyticsBaseInteractionId => "";
    protected virtual string AnalyticsBaseUiId => "";

    /// <summary>
    /// Subclasses may override these; the mobile screens use 48 and SmallSpace.
    /// </summary>
    protected virtual float Margin => 110f;
    protected virtual float Space => 40f;

    protected static float SmallSpace => 16;

    protected override void Initialize()
    {
      base.Initialize();

      screenshot = UIRect.Create<UIRawImageView>(transform, nameof(screenshot));
      screenshot.SetCornerRadius(16);
      screenshot.MaskChildren = true;

      TitleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
      TitleLabel.Color = Colors.White;
      TitleLabel.name = nameof(TitleLabel);

      TextLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
      TextLabel.name = nameof(TitleLabel);
      TextLabel.Color = Colors.LightGray;
      TextLabel.Height = 0;

      SaveButton = ButtonFactory.CreateYellow(transform, I18n.Other.Get("PreSummaryLevelUpSaveButton"));
      SaveButton.name = nameof(SaveButton);

      SkipButton = ButtonFactory.CreateDarkGray(transform, I18n.Other.Get("PreSummaryLevelUpSkipButton"));
      SkipButton.name = nameof(SkipButton);


      // With the level-up ids this gives ActivityDetail_LevelUpScreen_Save and
      // ActivityDetailScreen_LevelUpScreen_SaveButton.
      SaveButton.GetAnalytics().Init(AnalyticsBaseInteractionId + "_Save", AnalyticsBaseUiId + "_SaveButton");
      SkipButton.GetAnalytics().Init(AnalyticsBaseInteractionId + "_Skip", AnalyticsBaseUiId + "_SkipButton");
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // The screenshot gets the height left after two margins, two spaces, one small space, both
      // labels and the button row, and its width follows the texture's aspect. With Height 1000,
      // Margin 110, Space 40, labels 30 and 24 high and buttons 60 high: 1000 - (220 + 80 + 16 +
      // 30 + 24 + 60) = 570.
      screenshot.RawImage.SetHeightPreserveAspect(Height
                                                  - (Margin * 2 + Space * 2 + SmallSpace + TitleLabel.Height +
                                                     TextLabel.Height + SaveButton.Height));
      screenshot.TrimSize(false);
      screenshot.Top = Margin;
      screenshot.CenterX = TitleLabel.CenterX = TextLabel.CenterX = Width * 0.5f;

      TitleLabel.Top = screenshot.Bottom + Space;
      TextLabel.Top = TitleLabel.Bottom + SmallSpace;
      SaveButton.Top = SkipButton.Top = TextLabel.Bottom + Space;

      // Centres the Skip and Save pair with a 16-unit gap between them, Skip on the left.
      float buttonsWidth = SkipButton.Width + SaveButton.Width + SmallSpace;
      SkipButton.Left = (Width - buttonsWidth) * 0.5f;
      SaveButton.Left = SkipButton.Right + SmallSpace;
    }

    protected void SetScreenshot(Texture2D texture)
    {
      screenshot.Texture = texture;
      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Reuses an existing UINavigation or adds one, then clears it. Skip and Save are linked to
    /// each other both ways, so moving left or right switches between them. Save is the default
    /// focus.
    /// </summary>
    protected void UpdateNavigation()
    {
      UINavigation navigation = GetComponent<UINavigation>() ?? AddComponent<UINavigation>();
      navigation.Clear();

      Node skip = navigation.Add(SkipButton.ButtonComponent);
      Node save = navigation.Add(SaveButton.ButtonComponent);

      skip.Right(save).Left(save);
      save.Left(skip).Right(skip);

      navigation.Default = save;

      navigation.UpdateTopology();
    }

    /// <summary>
    /// OnClose listeners run only after the base close has finished.
    /// </summary>
    public override void Close()
    {
      base.Close();
      OnClose.Invoke();
    }
  }
}
