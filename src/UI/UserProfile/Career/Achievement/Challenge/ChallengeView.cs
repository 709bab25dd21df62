/*
 * Challenge card on the shared achievement layout. It shows the challenge logo, title and end
 * date, plus a points view only when the challenge awards career points.
 */
using Sydenor.Backend.Challenge.Models;
using UnityEngine;
using Sydenor.Backend.Career;

namespace Sydenor.UI.UserProfile.Career.Achievement.Challenge
{
  public class ChallengeView : AchievementViewBase<ChallengeItem>
  {
    public override void Set(ChallengeItem challenge)
    {
      logo.Url = challenge.LogoUrl;
      nameLabel.Text = challenge.Title;
      endDateLabel.Text = CareerHelper.FormatDate(challenge.DateTo);
      // Zero points hides the view, but its value and size are still set.
      careerPointsView.Hidden = challenge.CareerPoints == 0;
      careerPointsView.Set(challenge.CareerPoints);
      careerPointsView.TrimSize();
      NeedsLayoutChildren = true;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      // The date goes bottom-right and the points go bottom-left on every layout, whether or not
      // they are hidden.
      endDateLabel.TrimSize();
      endDateLabel.Right = Width - Inset;
      endDateLabel.Bottom = Height - Inset;
      careerPointsView.Left = Inset;
      careerPointsView.Bottom = Height - Inset;
    }
  }
}
