/*
 * A fixed 420 by 352 rounded button card showing an icon, a title and a description, stacked top
 * to bottom. Set fills the content and requests relayout. Enable and Disable switch between a
 * clickable blue card and a greyed, non-interactable one, and each replaces the description with
 * the given text.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection {
  public class RideModeSelectionView : UIButton {
    const int ViewWidth = 420;
    const int ViewHeight = 352;
    const int SideInset = 28;
    const int VerticalInset = 40;

    UILabel titleLabel;
    UIImage icon;
    UILabel descriptionLabel;

    protected override void Initialize() {
      base.Initialize();
      Size = new Vector2(ViewWidth, ViewHeight);
      SetCornerRadius(16);
      BackgroundColor = Colors.Blue;

      icon = UIRect.Create<UIImage>(transform);
      icon.name = "icon";
      icon.Color = Colors.Black;
      
      titleLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
      titleLabel.name = "titleLabel";
      titleLabel.Alignment = TextAnchor.MiddleCenter;
      
      descriptionLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
      descriptionLabel.name = "descriptionLabel";
      descriptionLabel.Alignment = TextAnchor.MiddleCenter;

      // Starts in the enabled look with an empty description; Set supplies the text later.
      Enable(string.Empty);
      AddComponent<MouseOverPointer>();
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      icon.CenterX = Width / 2;
      icon.Top = VerticalInset;

      titleLabel.Size = new Vector2(Width - SideInset * 2, 24);
      titleLabel.Top = icon.Bottom + 20;
      titleLabel.CenterX = Width / 2;

      descriptionLabel.TrimSize(Width - SideInset * 2);
      // Centres the description between the title's bottom and the card's bottom; with a 100-high
      // icon the title ends at 184, so the centre lands at (352 + 184) / 2 = 268.
      descriptionLabel.CenterY = (Height + titleLabel.Bottom) * 0.5f;
      descriptionLabel.CenterX = Width / 2;
    }

    public void Set(Sprite iconSprite, string rideModeName, string description) {
      icon.Sprite = iconSprite;
      // The icon is shown at half the sprite's native size.
      icon.Size = icon.NativeSize / 2;
      titleLabel.Text = rideModeName;
      descriptionLabel.Text = description;
      NeedsLayoutChildren = true;
    }

    public void Disable(string description) {
      Interactable = false;
      BackgroundColor = Colors.Black80;
      descriptionLabel.Color = titleLabel.Color = icon.Color = Colors.White80;
      descriptionLabel.Text = description;
    }

    public void Enable(string description) {
      Interactable = true;
      BackgroundColor = Colors.Blue;
      descriptionLabel.Color = icon.Color = titleLabel.Color = Colors.Black;
      descriptionLabel.Text = description;
    }
  }
}
