/*
 * Builds and maintains the directional navigation graph for the desktop spectator screen. The
 * graph links the header buttons, the optional video-mode buttons, any open dialogs, and the
 * controls and rows of whichever panel is active (riders or splits). UpdateNavigation is the
 * single rebuild path. It clears the UINavigation component, re-adds every current control as a
 * node, links each node's Left, Right, Down and Up neighbours through null-coalescing fallback
 * chains so hidden controls are skipped, then makes the menu button the default and refreshes the
 * topology. Rebuilds are triggered by list, dropdown and dialog events, by panel toggles and
 * visibility changes, and by per-frame polling of the active list's child count through the shared
 * itemCount field.
 */
using System.Collections.Generic;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dialog;
using Sydenor.UI.Training.RidersList;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Sydenor.UI.Spectator
{
    public class SpectatorScreenDesktop : SpectatorScreenBase
    {
        /// <summary>
        /// Added in Initialize. UpdateNavigation does nothing while this component is disabled.
        /// </summary>
        private UINavigation navigation;

        /// <summary>
        /// Child count of the active list's content when the graph was last rebuilt from polling.
        /// Update compares it each frame, and the toggles reset it to 0 to force a fresh
        /// comparison.
        /// </summary>
        private int itemCount = 0;

        protected override RidersViewBase CreateRidersView()
        {
            return UIRect.Create<RidersViewDesktop>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            // UpdateNavigation dereferences this component, so it is added before the listeners
            // below that call UpdateNavigation are registered.
            navigation = this.AddComponent<UINavigation>();
            
            RidersView.RidersListView.OnValueChanged.AddListener(_ =>
            {
                UpdateNavigation();
            });
            RidersView.RidersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            SplitsView.ResultsListView.OnValueChanged.AddListener(_ =>
            {
                UpdateNavigation();
            });
            SplitsView.ResultsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            SplitsView.SplitSelectionDropdown.OnValueChanged.AddListener(_ =>
            {
                UpdateNavigation();
            });

            // This is an assignment, so it replaces any handler previously set on dialogsView
            // rather than adding another.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
        }

        protected override void Start()
        {
            base.Start();
            // Builds the first graph once the base screen has started.
            UpdateNavigation();
        }

        protected override void Update()
        {
            base.Update();
            // Polling catches row objects added to or removed from the list content that the
            // registered events may not report. When both panels are active, both lists are
            // compared against the same itemCount.
            if (RidersView.Active)
            {
                CheckUpdateNavigation(RidersView.RidersListView);
            }

            if (SplitsView.Active)
            {
                CheckUpdateNavigation(SplitsView.ResultsListView);
            }
        }

        private void CheckUpdateNavigation(UIListView listView)
        {
            // Example: itemCount is 10 and the content now has 12 children, so the graph is
            // rebuilt and 12 is stored. The next frame finds them equal and returns early.
            if (itemCount == listView.Content.transform.childCount)
            {
                return;
            }

            UpdateNavigation();
            itemCount = listView.Content.transform.childCount;
        }

        public override void ToggleRidersList()
        {
            base.ToggleRidersList();
            // Resetting to 0 makes the next Update rebuild again whenever the newly shown list
            // content has any children.
            itemCount = 0;
            UpdateNavigation();
        }

        public override void ToggleSplitsView()
        {
            base.ToggleSplitsView();
            itemCount = 0;
            UpdateNavigation();
        }

        public override bool ShowVideoModeButtons
        {
            get => showVideoModeButtons;
            set
            {
                // Skips the base setter and the rebuild when the value is unchanged.
                if (showVideoModeButtons == value)
                {
                    return;
                }
                
                base.ShowVideoModeButtons = value;
                UpdateNavigation();
            }
        }

        public override void SetChangeViewModeButtonVisible(bool visible)
        {
            // Active is read before and after the base call, so the graph is rebuilt only when the
            // button's visibility actually changes.
            bool before = changeViewModeButton.Active;
            base.SetChangeViewModeButtonVisible(visible);
            bool after = changeViewModeButton.Active;
            if (before != after)
            {
                UpdateNavigation();
            }
        }

        private void UpdateNavigation()
        {
            if (!navigation.enabled)
            {
                return;
            }
            
            // Every call re-adds all nodes from scratch, so the old nodes must be cleared first.
            navigation.Clear();
            
            (Node dialogNodeFirst, Node dialogNodeLast) = GetDialogNodes();
            // Optional controls yield null nodes when hidden. The fallback chains and
            // null-conditional calls below rely on this.
            Node changeViewModeButtonNode = changeViewModeButton.Active ? navigation.Add(changeViewModeButton.ButtonComponent) : null;
            Node closeButtonNode = navigation.Add(CloseButton.ButtonComponent);
            Node menuButtonNode = navigation.Add(menuButton.ButtonComponent);
            Node videoModeFrontNode = ShowVideoModeButtons ? navigation.Add(videoModeFrontButton.ButtonComponent) : null;
            Node videoModePanoNode = ShowVideoModeButtons ? navigation.Add(videoModePanoButton.ButtonComponent) : null;
            Node videoModeRearNode = ShowVideoModeButtons ? navigation.Add(videoModeRearButton.ButtonComponent) : null;

            (Node searchInputFieldNode, Node genderSelectionNode, Node switchNode, List<Node> 
                listNodes, Node listNodeFirst, Node listNodeLast) = GetContentNodes();

            // Each fallback picks the nearest visible neighbour. Example: with the
            // change-view-mode button hidden, upperRightNode1 is the close button. With the video
            // buttons hidden, upperRightNode2 becomes that same node, while upperRightNode3 and
            // upperRightNode4 end up null.
            Node upperRightNode1 = changeViewModeButtonNode ?? closeButtonNode;
            Node upperRightNode2 = videoModeFrontNode ?? upperRightNode1;
            Node upperRightNode3 = videoModePanoNode ?? videoModeFrontNode;
            Node upperRightNode4 = videoModeRearNode ?? videoModePanoNode;
            Node bottomRightNode1 = switchNode ?? upperRightNode4;
            // Selects the rightmost control of the panel row: the follow-leader switch, then the
            // gender dropdown, then the search or split field. In the splits view no switch
            // exists, so this resolves to the gender dropdown.
            Node bottomLeftNode1 = switchNode ?? genderSelectionNode ?? searchInputFieldNode;
            Node bottomLeftNode2 = videoModeRearNode ?? bottomLeftNode1;
            Node bottomLeftNode3 = videoModePanoNode ?? bottomLeftNode2;
            Node bottomLeftNode4 = videoModeFrontNode ?? bottomLeftNode3;

            if (dialogNodeFirst != null)
            {
                // The menu button is passed as both outer neighbours of the dialog chain.
                NavigationNodesFactory.CreateDialogsNavigation(navigation, dialogsView, dialogNodeFirst, dialogNodeLast, 
                    menuButtonNode, menuButtonNode);
            }
            
            // The variable names are inverted relative to their values. Down targets
            // verticalLastNode, which is the first dialog or else the first list node. Up targets
            // verticalFirstNode, which is the last dialog or else the last list node. Every header
            // and panel node uses this same pair.
            Node verticalLastNode = dialogNodeFirst ?? listNodeFirst;
            Node verticalFirstNode = dialogNodeLast ?? listNodeLast;

            // The video buttons link rightward toward the close button and leftward toward the
            // panel row. Their fallbacks make Left and Right wrap around the top bar.
            videoModeRearNode?.Left(bottomLeftNode1).Right(upperRightNode3).Down(verticalLastNode).Up(verticalFirstNode);
            videoModePanoNode?.Left(bottomLeftNode2).Right(upperRightNode2).Down(verticalLastNode).Up(verticalFirstNode);
            videoModeFrontNode?.Left(bottomLeftNode3).Right(upperRightNode1).Down(verticalLastNode).Up(verticalFirstNode);
            changeViewModeButtonNode?.Left(dialogNodeFirst ?? bottomLeftNode4).Right(closeButtonNode).Down(verticalLastNode).Up(verticalFirstNode);
            // The close button's left neighbour falls back from the change-view-mode button to the
            // first dialog, then to the leftmost remaining bottom-left candidate.
            closeButtonNode.Left(changeViewModeButtonNode ?? dialogNodeFirst ?? bottomLeftNode4).Right(menuButtonNode).Down(verticalLastNode).Up(verticalFirstNode);
            menuButtonNode.Left(closeButtonNode).Right(dialogNodeFirst ?? searchInputFieldNode ?? bottomRightNode1).Down(verticalLastNode).Up(verticalFirstNode);
            searchInputFieldNode?.Left(menuButtonNode).Right(genderSelectionNode ?? bottomRightNode1).Down(verticalLastNode).Up(verticalFirstNode);
            genderSelectionNode?.Left(searchInputFieldNode).Right(bottomRightNode1).Down(verticalLastNode).Up(verticalFirstNode);
            switchNode?.Left(genderSelectionNode ?? searchInputFieldNode).Right(upperRightNode4).Down(verticalLastNode).Up(verticalFirstNode);
            // List rows are linked with the search node and the menu button as their outer
            // neighbours.
            NavigationNodesFactory.CreateListNavigation(listNodes, searchInputFieldNode, menuButtonNode, menuButtonNode, menuButtonNode);
            
            // The menu button is the default focus because it is the one header node added on
            // every rebuild without a condition.
            navigation.Default = menuButtonNode;
            // Called only after every node and link has been set for this rebuild.
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Scans forward for the first dialog with a main button and backward for the last one,
        /// skipping null dialogs and dialogs without a main button. Both results are null when no
        /// dialog qualifies.
        /// </summary>
        private (Node, Node) GetDialogNodes()
        {
            Node dialogNodeFirst = null;
            Node dialogNodeLast = null;
            for (int i = 0; i < dialogsView.GetDialogsCount(); i++)
            {
                BaseDialog dialog = dialogsView.GetDialog(i);
                if (dialog == null || dialog.MainButton == null)
                {
                    continue;
                }

                dialogNodeFirst = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }
            for (int i = dialogsView.GetDialogsCount() - 1; i >= 0; i--)
            {
                BaseDialog dialog = dialogsView.GetDialog(i);
                if (dialog == null || dialog.MainButton == null)
                {
                    continue;
                }

                dialogNodeLast = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }
            return (dialogNodeFirst, dialogNodeLast);
        }
        
        /// <summary>
        /// The riders view takes precedence when it is active. In the splits view, the
        /// split-selection dropdown fills the search slot and no switch is added. When neither
        /// panel is active, all six values are null.
        /// </summary>
        private (Node, Node, Node, List<Node>, Node, Node) GetContentNodes()
        {
            Node searchInputFieldNode = null;
            Node genderSelectionNode = null;
            Node switchNode = null;
            (List<Node> listNodes, Node listNodeFirst, Node listNodeLast) = (null, null, null);

            if (RidersView.Active)
            {
                searchInputFieldNode = navigation.Add(RidersView.SearchInputField.InputFieldComponent);
                genderSelectionNode = navigation.Add(RidersView.GenderFilterSelectionDropdown.ButtonComponent);
                // The follow-leader switch is added only while it is visible, so switchNode is
                // null otherwise.
                switchNode = RidersView.FollowLeaderSwitch.Active 
                    ? navigation.Add(RidersView.FollowLeaderSwitch.ToggleComponent) : null;
                (listNodes, listNodeFirst, listNodeLast) = NavigationNodesFactory.GetListNodes(navigation, RidersView.RidersListView);
            }
            else if (SplitsView.Active)
            {
                searchInputFieldNode = navigation.Add(SplitsView.SplitSelectionDropdown.ButtonComponent);
                genderSelectionNode = navigation.Add(SplitsView.GenderFilterSelectionDropdown.ButtonComponent);
                (listNodes, listNodeFirst, listNodeLast) = NavigationNodesFactory.GetListNodes(navigation, SplitsView.ResultsListView);
            }

            return (searchInputFieldNode, genderSelectionNode, switchNode, listNodes, listNodeFirst, listNodeLast);
        }
    }
}
