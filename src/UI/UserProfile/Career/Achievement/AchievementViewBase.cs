/*
 * Base card for achievement-like items. It is a button with a black backing and a rounded
 * foreground panel that holds a logo, a centred title, an end-date label and a career points view.
 * Subclasses fill the panel through Set and place the date and points in their own LayoutChildren;
 * the base positions only the panel, logo and title. While the pointer hovers, the foreground
 * widens and shifts in a short animation and shows a border over the black backing. Subclasses can
 * turn this off by clearing allowsHoverEffect.
 */
using PeldaRia.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
  public abstract class AchievementViewBase<T> : UIButton
  {
    private const int LogoSize = 160;
    /// <summary>
    /// Serves as the corner radius, as the hover widening in pixels and as the gap between logo and
    /// title.
    /// </summary>
    private const float HoverOffset = 16;
    private const float HoverAnimationDuration = 0.05f;
    protected const int Inset = 24;
    
    private Color ForegroundBorderColor = Colors.Workouts.White16;

    protected bool allowsHoverEffect = true;
    
    protected UICachedRawImageView logo;

    protected UILabel nameLabel;
    protected UILabel endDateLabel;
    protected CareerPointsView careerPointsView;
    protected UIView foreground;
    
    public abstract void Set(T data);
    protected override void Initialize()
    {
      base.Initialize();
      BackgroundColor = Colors.Workouts.Black;
      SetCornerRadius(HoverOffset);

      foreground = Create<UIView>(transform, "foreground");
      foreground.BackgroundColor = Colors.Workouts.Surface;
      foreground.SetCornerRadius(HoverOffset);
      foreground.BorderWidth = 1;
      foreground.BorderColor = Colors.Clear;

      logo = Create<UICachedRawImageView>(foreground.transform);
      logo.name = "logo";
      // Until an image arrives, the logo is tinted like the panel, so the empty placeholder blends
      // in.
      logo.Color = foreground.BackgroundColor;
      logo.Size = new Vector2(LogoSize, LogoSize);
      logo.Loaded = OnLogoLoaded;

      nameLabel = LabelFactory.Create(foreground.transform, Inset, Fonts.Workouts.Roboto700);
      nameLabel.name = "nameLabel";
      nameLabel.Color = Colors.Workouts.White;
      nameLabel.Alignment = TextAnchor.MiddleCenter;
      
      endDateLabel = LabelFactory.Create(foreground.transform, 16, Fonts.Workouts.Roboto700);
      endDateLabel.name = "endDateLabel";
      endDateLabel.Color = Colors.Workouts.White40;
      endDateLabel.Alignment = TextAnchor.MiddleRight;
      endDateLabel.Hidden = true;
      
      careerPointsView = Create<CareerPointsView>(foreground.transform);
      careerPointsView.name = "careerPointsView";
      careerPointsView.ShowSign = true;
      careerPointsView.SetStyle(PointsViewBase.StyleType.Small);
    }
    
    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      if (allowsHoverEffect)
      {
        // The panel widens by exactly HoverOffset pixels whatever the card width. For a 300-wide
        // card the scale is (300 + 16) / 300 ≈ 1.053. Height is not scaled.
        var scale = (Size.x + HoverOffset) / Size.x;
        foreground.SetScaleAnimated(new Vector3(scale, 1), HoverAnimationDuration);
        foreground.SetPositionAnimated(new Vector2(-8, -16), HoverAnimationDuration);
        foreground.BorderColor = ForegroundBorderColor;
      }

    }
    
    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
      if (allowsHoverEffect)
      {
        foreground.SetScaleAnimated(new Vector3(1, 1, 1), HoverAnimationDuration);
        foreground.SetPositionAnimated(Vector2.zero, HoverAnimationDuration);
        foreground.BorderColor = Colors.Clear;
      }
    }

    private void OnLogoLoaded()
    {
      // After a load, a white tint leaves the texture's own colours unchanged. If IsLoaded is
      // false, the panel-coloured tint keeps the empty image blended in.
      logo.Color = logo.IsLoaded ? Color.white : foreground.BackgroundColor;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      // The foreground is reset to fill the card at the origin on each layout; hovering moves it
      // only through the animations above.
      foreground.Size = Size;
      foreground.Position = new Vector2(0, 0);
      logo.CenterX = Width / 2f;
      logo.Top = 40;
      // The title wraps to the card width minus Inset on each side. It sits HoverOffset below the
      // logo, which is fixed at 40 from the top.
      nameLabel.TrimSize(Width - 2 * Inset);
      nameLabel.CenterX = logo.CenterX;
      nameLabel.Top = logo.Bottom + HoverOffset;
    }

  }
}
