/*
 * Fixed-height list row shown when there are no achievements, holding a centred no-data message.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
  public class EmptyAchievementsListViewItem : UIListViewItem
  {
    public const int ViewHeight = 168;
    private const int SideInset = 160;

    private NoDataView emptyView;
    
    protected override void Initialize()
    {
      base.Initialize();

      emptyView = Create<NoDataView>(transform);
      emptyView.name = "emptyView";
      emptyView.SetLabel(I18n.Other.Get("noAchievementsLabel"));
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // The message may use the row width minus 160 on each side. After shrinking to its text, it
      // is centred in the row.
      emptyView.MaxWidth = Width - 2 * SideInset;
      emptyView.TrimSize();
      emptyView.Center = Size / 2;
    }
  }
}
