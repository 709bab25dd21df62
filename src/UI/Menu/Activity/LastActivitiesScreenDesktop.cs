/*
 * Desktop last-activities screen that adds directional controller navigation over its buttons. The
 * navigation is rebuilt from scratch whenever the visible rows change, the empty panel is toggled
 * or the activities reload. The close button is set as the default node each time. When the list
 * is shown, each visible row with an upload-again button adds a linked upload and delete node;
 * otherwise the close button leads down to the diary button.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI.ListView;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Menu.Activity
{
    public class LastActivitiesScreenDesktop : LastActivitiesScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            // Scrolling changes which rows are on screen, so the navigation is rebuilt then.
            activitiesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            navigation = AddComponent<UINavigation>();
            // Focus moves between buttons without animation.
            navigation.AnimateTransition = false;
            UpdateNavigation();
        }

        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewDesktop>(transform);
        }

        protected override void ShowNoActivitiesView(bool show)
        {
            base.ShowNoActivitiesView(show);

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // Calls made before Initialize adds the navigation component, or while it is disabled,
            // are skipped.
            if (navigation == null || !navigation.enabled)
            {
                return;
            }

            // Clearing first drops the nodes of rows that have scrolled away or been deleted.
            navigation.Clear();

            Node close = navigation.Add(titleView.CloseButton.ButtonComponent);

            if (activitiesListView.Active)
            {
                List<Node> uploadAgainNodes = new List<Node>();
                List<Node> deleteNodes = new List<Node>();
                foreach (UIListViewItem item in activitiesListView.VisibleItems)
                {
                    ActivityView activityView = item as ActivityView;
                    // Rows whose buttons are hidden (Uploading or Success) add no nodes, so focus
                    // can't land on an invisible button.
                    if (activityView != null && !activityView.UploadAgainButton.Hidden)
                    {
                        Node uploadNode = navigation.Add(activityView.UploadAgainButton.ButtonComponent);
                        uploadAgainNodes.Add(uploadNode);
                        Node deleteNode = navigation.Add(activityView.DeleteButton.ButtonComponent);
                        deleteNodes.Add(deleteNode);
                    }
                }

                Node firstUploadAgainButton = uploadAgainNodes.FirstOrDefault();
                // Close leads down to the first row's upload button, or to null when no visible
                // row has one.
                close.Down(firstUploadAgainButton);
                for (int i = 0; i < uploadAgainNodes.Count; i++)
                {
                    Node up = i > 0 ? uploadAgainNodes[i - 1] : close;
                    Node down = (i < uploadAgainNodes.Count - 1) ? uploadAgainNodes[i + 1] : null;
                    // The rows form two linked columns. With three rows, for example, upload[1]
                    // goes up to upload[0], down to upload[2] and right to delete[1]. The top row
                    // goes up to close, and the last row's down is null.
                    uploadAgainNodes[i].Up(up).Down(down).Right(deleteNodes[i]);

                    Node deleteUp = i > 0 ? deleteNodes[i - 1] : close;
                    Node deleteDown = (i < deleteNodes.Count - 1) ? deleteNodes[i + 1] : null;
                    deleteNodes[i].Up(deleteUp).Down(deleteDown).Left(uploadAgainNodes[i]);
                }
            }
            else
            {
                SetDiaryNavigation(close);
            }

            navigation.Default = close;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Virtual so that a subclass can leave the diary button out of the navigation.
        /// </summary>
        protected virtual void SetDiaryNavigation(Node close)
        {
            Node diaryButton = navigation.Add(trainingDiaryButton.ButtonComponent);
            close.Down(diaryButton);
            diaryButton.Up(close);
        }

        protected override void OnActivitiesUpdated(IList<ActivityData> activities)
        {
            base.OnActivitiesUpdated(activities);

            UpdateNavigation();
        }
    }
}
