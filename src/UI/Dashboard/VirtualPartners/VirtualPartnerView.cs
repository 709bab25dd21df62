/*
 * Renders one row of the virtual partner list: the avatar and name on the left, and a time line
 * above a power line in a fixed right-hand column. Initialize builds the child views once. The Set
 * methods fill them in and request a relayout, and LayoutChildren sizes the name to fit the width
 * that remains. SetFtp and SetPower share one label, so whichever is called last decides both its
 * icon and its text.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
  public class VirtualPartnerView : UIListViewItem
  {
    private const float AvatarSize = 40;
    private const float IconSize = 20;
    private const float Spacing = 16;
    /// <summary>
    /// Width reserved at the row's right edge for the time and power labels; the name label gets
    /// whatever width is left.
    /// </summary>
    private const float RightColumnWidth = 160;
    private const float Inset = 12;
    
    private const string IconTime = "Images/Icons/icon-clock-new";
    private const string IconPower = "Images/Icons/icon-power-new";
    private const string IconFtp = "Images/Icons/icon-ftp-hr";
      
    /// <summary>
    /// Hides the base class ViewHeight, so code that reads it through this type gets 80.
    /// </summary>
    public new const float ViewHeight = 80;
    
    private AvatarView avatar;
    private UILabel nameLabel;
    
    private UIImageLabel timeLabel;
    private UIImageLabel powerLabel;

    protected override void Initialize()
    {
      base.Initialize();
      avatar = UIRect.Create<AvatarView>(transform);
      avatar.Size = new Vector2(AvatarSize, AvatarSize);
        
      nameLabel = Factories.LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
      nameLabel.name = "nameLabel";
      nameLabel.Alignment = TextAnchor.MiddleLeft;
      // Truncating keeps a long name within the label's height instead of letting it spill over
      // the row.
      nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      nameLabel.Size = new Vector2(125, 22);

      timeLabel = UIRect.Create<UIImageLabel>(transform);
      timeLabel.name = "timeLabel";
      timeLabel.HorizontalAlignment = HorizontalAlignment.Left;
      timeLabel.Label.Font = Fonts.DriveMonoExtraBold;
      timeLabel.Label.Color = Colors.White;
      timeLabel.Label.FontSize = 14;
      timeLabel.Image.Size = new Vector2(IconSize, IconSize);
      timeLabel.Image.Sprite = Resources.Load<Sprite>(IconTime);
        
      // No sprite is set here; SetFtp or SetPower loads the icon that matches the value shown.
      powerLabel = UIRect.Create<UIImageLabel>(transform);
      powerLabel.name = "powerLabel";
      powerLabel.HorizontalAlignment = HorizontalAlignment.Left;
      powerLabel.Label.Font = Fonts.DriveMonoExtraBold;
      powerLabel.Label.Color = Colors.White;
      powerLabel.Label.FontSize = 14;
      powerLabel.Image.Size = new Vector2(IconSize, IconSize);

      this.AddComponent<MouseOverPointer>();
    }

    public void SetAvatar(string avatarUrl)
    {
      avatar.Url = avatarUrl;
    }

    public void SetName(string name)
    {
      nameLabel.Text = name;
    }

    /// <summary>
    /// TrimSize shrinks the label to its formatted text, so it stays left-aligned at the start of
    /// the right column.
    /// </summary>
    public void SetTime(double time)
    {
      timeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
      timeLabel.TrimSize();
      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Switches the shared power label to the FTP icon and formats the value with
    /// Units.FormatPower.
    /// </summary>
    public void SetFtp(double ftp)
    {
      powerLabel.Image.Sprite = Resources.Load<Sprite>(IconFtp);
      powerLabel.Text = Units.FormatPower(ftp);
      powerLabel.TrimSize();
      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Formats to two decimals followed by a space and the watt-per-kg unit text, so 3.456 becomes
    /// "3.46 " plus the unit.
    /// </summary>
    public void SetPower(double power)
    {
      powerLabel.Image.Sprite = Resources.Load<Sprite>(IconPower);
      powerLabel.Text = power.ToString("0.00") + " " + UnitFormatter.FormatUnit(PeldaRia.Utils.Units.Unit.WattPerKg);
      powerLabel.TrimSize();
      
      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// The avatar is centered vertically, 16 px from the left. The name width is Width minus the
    /// 160 px column, the 40 px avatar, two 16 px gaps and the 12 px inset; for a 460 px row that
    /// is 460-160-40-32-12 = 216. Time is pinned 12 px below the top and power 12 px above the
    /// bottom, both at the column's left edge.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      avatar.CenterY = Height / 2;
      avatar.Left = Spacing;
      
      nameLabel.Size = new Vector2(Width - RightColumnWidth - avatar.Width - 2 * Spacing - Inset, 24);
      nameLabel.CenterY = avatar.CenterY;
      nameLabel.Left = avatar.Right + Spacing;
      
      timeLabel.Top = Inset;
      timeLabel.Left = Width - RightColumnWidth;

      powerLabel.Bottom = Height - Inset;
      powerLabel.Left = timeLabel.Left;
    }
    
    
  }
}
