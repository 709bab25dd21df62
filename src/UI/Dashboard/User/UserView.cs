/*
 * Builds a clickable dashboard card that shows the user's avatar, name, career badge with level,
 * and coin balance. Initialize creates and styles the child views once. SetUserData and
 * SetCareerData fill them in and flag a relayout, and LayoutChildren then places everything
 * relative to the avatar. The card subscribes to MediaCache.ItemRefreshed in Awake and
 * unsubscribes in OnDestroy; it reloads the avatar when the refreshed URL matches the one it
 * stored. Clicks are forwarded to the UserViewClicked callback.
 */
using System;
using Sydenor.Backend.Http;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.User
{
  public class UserView : UIButton
  {
    /// <summary>
    /// Distance in pixels of the avatar from the card's top and left edges; every other child is
    /// positioned relative to the avatar.
    /// </summary>
    private const float Inset = 20;
    private const int CareerLogoSize = 24;
    private const int AvatarSize = 56;
    
    private AvatarView avatarImageView;
    private UICachedRawImageView careerLogo;
    private UILabel nameLabel;
    private UILabel careerLevelLabel;
    private CoinsView coinsView;
    
    /// <summary>
    /// Keeps the URL last passed to SetUserData so that MediaCache refresh events can be matched
    /// against it.
    /// </summary>
    private string avatarUrl;

    /// <summary>
    /// Invoked on each click through the listener added in Initialize; while it is null, clicks do
    /// nothing.
    /// </summary>
    public Action UserViewClicked { get; set; }
    
    protected override void Awake()
    {
      base.Awake();
      MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
    }

    protected override void Initialize()
    {
      base.Initialize();
      BackgroundColor = Colors.Black;
      SetCornerRadius(16);
      
      avatarImageView = UIRect.Create<AvatarView>(transform, "avatarImageView");
      avatarImageView.BorderWidth = 0;
      avatarImageView.Size = new Vector2(AvatarSize, AvatarSize);

      nameLabel = Factories.LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
      nameLabel.name = "nameLabel";
      nameLabel.Size = new Vector2(216, 26);
      nameLabel.Color = Colors.White;
      nameLabel.EnableAutoSizing = true;
      nameLabel.FontSizeMax = 25;
      nameLabel.FontSizeMin = 19;
      nameLabel.Alignment = TextAnchor.MiddleLeft;
      
      careerLogo = UIRect.Create<UICachedRawImageView>(transform, "careerLogo");
      // The Loaded callback re-runs the color update once the badge texture arrives, so a loaded
      // badge is drawn untinted in white.
      careerLogo.Loaded = UpdateCareerLevelImageColor;
      // Runs before any URL is set, so it clears the texture; the color it assigns is then
      // replaced by gray until a badge loads.
      UpdateCareerLevelImageColor();
      careerLogo.Size = new Vector2(CareerLogoSize, CareerLogoSize);
      careerLogo.Color = Colors.Gray;

      careerLevelLabel = Factories.LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
      careerLevelLabel.name = "careerLevelLabel";

      coinsView = UIRect.Create<CoinsView>(transform);
      coinsView.name = "coinsView";
      coinsView.SetIconLocation(PointsViewBase.IconLocation.Left);
      coinsView.SetStyle(PointsViewBase.StyleType.Small);
      
      // The null-conditional call lets a card with no handler assigned ignore clicks.
      OnClick.AddListener(() => UserViewClicked?.Invoke());
      
      this.AddComponent<MouseOverPointer>();
    }

    /// <summary>
    /// White leaves a loaded badge texture untinted. Otherwise the texture is cleared and the logo
    /// is painted in the card's background color so it blends in.
    /// </summary>
    private void UpdateCareerLevelImageColor()
    {
      if (careerLogo.IsLoaded)
        careerLogo.Color = Color.white;
      else
      {
        careerLogo.Texture = null;
        careerLogo.Color = BackgroundColor;
      }
    }
    
    /// <summary>
    /// Stores the URL before loading it, so later MediaCache refreshes of the same URL reload it.
    /// Flagging the layout lets LayoutChildren place the coins after the name and balance change.
    /// </summary>
    public void SetUserData(string username, string avatarUrl, int coinsBalance)
    {
      this.avatarUrl = avatarUrl;
      UpdateAvatar();
      nameLabel.Text = username;
      coinsView.Set(coinsBalance);

      NeedsLayoutChildren = true;
    }

    private void UpdateAvatar()
    {
      avatarImageView.Url = avatarUrl;
    }
    
    /// <summary>
    /// Unhides the career widgets first, so calling this after HideCareerInfo(true) shows them
    /// again. The color update right after setting Url covers a badge that is already loaded; a
    /// badge that loads later triggers the Loaded callback.
    /// </summary>
    public void SetCareerData(string careerBadgeUrl, int careerLevel, Color careerLevelColor)
    {
      HideCareerInfo(false);
      careerLogo.Url = careerBadgeUrl;
      UpdateCareerLevelImageColor();
      careerLevelLabel.Text = careerLevel.ToString();
      careerLevelLabel.Color = careerLevelColor;
      
      NeedsLayoutChildren = true;
    }

    public void HideCareerInfo(bool hide)
    {
      careerLogo.Hidden = hide;
      careerLevelLabel.Hidden = hide;
      careerLevelLabel.Hidden = hide;
    }

    /// <summary>
    /// Only the avatar reloads here; refreshes for any other URL, including the career badge, are
    /// ignored.
    /// </summary>
    private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
    {
      if(e.Url == avatarUrl)
        UpdateAvatar();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
    }

    /// <summary>
    /// The avatar sits at (20,20). The name goes 10 px to its right, aligned to its top, and the
    /// badge goes 10 px to its right, aligned to its bottom, so with a 56 px avatar both start at
    /// x=86. The level label and coins are trimmed to their content first, so the coins start 16 px
    /// after the level text.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      avatarImageView.Position = new Vector2(Inset, Inset);
      nameLabel.Left = avatarImageView.Right + 10;
      nameLabel.Top = avatarImageView.Top;
      careerLogo.Left = avatarImageView.Right + 10f;
      careerLogo.Bottom = avatarImageView.Bottom;
      careerLevelLabel.TrimSize();
      careerLevelLabel.CenterY = careerLogo.CenterY;
      careerLevelLabel.Left = careerLogo.Right;
      
      coinsView.TrimSize();
      coinsView.CenterY = careerLogo.CenterY;
      coinsView.Left = careerLevelLabel.Right+16;
    }
  }
}
