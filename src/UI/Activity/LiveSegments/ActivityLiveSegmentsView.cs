/*
 * Card that lists Strava live-segment results for an activity, with a layout chosen by the
 * connection type. SetData records the connection type and sets HasSegmentsToShow. It then either
 * sets up the not-connected message and connect button, or builds one ActivityLiveSegmentView per
 * result under a shared header. LayoutChildren places the title and branches on the connection
 * type. It stacks the rows below the header, sets the card height and asks ParentScreen to
 * relayout, so ParentScreen must be set before the first layout.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentsView : UIView
    {
        private LiveSegmentConnectionType currentConnectionStatus;
        private const string StravaText = "STRAVA";
        private const int ViewWidth = 915;
        public UILabel TitleLabel { get; private set; }
        public UILabel UnderTitleLabel { get; private set; }
        public UILabel NotConnectedStravaLabel { get; private set; }
        public UIButton ConnectStravaAccountButton { get; private set; }
        public ActivityLiveSegmentsListHeaderView LiveSegmentsHeaderView { get; private set; }
        public Selectable SelectableComponent { get; private set; }

        public UIScreen ParentScreen { private get; set; }
        public ICollection<ActivityLiveSegmentView> LiveSegmentsViews { get; private set; }

        public bool HasSegmentsToShow { get; private set; }
        
        /// <summary>
        /// A Common connection gets the limited table, without PR and best columns.
        /// </summary>
        public bool LimitedView => currentConnectionStatus == LiveSegmentConnectionType.Common;

        /// <summary>
        /// None and Error show the connect prompt instead of a table.
        /// </summary>
        public bool NoDataView =>
            currentConnectionStatus == LiveSegmentConnectionType.None ||
            currentConnectionStatus == LiveSegmentConnectionType.Error;
        
        protected override void Initialize()
        {
            base.Initialize();

            Width = ViewWidth;
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            TitleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            TitleLabel.name = "TitleLabel";
            TitleLabel.Color = Colors.White;
            TitleLabel.Alignment = TextAnchor.MiddleLeft;
            TitleLabel.Text = StravaText + " " + I18n.Other.Get("liveSegments");

            UnderTitleLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            UnderTitleLabel.name = "UnderTitleLabel";
            UnderTitleLabel.Color = Colors.Workouts.Light;
            UnderTitleLabel.Alignment = TextAnchor.MiddleLeft;
            UnderTitleLabel.Text = I18n.Other.Get("connectStravaPremiumAccountInfoLabel");
            UnderTitleLabel.Hidden = true;
            
            NotConnectedStravaLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            NotConnectedStravaLabel.name = "NotConnectedStravaLabel";
            NotConnectedStravaLabel.Color = Colors.Workouts.Light;
            NotConnectedStravaLabel.Alignment = TextAnchor.UpperCenter;
            NotConnectedStravaLabel.Text = I18n.Other.Get("connectStravaAccountInfoLabel");
            NotConnectedStravaLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NotConnectedStravaLabel.Hidden = true;

            ConnectStravaAccountButton = ButtonFactory.CreateGreen(transform,
                I18n.Other.Get("connectStravaAccountButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            ConnectStravaAccountButton.name = "ConnectStravaAccountButton";
            ConnectStravaAccountButton.Hidden = true;

            LiveSegmentsHeaderView = Create<ActivityLiveSegmentsListHeaderView>(transform);

            LiveSegmentsHeaderView.name = "LiveSegmentsHeaderView";

            LiveSegmentsViews = new List<ActivityLiveSegmentView>();

            SelectableComponent = this.AddComponent<Selectable>();
        }

        public void SetData(ActivityLiveSegmentResultsData liveSegmentsResults, int segmentsOnRoute, UnitSystem unitSystem, 
            Action showConnectedApps)
        {
            // A null argument leaves every child and all state unchanged.
            if (liveSegmentsResults == null)
            {
                return;
            }

            currentConnectionStatus = liveSegmentsResults.ConnectionType;
            var liveSegments = liveSegmentsResults.LiveSegments;

            // Without a connection, segments count as showable whenever the route has any;
            // otherwise only when results came back. For example, None with segmentsOnRoute 3
            // gives true even though no rows are built.
            HasSegmentsToShow = NoDataView ? 
                segmentsOnRoute > 0 : 
                liveSegments != null && liveSegments.Count > 0;

            // With no results, only visibility and the connect button are set up; the header is
            // not filled and no rows are made. Listeners are cleared first so repeated calls don't
            // stack handlers, and the ?. allows a null callback.
            if (liveSegments.IsNullOrEmpty())
            {
                SetChildrenVisibility(currentConnectionStatus);
                
                ConnectStravaAccountButton.OnClick.RemoveAllListeners();
                ConnectStravaAccountButton.OnClick.AddListener(() => showConnectedApps?.Invoke());

                NeedsLayoutChildren = true;

                return;
            }
        
            // Gender comes from the first result only; the list is known to be non-empty here.
            LiveSegmentsHeaderView.Set(liveSegments[0].RiderGender, LimitedView);

            // One row per result. Each row gets the shared header before its Set so that its
            // layout can copy the header's columns.
            foreach (var segment in liveSegments)
            {
                var liveSegmentView = Create<ActivityLiveSegmentView>(transform);
                liveSegmentView.Header = LiveSegmentsHeaderView;
                liveSegmentView.Set(segment, unitSystem, LimitedView);
                LiveSegmentsViews.Add(liveSegmentView);
            }
        
            SetChildrenVisibility(currentConnectionStatus);

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// This only reveals children, apart from hiding the header for None and Error. The connect
        /// button appears only when AppConfig.CanUseExternalBrowser is true. Premium changes
        /// nothing.
        /// </summary>
        private void SetChildrenVisibility(LiveSegmentConnectionType connection)
        {
            switch (connection)
            {
                case LiveSegmentConnectionType.None:
                case LiveSegmentConnectionType.Error:
                    LiveSegmentsHeaderView.Hidden = true;

                    NotConnectedStravaLabel.Hidden = false;
                    if (AppConfig.CanUseExternalBrowser)
                    {
                        ConnectStravaAccountButton.Hidden = false;
                    }
                    break;
                
                case LiveSegmentConnectionType.Common:
                    UnderTitleLabel.Hidden = false;
                    break;
                case LiveSegmentConnectionType.Premium:
                    break;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleLabel.TrimSize();
            TitleLabel.Left = 15;
            TitleLabel.Top = 20;

            // The header spans the whole card, so its right-packed limited layout reaches the
            // card's right edge.
            LiveSegmentsHeaderView.Width = Width;
            LiveSegmentsHeaderView.CenterX = Width / 2.0f;

            // None and Error return early, because the not-connected layout sets its own height
            // and there are no rows to place.
            switch (currentConnectionStatus)
            {
                case LiveSegmentConnectionType.None:
                case LiveSegmentConnectionType.Error:
                    LayoutChildrenNotConnected();
                    return;
                case LiveSegmentConnectionType.Common:
                    LayoutChildrenConnected();
                    break;
                case LiveSegmentConnectionType.Premium:
                    LayoutChildrenConnectedPremium();
                    break;
            }

            // Rows start 5 below the header, at its left edge.
            var parametersPosition = new Vector2(LiveSegmentsHeaderView.Left, LiveSegmentsHeaderView.Bottom + 5);
            
            PeldaRia.UI.GridLayout.LayoutGroup(LiveSegmentsViews,
                parametersPosition, 0, 0, 1);

            // The card height is the first row's y plus one ItemSize per row. For example, a
            // header bottom of 100 gives y 105, and 4 rows give 105 + 200 = 305.
            Height = parametersPosition.y + LiveSegmentsViews.Count * ActivityLiveSegmentView.ItemSize;
            // The card height has just changed, so the containing screen must lay out again.
            ParentScreen.NeedsLayoutChildren = true;
        }

        private void LayoutChildrenConnectedPremium()
        {
            LiveSegmentsHeaderView.Top = TitleLabel.Bottom + 20;
        }
        
        private void LayoutChildrenConnected()
        {
            UnderTitleLabel.TrimSize();
            UnderTitleLabel.Left = TitleLabel.Left;
            UnderTitleLabel.Top = TitleLabel.Bottom + 10;
            
            LiveSegmentsHeaderView.Top = UnderTitleLabel.Bottom + 20;
        }

        private void LayoutChildrenNotConnected()
        {
            var centerX = Width / 2.0f;

            // The message wraps within half the width plus 35, which is 492.5 for a 915-wide card,
            // and is centred horizontally.
            NotConnectedStravaLabel.TrimSize(centerX + 35);
            NotConnectedStravaLabel.CenterX = centerX;
            NotConnectedStravaLabel.Top = TitleLabel.Bottom + 40;

            // The button sits in the top right corner, 10 from the top and right edges.
            ConnectStravaAccountButton.Top = 10;
            ConnectStravaAccountButton.Right = Width - 10;
            ConnectStravaAccountButton.SetPreferredWidth();

            // The card ends 60 below the message.
            Height = NotConnectedStravaLabel.Bottom + 60;
            ParentScreen.NeedsLayoutChildren = true;
        }
    }
}
