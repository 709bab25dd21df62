/*
 * Builds keyboard or gamepad focus navigation for the desktop achievements screen. Each rebuild
 * clears the UINavigation graph and adds the top bar, the back button, the challenges, lifetime
 * and outdoor headers, and the visible, non-hidden cards of each section. It then wires each
 * section's cards as a grid and makes the back button the default. Rebuilds run on start, when the
 * list's visible items change and when the dialog count changes. While the top bar reports a
 * dialog, only the top bar's own nodes are added.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.Career.Achievement.Challenge;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using Unity.VisualScripting;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
  public class AchievementsScreenDesktop : AchievementsScreenBase
  {
    private UINavigation navigation;
    public override float VerticallScrollOffsetTop => 250f;
    protected override void Start()
    {
      base.Start();
      UpdateNavigation();
    }

    protected override void Initialize()
    {
      base.Initialize();

      achievementsList.OnVisibleItemsChanged.AddListener(UpdateNavigation);
      navigation = this.AddComponent<UINavigation>();
      NumberOfDialogsChanged = UpdateNavigation;
    }

    protected void UpdateNavigation()
    {
      navigation.Clear();

      (Node lowestNode, Node, Node, bool showsDialog) topBarNode = topBar.UpdateNavigation(navigation);
      if (topBarNode.showsDialog)
      {
        return;
      }
      
      var backButton = navigation.Add(achievementsList.HeaderView.BackButton.ButtonComponent);
      var challengesNodes = new List<Node>();
      var achievementsGridNodes = new List<Node>();
      var outdoorAchievementsNodes = new List<Node>();

      var challengesNode = navigation.Add(achievementsList.ChallengesHeaderView.SelectableComponent);
      var achievementsNode = navigation.Add(achievementsList.LifetimeHeaderView.SelectableComponent);
      var outsideAchievementsNode = navigation.Add(achievementsList.OutdoorHeaderView.SelectableComponent);
      // Only rows the list currently shows contribute nodes. Cards scrolled out of view become
      // reachable on the rebuild that OnVisibleItemsChanged triggers.
      challengesNodes.AddRange(GetListNodes<ChallengesListViewItem, ChallengeView>(achievementsList));
      achievementsGridNodes.AddRange(GetListNodes<AchievementsListViewItem, AchievementView>(achievementsList));
      outdoorAchievementsNodes.AddRange(GetListNodes<OutdoorAchievementsListViewItem, OutdoorAchievementView>(achievementsList));

      var firstNodeInChallenges = challengesNodes.FirstOrDefault();
      var firstNodeInAchievements = achievementsGridNodes.FirstOrDefault();
      var firstNodeInOutdoorAchievements = outdoorAchievementsNodes.FirstOrDefault();
      var lastNodeInChallenges = GetFirstNodeOnLastRow(challengesNodes);
      var lastNodeInAchievements = GetFirstNodeOnLastRow(achievementsGridNodes);
      
      if (topBarNode.lowestNode)
      {
        topBarNode.lowestNode!.Down(backButton);
        backButton.Up(topBarNode.lowestNode);
      }

      backButton.Down(challengesNode);
      // Each header goes down to its section's first card, or to the next header when the section
      // has no visible cards. Going up from a header lands on the leftmost card of the previous
      // section's last row, or on that section's header.
      challengesNode.Up(backButton).Down(firstNodeInChallenges ?? achievementsNode);
      achievementsNode.Down(firstNodeInAchievements ?? outsideAchievementsNode).Up(lastNodeInChallenges ?? challengesNode);
      outsideAchievementsNode.Down(firstNodeInOutdoorAchievements).Up(lastNodeInAchievements ?? achievementsNode);

      if (achievementsList.SupportLinkButton != null)
      {
        var supportLink = navigation.Add(achievementsList.SupportLinkButton.ButtonComponent);
        outsideAchievementsNode.Right(supportLink);
        supportLink.Left(outsideAchievementsNode).Up(lastNodeInAchievements ?? achievementsNode).Down(firstNodeInOutdoorAchievements);
      }
      
      CreateGridNavigation<ChallengesListViewItem>(challengesNodes, achievementsList, challengesNode, achievementsNode);
      CreateGridNavigation<AchievementsListViewItem>(achievementsGridNodes, achievementsList, achievementsNode, outsideAchievementsNode);
      CreateGridNavigation<OutdoorAchievementsListViewItem>(outdoorAchievementsNodes, achievementsList, outsideAchievementsNode, null);

      navigation.Default = backButton;
      navigation.UpdateTopology();
    }

    /// <summary>
    /// The detail view gets a graph containing only its close button, which is also the default
    /// focus. The list graph returns when UpdateNavigation next runs.
    /// </summary>
    protected override void ChangeNavigationToAchievementDetail(UIButton closeButton)
    {
      navigation.Clear();
      navigation.Default = navigation.Add(closeButton.ButtonComponent);
      navigation.UpdateTopology();
    }

    private Node? GetFirstNodeOnLastRow(List<Node> nodes)
    {
      var columns = achievementsList.GetColumnCount();
      // With 4 columns, 10 nodes leave 2 on the last row, while 8 nodes leave a full row of 4.
      // Skipping Count minus that number then returns index 8 or index 4, the leftmost card of the
      // last row.
      var nodesOnLastRow = nodes.Count % columns == 0 ? columns : nodes.Count % columns;
      if (!nodes.IsNullOrEmpty())
      {
        return nodes.Skip(nodes.Count - nodesOnLastRow).Take(1).FirstOrDefault();
      }
      return null;
    }
    
    private List<Node> GetListNodes<T, U>(UIListView sourceListView) where T : AchievementsListViewItemBase<U> where U : UIButton
    {
      var nodes = new List<Node>();
      // Rows are matched by exact runtime type. Each row holds Count buttons, and hidden ones get
      // no node.
      var rows = sourceListView.VisibleItems.Where(delegate(UIListViewItem i) { return i.GetType() == typeof(T); });
      foreach (var row in rows)
      {
        var setButtons = (T)row;
        for (int j = 0; j < setButtons.Count; j++)
        {
          UIButton button = setButtons.Get(j);
          if (!button.Hidden)
          {
            nodes.Add(navigation.Add(button.ButtonComponent));
          }
        }
      }
      return nodes;
    }

    private void CreateGridNavigation<T>(List<Node> gridNodes, AchievementsListView list, Node toTop, Node? toBottom) where T : UIListViewItem
    {
      var columns = list.GetColumnCount();
      var count = list.VisibleItems.Where(delegate(UIListViewItem item) { return item.GetType() == typeof(T); }).Count();
      for(int i = 0; i < gridNodes.Count; ++i)
      {
        // Left and right links stay within a row. The first column has no left link, and the right
        // link needs a following card.
        var row = i / columns;
        var col = i % columns;
        var leftNode = col > 0 ? gridNodes[i - 1] : null;
        var rightNode = col < columns - 1 && i + 1 < gridNodes.Count ? gridNodes[i + 1] : null;
        var topNode = row > 0 ? gridNodes[i - columns] : toTop;
        // count is the number of visible rows of this section, so cards on its last row go down to
        // toBottom. On an earlier row with no card directly below, Down falls back to the
        // section's last card. Example with 3 columns and 5 cards: card 1 goes down to card 4,
        // card 2 finds no index 5 and also goes to card 4, and cards 3 and 4 go to toBottom.
        var bottomNode = row < count - 1 ? (i + columns < gridNodes.Count ? gridNodes[i + columns] : gridNodes.LastOrDefault()) : toBottom;
        gridNodes[i].Left(leftNode).Right(rightNode).Up(topNode).Down(bottomNode);
      }
    }
  }
}
