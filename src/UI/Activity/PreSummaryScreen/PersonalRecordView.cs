/*
 * Shows one personal record as a badge image beside a name, an optional period line and a value,
 * in either a full or a compact form. Set stores the compact flag, fills the label texts, starts
 * loading the badge from its URL and calls SetSize. SetSize styles the labels and works out the
 * view's width and height. LayoutChildren then stacks the labels, centred vertically, to the right
 * of the badge's inner area. IsReady turns true only once the badge has loaded, so a parent can
 * wait for it.
 */
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public class PersonalRecordView : UIView
  {
    /// <summary>
    /// Native badge artwork size. The inner rectangle below (offset 48,0 and size 144x240) is the
    /// area the labels are indented past. All three are scaled by SizeRatio.
    /// </summary>
    private readonly Vector2 badgeNativeSize = new Vector2(240, 292);
    private readonly Vector2 nativeInnerTlc = new Vector2(48, 0);
    private readonly Vector2 nativeInnerSize = new Vector2(144, 240);

    private UICachedRawImageView badgeView;
    private UILabel nameLabel;
    private UILabel periodTimeLabel;
    private UILabel valueLabel;
    private bool compact;

    public bool IsReady { get; private set; }

    /// <summary>
    /// Full badges are drawn at half size, 120x146. Compact badges use about 2/15, so 240x292
    /// becomes about 32x39.
    /// </summary>
    private float SizeRatio => compact ? 0.13333f : 0.5f;
    private float BadgeIndent => compact ? 9 : 28;
    private Vector2 BadgeSize => badgeNativeSize * SizeRatio;
    private Vector2 BadgeInnerSize => nativeInnerSize * SizeRatio;
    /// <summary>
    /// The period line shows only in full mode, and only when its text is not empty.
    /// </summary>
    private bool ShowPeriodTimeLabel => !string.IsNullOrEmpty(periodTimeLabel.Text) && !compact;

    protected override void Initialize()
    {
      base.Initialize();

      badgeView = UIRect.Create<UICachedRawImageView>(transform, nameof(badgeView));
      // Stays transparent until the badge has loaded; the Loaded callback in Set switches it to
      // white.
      badgeView.RawImage.Color = Colors.Clear;

      nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
      nameLabel.name = nameof(nameLabel);

      periodTimeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
      periodTimeLabel.name = nameof(periodTimeLabel);
      periodTimeLabel.Height = 0;
      periodTimeLabel.FontStyle = FontStyles.UpperCase;

      valueLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
      valueLabel.name = nameof(valueLabel);
      valueLabel.Height = 0;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      badgeView.Size = BadgeSize;
      // Shifting left by the scaled inner offset lines the badge's inner area up with the view's
      // left edge. In full mode the badge sits at x = -24.
      badgeView.Position = -nativeInnerTlc * SizeRatio;

      // Centres the label block vertically. In full mode the period label's height and one 8-unit
      // gap are counted; in compact mode neither is.
      nameLabel.Top = (Height - (nameLabel.Height + valueLabel.Height + (compact ? 0 : periodTimeLabel.Height + 8))) * 0.5f;

      if (ShowPeriodTimeLabel)
      {
        periodTimeLabel.Top = nameLabel.Bottom;
        valueLabel.Top = periodTimeLabel.Bottom + (compact ? 0 : 8);
      }
      else
      {
        valueLabel.Top = nameLabel.Bottom + (compact ? 0 : 8);
      }

      // Labels start right of the scaled inner badge width plus the indent: 144*0.5 + 28 = 100 in
      // full mode, and about 19.2 + 9 = 28.2 in compact mode.
      float indent = BadgeInnerSize.x + BadgeIndent;
      nameLabel.Left = periodTimeLabel.Left = valueLabel.Left = indent;
    }

    /// <summary>
    /// Writes to the labels and badge created in Initialize, so it must be called after Initialize.
    /// </summary>
    public void Set(PersonalRecordItem data, bool compactView, UnitSystem unitSystem)
    {
      compact = compactView;

      nameLabel.Text = data.RootName?.ToUpper();
      periodTimeLabel.Text = PersonalRecordsHelper.FormatPeriodType(data.Period).ToUpper();

      valueLabel.Text = PersonalRecordsHelper.FormatQuantity(data.Value, data.Type, unitSystem);

      // IsReady changes only here, when the badge image has finished loading.
      badgeView.Loaded = () =>
      {
        badgeView.RawImage.Color = Colors.White;
        IsReady = true;
      };
      badgeView.Url = data.IconUri?.AbsoluteUri;

      NeedsLayoutChildren = true;

      SetSize();
    }

    /// <summary>
    /// Height is the scaled inner badge height: 120 in full mode and about 32 in compact mode.
    /// Width is the scaled inner width plus the indent plus the widest label, and the period label
    /// counts only in full mode.
    /// </summary>
    private void SetSize()
    {
      nameLabel.FontSize = compact ? 12 : 25;
      nameLabel.FontStyle = compact ? FontStyles.Normal : FontStyles.UpperCase;
      nameLabel.Font = compact ? Fonts.WorkSansBlack : Fonts.WorkSansBold;
      nameLabel.Color = compact ? Colors.White : Colors.Yellow;
      nameLabel.TrimSize();

      valueLabel.FontSize = compact ? 12 : 25;
      valueLabel.Font = Fonts.WorkSansBold;
      valueLabel.TrimSize();

      periodTimeLabel.Color = compact ? Colors.White : Colors.Yellow;

      if (ShowPeriodTimeLabel)
      {
        periodTimeLabel.Active = true;
        periodTimeLabel.TrimSize();
      }
      else
      {
        periodTimeLabel.Active = false;
      }

      valueLabel.TrimSize();

      Height = BadgeInnerSize.y;

      Width = BadgeInnerSize.x + BadgeIndent +
              Mathf.Max(nameLabel.Width, valueLabel.Width, compact ? 0 : periodTimeLabel.Width);

      NeedsLayoutChildren = true;
    }
  }
}
