/*
 * Shows the route videos in a scrolling list, with each row's status text, progress bar and two
 * buttons derived from the route's download status. The screen is its own list data source. The
 * controller it adds in Awake fills Data, calls ReloadList, and later pushes single-row changes
 * through UpdateDownloadStatus and UpdateDownloadProgress, which find the visible row by route id.
 * Button clicks read the current status from the controller and either call it directly or open a
 * confirmation dialog whose confirm button calls it. Keyboard navigation is rebuilt whenever the
 * visible rows or the number of dialogs change. It targets the open two-button dialog if there is
 * one, and otherwise the close button and the row buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// Implements IListViewDataSource, so the list view asks this screen for its sections, rows,
    /// row views and heights. There is one section whose rows mirror Data by index.
    /// </summary>
    public abstract class VideoManagerScreenBase : BaseScreen, IListViewDataSource
    {
        /// <summary>
        /// Used both as the fixed row height and as the total horizontal margin of the list. For a
        /// width of 1280 the list is 1180 wide, and being centred it leaves 50 on each side.
        /// </summary>
        private const float ItemHeight = 100f;
        /// <summary>
        /// Every row is a VideoListViewItem, so a single recycle id lets any row view be reused for
        /// any row.
        /// </summary>
        private const string ItemRecycleId = "RecycleId";

        private TitleViewBase titleView;
        private UIListView videoListView;
        private DialogsView dialogsView;
        private UIView noVideosView;
        private UILabel noVideosLabel;
        private UINavigation navigation;
        
        /// <summary>
        /// Added in Awake on the same GameObject. The controller finds this screen again with
        /// GetComponent, and owns all calls to the video manager.
        /// </summary>
        private VideoManagerScreenController controller;

        /// <summary>
        /// Only affects the left (select) button of rows whose download is Done. Rows already built
        /// keep their state until they are rebuilt or get a status update.
        /// </summary>
        public bool AllowsRouteSelection { get; set; } = true;

        protected override void Awake()
        {
            base.Awake();
            
            // Adding the controller here means it exists before any row or dialog button can call
            // it.
            controller = this.AddComponent<VideoManagerScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            
            // Builds the first navigation graph. It relies on titleView and navigation, which are
            // created in Initialize.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Create background image
            CreateBackgroundImage();

            CloseOnEscape = true;

            // Create title view
            titleView = CreateTitle();
            // Clicking the title's close button closes this screen.
            titleView.CloseButtonAction = Close;
            titleView.SetTitle(I18n.Other.Get("menuVideo"));

            // Create video list view
            videoListView = ListViewFactory.Create(transform);
            videoListView.name = "videoListView";
            videoListView.BackgroundColor = Colors.White25;
            videoListView.SetCornerRadius(16);
            videoListView.MaskChildren = true;
            // From here on the list pulls its contents from GetSectionCount, GetRowCount, GetItem
            // and GetItemHeight below.
            videoListView.DataSource = this;
            // The navigation graph contains only the buttons of visible rows, so it must be
            // rebuilt whenever scrolling changes which rows are visible.
            videoListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            
            // Create no videos view
            noVideosView = UIRect.Create<UIView>(transform);
            // Fixed-size placeholder box. The 336-wide label inside it leaves 16 on each side.
            noVideosView.Size = new Vector2(368f, 64f);
            noVideosView.SetCornerRadius(16);
            noVideosView.BackgroundColor = Colors.White25;
            noVideosLabel = LabelFactory.Create(noVideosView.transform, 16, Fonts.WorkSansBlack);
            noVideosLabel.Size = new Vector2(336f, 64f);
            noVideosLabel.Color = Colors.White;
            noVideosLabel.Text = I18n.Other.Get("videoManagerNoVideos");

            // Create dialogs view
            dialogsView = PeldaRia.UI.UIRect.Create<DialogsView>(transform);
            // The dialogs overlay spans the whole screen, and turning off its raycast target keeps
            // the empty overlay from catching pointer input meant for the list.
            dialogsView.RaycastTarget = false;
            // Opening or closing a dialog rebuilds navigation, so focus moves into the dialog and
            // back out again.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;

            // Create navigation
            navigation = this.AddComponent<UINavigation>();
            navigation.AnimateTransition = false;
        }

        /// <summary>
        /// Set by the controller to a fresh list on each reload. Row index equals list index, and
        /// null is treated like an empty list everywhere.
        /// </summary>
        public List<RouteVideoInfo> Data { get; set; }

        /// <summary>
        /// Call after replacing Data. The list rebuilds its rows, then exactly one of the list and
        /// the empty placeholder is made active.
        /// </summary>
        public void ReloadList()
        {
            videoListView.ReloadData();
            bool noVideos = (Data == null || Data.Count == 0);
            noVideosView.Active = noVideos;
            videoListView.Active = !noVideos;
        }

        /// <summary>
        /// Refreshes the status text, both buttons and progress-bar visibility of one row, but not
        /// the progress value itself. A null item means there is nothing to update. Rows built
        /// later get the current state from GetItem anyway.
        /// </summary>
        public void UpdateDownloadStatus(int routeId, RouteVideoDownloadStatus status)
        {
            VideoListViewItem item = GetItem(routeId);
            if (item == null)
            {
                return;
            }

            string statusString = GetDownloadStatusString(status);
            item.SetStatus(statusString);
            item.SetLeftButtonText(GetLeftButtonText(status));
            item.SetLeftButtonInteractable(GetLeftButtonInteractable(status));
            item.SetRightButtonText(GetRightButtonText(status));
            item.SetRightButtonInteractable(GetRightButtonInteractable(status));
            item.SetDownloadProgressActive(GetDownloadProgressActive(status));
        }

        /// <summary>
        /// Sets the bar value on the row if it is visible. Values are passed through unchanged.
        /// </summary>
        public void UpdateDownloadProgress(int routeId, float value)
        {
            VideoListViewItem item = GetItem(routeId);
            if (item == null)
            {
                return;
            }

            item.SetDownloadProgress(value);
        }

        /// <summary>
        /// Opens a modal confirmation. Only its right button deletes, through the controller, which
        /// reloads the whole list when deletion succeeds. routeId is captured, so the dialog acts
        /// on that route even if rows move.
        /// </summary>
        public void ShowDeleteVideoDialog(int routeId)
        {
            DeleteVideoDialog dialog = dialogsView.ShowDialog<DeleteVideoDialog>();
            dialog.Modal = true;
            dialog.RightButtonClickAction = () =>
            {
                controller.DeleteVideo(routeId);
            };
        }

        /// <summary>
        /// Modal confirmation whose right button cancels the download. The controller then pushes
        /// the new status to the row.
        /// </summary>
        public void ShowCancelVideoDownloadDialog(int routeId)
        {
            CancelVideoDownloadDialog dialog = dialogsView.ShowDialog<CancelVideoDownloadDialog>();
            dialog.Modal = true;
            dialog.RightButtonClickAction = () =>
            {
                controller.CancelVideoDownload(routeId);
            };
        }

        /// <summary>
        /// The only member subclasses must supply. Initialize uses the result as the title bar and
        /// wires its close button.
        /// </summary>
        public abstract TitleViewBase CreateTitle();

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Position = new Vector2(0f, 0f);

            // The list height leaves 150 for the title and bottom space, and the list is placed
            // horizontally centred and pushed down by the title's height.
            videoListView.Size = new Vector2(Width - ItemHeight, Height - 150f);
            videoListView.Layout(0.5f, 0f, 0.5f, 0f, 0f, titleView.GetHeight(), 0f, 0f);
            
            // Centres the placeholder on the screen and its label within the placeholder.
            noVideosView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            noVideosLabel.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0f, 0f, 0f, 0f);

            // The dialogs overlay is resized to cover the whole screen on every layout pass.
            dialogsView.Size = Size;
        }

        /// <summary>
        /// Maps a route id to its row in the single section. Only a null Data yields MinValue. A
        /// route missing from Data makes FindIndex return -1, and that path is passed on as it is.
        /// </summary>
        private ListViewPath GetItemPath(int routeId)
        {
            if (Data == null)
            {
                return ListViewPath.MinValue;
            }

            int index = Data.FindIndex(x => x.RouteId == routeId);
            return new ListViewPath(0, index);
        }

        /// <summary>
        /// Returns null when Data is null, or when the list returns nothing that is a
        /// VideoListViewItem for the path (the as cast gives null). Callers treat null as "skip".
        /// </summary>
        private VideoListViewItem GetItem(int routeId)
        {
            ListViewPath path = GetItemPath(routeId);

            if (path == ListViewPath.MinValue)
            {
                return null;
            }

            return videoListView.GetVisibleItem(path) as VideoListViewItem;
        }

        /// <summary>
        /// Localized status label per download state. A value outside the listed states gives null.
        /// </summary>
        private string GetDownloadStatusString(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return I18n.Other.Get("videoManagerNotDownloaded");
                case RouteVideoDownloadStatus.Running:
                    return I18n.Other.Get("videoManagerDownloading");
                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerPausing");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerPaused");
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancelling");
                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerCancelled");
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerFailed");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDownloaded");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The progress bar is shown only in Running, Pausing and Cancelling. In every other state,
        /// None included, it is hidden.
        /// </summary>
        private bool GetDownloadProgressActive(RouteVideoDownloadStatus status)
        {
            switch(status)
            {
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Cancelling:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Units.FormatMemory turns the byte count into text, which is then inserted into the
        /// localized size format.
        /// </summary>
        private string GetSizeString(long bytes)
        {
            return I18n.Other.Get("videoManagerSizeFormat", Units.FormatMemory(bytes));
        }

        private string GetQualityString(int quality)
        {
            return I18n.Other.Get("videoManagerQualityFormat", quality);
        }
        
        /// <summary>
        /// The left button's label follows the state of the download. None gives an empty label;
        /// the three active states give "pause", Paused gives "continue", Cancelled and Failed give
        /// "retry", and Done gives "select". Pausing and Cancelling still read "pause" but are
        /// disabled by GetLeftButtonInteractable.
        /// </summary>
        private string GetLeftButtonText(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return string.Empty;
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerPause");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerContinue");
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerRetry");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerSelect");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The right button cancels while a transfer is active and deletes in every settled state.
        /// None gets an empty label.
        /// </summary>
        private string GetRightButtonText(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return string.Empty;
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancel");
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDelete");
                default:
                    return null;
            }
        }

        /// <summary>
        /// For Done the button depends only on AllowsRouteSelection. For example, Done with
        /// selection off gives false, and Failed gives true. Otherwise the button is disabled only
        /// while Pausing or Cancelling, so None stays enabled even though its label is empty.
        /// </summary>
        private bool GetLeftButtonInteractable(RouteVideoDownloadStatus status)
        {
            if (status == RouteVideoDownloadStatus.Done)
            {
                return AllowsRouteSelection;
            }
            return status != RouteVideoDownloadStatus.Cancelling && 
                   status != RouteVideoDownloadStatus.Pausing;
        }
        
        /// <summary>
        /// Disabled only during the Pausing and Cancelling transitions, so no second command can be
        /// sent while one is still settling.
        /// </summary>
        private bool GetRightButtonInteractable(RouteVideoDownloadStatus status)
        {
            return status != RouteVideoDownloadStatus.Cancelling &&
                   status != RouteVideoDownloadStatus.Pausing;
        }

        /// <summary>
        /// Reads the status from the controller at click time, not from the row, so a stale label
        /// cannot send the wrong command. Failed first tries to resume and falls back to a full
        /// restart when resume returns false. States not listed, including None, do nothing.
        /// </summary>
        private void OnLeftButtonClicked(int routeId)
        {
            switch (controller.GetDownloadStatus(routeId))
            {
                case RouteVideoDownloadStatus.Running:
                    controller.PauseVideoDownload(routeId);
                    break;
                case RouteVideoDownloadStatus.Paused:
                    controller.ResumeVideoDownloadAsync(routeId);
                    break;
                case RouteVideoDownloadStatus.Done:
                    controller.SelectRoute(routeId);
                    break;
                case RouteVideoDownloadStatus.Cancelled:
                    controller.RestartVideoDownloadAsync(routeId);
                    break;
                case RouteVideoDownloadStatus.Failed:
                    bool resumed = controller.ResumeVideoDownloadAsync(routeId);
                    if (!resumed)
                    {
                        controller.RestartVideoDownloadAsync(routeId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Running asks for confirmation before cancelling. Cancelled deletes at once with no
        /// dialog. Paused, Failed and Done ask before deleting. Any other state does nothing.
        /// </summary>
        private void OnRightButtonClicked(int routeId)
        {
            switch (controller.GetDownloadStatus(routeId))
            {
                case RouteVideoDownloadStatus.Running:
                    ShowCancelVideoDownloadDialog(routeId);
                    break;
                case RouteVideoDownloadStatus.Cancelled:
                    controller.DeleteVideo(routeId);
                    break;
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Failed:
                case RouteVideoDownloadStatus.Done:
                    ShowDeleteVideoDialog(routeId);
                    break;
            }
        }

        /// <summary>
        /// The list is always flat: one section and no headers.
        /// </summary>
        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        /// <summary>
        /// The row count follows Data, with null counting as zero rows.
        /// </summary>
        public int GetRowCount(UIListView listView, int section)
        {
            if (Data == null)
            {
                return 0;
            }
            return Data.Count;
        }

        /// <summary>
        /// Reuses a recycled row view when the list has one, and otherwise creates one that the
        /// list may destroy itself. Every field, including the click handlers, is set again so
        /// nothing from the previous row survives. Rows alternate background: row 0 gets Black25,
        /// row 1 is clear, and so on. The handlers capture the route id, not the row index.
        /// </summary>
        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            VideoListViewItem item = listView.GetRecycledItem(ItemRecycleId) as VideoListViewItem;
            if (item == null)
            {
                item = PeldaRia.UI.UIRect.Create<VideoListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
            }
            item.BackgroundColor = (row % 2 == 1) ? Colors.Clear : Colors.Black25;

            RouteVideoInfo videoInfo = Data[row];

            RouteVideoDownloadStatus status = controller.GetDownloadStatus(videoInfo.RouteId);
            RouteVideoDownloadProgress progress = controller.GetDownloadProgress(videoInfo.RouteId);

            item.SetName(videoInfo.Name);
            item.SetSize(GetSizeString(videoInfo.Size));
            item.SetQuality(GetQualityString(videoInfo.Quality));
            item.SetStatus(GetDownloadStatusString(status));
            // The controller's progress value is converted to float for the row's bar.
            item.SetDownloadProgress((float)progress.Value);
            item.SetDownloadProgressActive(GetDownloadProgressActive(status));
            item.SetLeftButtonText(GetLeftButtonText(status));
            item.SetLeftButtonInteractable(GetLeftButtonInteractable(status));
            item.LeftButtonClicked = () => OnLeftButtonClicked(videoInfo.RouteId);
            item.SetRightButtonText(GetRightButtonText(status));
            item.SetRightButtonInteractable(GetRightButtonInteractable(status));
            item.RightButtonClicked = () => OnRightButtonClicked(videoInfo.RouteId);

            return item;
        }
        
        /// <summary>
        /// Left empty; rows are refreshed through GetItem on reload and through
        /// UpdateDownloadStatus and UpdateDownloadProgress.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
            
        }

        /// <summary>
        /// Every row has the same fixed height.
        /// </summary>
        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return ItemHeight;
        }

        /// <summary>
        /// No section header view is supplied, and the header height is zero.
        /// </summary>
        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = false;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0f;
        }

        /// <summary>
        /// Does nothing while the navigation component is disabled. Otherwise it clears the graph
        /// and rebuilds it from scratch, then always ends by updating the topology.
        /// </summary>
        private void UpdateNavigation()
        {
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            // Unity's GetComponentInChildren skips inactive objects by default, so only an active
            // two-button dialog under this screen is found. While one is, only its two buttons are
            // navigable, and focus starts on the main button.
            TwoButtonDialog twoButtonDialog = GetComponentInChildren<TwoButtonDialog>();
            if (twoButtonDialog != null)
            {
                // Add first dialog button
                Node mainButtonNode = navigation.Add(twoButtonDialog.MainButton.ButtonComponent);

                // Add second dialog button
                Node rightButtonNode = navigation.Add(twoButtonDialog.RightButton.ButtonComponent);

                // Navigation from mainButtonNode to rightButtonNode
                mainButtonNode.Right(rightButtonNode);

                // Navigation from rightButtonNode to mainButtonNode
                rightButtonNode.Left(mainButtonNode);

                // Default node
                navigation.Default = mainButtonNode;
            }
            else
            {
                // Add close button
                Node closeNode = navigation.Add(titleView.CloseButton.ButtonComponent);

                // The left and right lists stay index-aligned with the visible rows, so index i in
                // both lists always refers to the same row.
                var leftNodes = new List<Node>();
                var rightNodes = new List<Node>();
                // Each visible item is cast to VideoListViewItem by the foreach. Only visible rows
                // get nodes, so off-screen rows are unreachable until scrolling triggers a
                // rebuild.
                foreach (VideoListViewItem item in videoListView.VisibleItems)
                {
                    Node leftNode = navigation.Add(item.LeftButton.ButtonComponent);
                    Node rightNode = navigation.Add(item.RightButton.ButtonComponent);
                    leftNodes.Add(leftNode);
                    rightNodes.Add(rightNode);
                }

                // Node navigation for close/right
                Node firstRightNode = rightNodes.FirstOrDefault();
                // The close button leads left and down to the first right button, which is null
                // when no rows are visible. Next, the left buttons form one vertical chain and the
                // right buttons another. Each chain's top item goes up to the close button, and
                // its bottom item has no down link. Left and right buttons of the same row link
                // sideways, and every right button's right link wraps to the close button. With
                // three rows, pressing down from the close button reaches row 0's right button.
                // From row 2's left button down goes nowhere. Focus starts on the close button.
                closeNode.Left(firstRightNode).Down(firstRightNode);

                // Node navigation for each list item
                for (int i = 0; i < leftNodes.Count; i++)
                {
                    // Find upper node
                    Node upperNode = (i > 0) ? leftNodes[i - 1] : closeNode;

                    // Find lower node
                    Node lowerNode = (i < (leftNodes.Count - 1)) ? leftNodes[i + 1] : null;

                    // Update node navigation
                    leftNodes[i].Up(upperNode).Right(rightNodes[i]).Down(lowerNode);
                }

                // Node navigation for right buttons
                for (int i = 0; i < rightNodes.Count; i++)
                {
                    // Find upper node
                    Node upperNode = (i > 0) ? rightNodes[i - 1] : closeNode;

                    // Find lower node
                    Node lowerNode = (i < (rightNodes.Count - 1)) ? rightNodes[i + 1] : null;

                    // Update node navigation
                    rightNodes[i]
                        .Left(leftNodes[i])
                        .Up(upperNode)
                        .Right(closeNode)
                        .Down(lowerNode);
                }

                // Default node
                navigation.Default = closeNode;
            }

            // Update navigation topology
            navigation.UpdateTopology();
        }
        
        /// <summary>
        /// The base type and the concrete screen types are passed to UIScreen.CreateScreen, which
        /// makes the choice; the desktop type fills two of the three slots.
        /// </summary>
        public static VideoManagerScreenBase CreateScreen()
        {
            return UIScreen.CreateScreen<VideoManagerScreenBase,
                VideoManagerScreenDesktop,
                VideoManagerScreenMobile,
                VideoManagerScreenDesktop>();
        }
    }
}
