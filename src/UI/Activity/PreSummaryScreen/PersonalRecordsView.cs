/*
 * Shows a grey-tinted background image with a radial shadow, one large record badge in the centre
 * and any further records in a row near the bottom. Set creates one PersonalRecordView per record,
 * the first in full form and the rest compact, then builds the shadow. LayoutChildren centres the
 * first view and places as many of the others as fit the width. IsReady holds once every record
 * badge and the background image have loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public class PersonalRecordsView : UICachedRawImageView
  {
    private readonly List<PersonalRecordView> personalRecordViews = new List<PersonalRecordView>();
    private UIRawImage gradientShadow;

    /// <summary>
    /// With no records the All check is true, so only the background load matters.
    /// </summary>
    public bool IsReady => personalRecordViews.All(item => item.IsReady) && IsLoaded;

    protected override void Initialize()
    {
      base.Initialize();

      Color = new Color(0.7f, 0.7f, 0.7f);

      gradientShadow = UIRect.Create<UIRawImage>(transform, nameof(gradientShadow));
    }

    public void Set(List<PersonalRecordItem> data, UnitSystem unitSystem)
    {
      personalRecordViews.Clear();

      for (int i = 0; i < data.Count; i++)
      {
        PersonalRecordItem item = data[i];
        PersonalRecordView recordView = UIRect.Create<PersonalRecordView>(transform);
        // Index 0 gets the full view; every later record is compact.
        recordView.Set(item, i != 0, unitSystem);
        personalRecordViews.Add(recordView);
      }

      CreateGradientShadow();

      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Uses the current Width and Height, so call it after the view is sized. For Width 400 and
    /// Height 300 the shadow is 400x200, its diagonal is about 447.2, and the middle stop is
    /// 300/447.2, about 0.67.
    /// </summary>
    private void CreateGradientShadow()
    {
      gradientShadow.Width = Width;
      gradientShadow.Height = 200;

      Color[] colors = new[]
      {
        new Color(0, 0, 0, 0.8f),
        new Color(0, 0, 0, 0),
        new Color(0, 0, 0, 0),
      };

      float[] offsets = new[]
      {
        0,
        Height / gradientShadow.Size.magnitude,
        1
      };

      gradientShadow.Texture = Graphics2DUtils.CreateRadialGradientTexture((int)gradientShadow.Height, colors, offsets);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      RawImage.SetHeightPreserveAspect(Height);
      RawImage.Center = Size * 0.5f;
      gradientShadow.CenterY = Height * 0.5f;

      if (personalRecordViews == null || personalRecordViews.Count == 0)
        return;

      personalRecordViews[0].Center = Size * 0.5f;

      if (personalRecordViews.Count == 1)
        return;

      List<PersonalRecordView> secondaryItems = personalRecordViews.Skip(1).ToList();

      // The widest secondary item sets how many fit. Width 600 and a widest item of 150 give 4,
      // capped at the number of secondary items.
      float maximumItemWidth = secondaryItems.Max(item => item.Width);
      List<PersonalRecordView> visibleItems = secondaryItems
        .GetRange(0, Math.Min((int)(Width / maximumItemWidth), secondaryItems.Count));

      // 10 is Spaces' size. Count -1 means last item has no space at the end.
      float totalWidth = visibleItems.Sum(item => item.Width) + (visibleItems.Count - 1) * 10;
      float x = (Width - totalWidth) * 0.5f;
      // The bottom row sits 17 units above the view's bottom edge.
      float y = Height - 17;

      // All secondary items are hidden first, so any that don't fit stay inactive.
      secondaryItems.ForEach(item => item.Active = false);

      foreach (PersonalRecordView item in visibleItems)
      {
        item.Left = x;
        x = item.Right + 10;
        item.Bottom = y;
        item.Active = true;
      }
    }
  }
}
