/*
 * Adds keyboard or controller navigation to the ride-mode screen by registering each interactive
 * control with a UINavigation component and linking neighbours by hand. The graph is rebuilt from
 * scratch in Start and after every Set, so it matches the controls present at that point. The
 * ghost-riders controls are optional, and the links route around them when they are absent.
 */
using System;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection {
  public class RideModeSelectionScreenDesktop : RideModeSelectionScreenBase {
    UINavigation navigation;

    protected override void Start() {
      base.Start();
      UpdateNavigation();
    }

    protected override void Initialize() {
      base.Initialize();
      navigation = AddComponent<UINavigation>();
    }

    public override void Set(Action startTrainingAction, Action startTimeTrialAction, int routeId) {
      base.Set(startTrainingAction, startTimeTrialAction, routeId);
      UpdateNavigation();
    }

    void UpdateNavigation() {
      // Clearing first keeps repeated rebuilds from stacking duplicate nodes.
      navigation.Clear();
      var titleCloseNode = navigation.Add(title.CloseButton.ButtonComponent);
      var trainingViewNode = navigation.Add(trainingView.ButtonComponent);
      var timeTrialNode = navigation.Add(timeTrialView.ButtonComponent);
      var settingsButtonNode = navigation.Add(settingsButton.ButtonComponent);
      var editButtonNode = navigation.Add(quickSettingsView.VirtualPartnersView.EditButton.ButtonComponent);

      Node ghostRidersViewMinusNode = null;
      Node ghostRidersViewPlusNode = null;

      if (quickSettingsView.GhostRidersView != null) {
        ghostRidersViewMinusNode = navigation.Add(quickSettingsView.GhostRidersView.MinusButton.ButtonComponent);
        ghostRidersViewPlusNode = navigation.Add(quickSettingsView.GhostRidersView.PlusButton.ButtonComponent);
      }

      var realityViewMinusNode = navigation.Add(quickSettingsView.RealityLevelView.MinusButton.ButtonComponent);
      var realityViewPlusNode = navigation.Add(quickSettingsView.RealityLevelView.PlusButton.ButtonComponent);
      var compareWithPRNode = navigation.Add(quickSettingsView.CompareWithPRView.CompareWithPRToggleBar.SelectableComponent);

      // Settings and close form the top row, the two cards the middle row, and the quick-settings
      // controls the bottom row from left to right; bottom controls on the left go up to the
      // training card and those on the right go up to the time-trial card.
      trainingViewNode.Up(settingsButtonNode).Left(settingsButtonNode).Right(timeTrialNode).Down(editButtonNode);
      timeTrialNode.Up(titleCloseNode).Left(trainingViewNode).Down(realityViewPlusNode).Right(titleCloseNode);
      settingsButtonNode.Down(trainingViewNode).Right(titleCloseNode);
      titleCloseNode.Down(timeTrialNode).Left(settingsButtonNode);
      // Without a ghost-riders view the edit button links straight to the reality minus button,
      // and that button links back to it.
      editButtonNode.Up(trainingViewNode).Right(ghostRidersViewMinusNode ?? realityViewMinusNode);
      ghostRidersViewMinusNode?.Up(trainingViewNode).Left(editButtonNode).Right(ghostRidersViewPlusNode);
      ghostRidersViewPlusNode?.Up(trainingViewNode).Left(ghostRidersViewMinusNode).Right(realityViewMinusNode);
      realityViewMinusNode.Up(timeTrialNode).Left(ghostRidersViewPlusNode ?? editButtonNode).Right(realityViewPlusNode);
      realityViewPlusNode.Up(timeTrialNode).Left(realityViewMinusNode).Right(compareWithPRNode);
      compareWithPRNode.Up(timeTrialNode).Left(realityViewPlusNode);
      
      // Focus starts on the training card; the topology is recomputed only after every link is
      // set.
      navigation.Default = trainingViewNode;
      navigation.UpdateTopology();
    }
  }
}
