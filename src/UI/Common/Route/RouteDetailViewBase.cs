/*
 * Abstract base for the route detail tile: declares the update methods its controller calls, holds
 * the controller and the download, watch and select-route buttons, and builds those buttons.
 * Subclasses create waitingIndicator; SetWaitingIndicator calls it without a null check, so it
 * must exist before the controller first shows or hides it.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Route
{
    [Obsolete("Use Dashboard/RouteDetail/RouteDetailView instead.")]
    public abstract class RouteDetailViewBase : TilePageView
    {
        private const string EyeIconPath = "Images/Icons/icon-eye";
        protected UIWaitingIndicatorView waitingIndicator;

        public RouteDetailViewControllerBase Controller { get; protected set; }
        public UIButton DownloadButton { get; protected set; }
        public UIButton WatchButton { get; protected set; }
        public UIButton SelectRouteButton { get; protected set; }

        public abstract void UpdateView(RouteDetailData route, UnitSystem unitSystem);
        public abstract void UpdateView(RouteInfoData route, UnitSystem unitSystem);
        public abstract void RefreshView();
        public abstract void UpdateDownloadStatus(RouteVideoDownloadStatus status);
        public abstract void UpdateDownloadProgress(float value);
        
        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        /// <summary>
        /// Both byte counts go through FormatMemory and are joined as "downloaded / total".
        /// </summary>
        protected static string FormatDownloadProgress(RouteVideoDownloadProgress progress)
        {
            return progress.DownloadedBytes.FormatMemory() + " / " + progress.TotalBytes.FormatMemory();
        }

        /// <summary>
        /// The icon is scaled to iconHeight with its aspect ratio kept: a 64×32 sprite at 8.75 gets
        /// width 8.75 × 64 / 32 = 17.5. MinWidth is cleared before SetPreferredWidth fits the
        /// button.
        /// </summary>
        protected static UIButton CreateButton(string name, Transform transform, string 
            label, string iconPath, UnityAction action, float iconHeight = 8.75f)
        {
            var button = ButtonFactory.CreateWhite25(transform, label,
                Resources.Load<Sprite>(iconPath), ButtonSize.Small, ButtonStyle.Round);

            button.Image.Height = iconHeight;
            button.Image.Width = iconHeight * button.Image.NativeSize.x / button.Image.NativeSize.y;
            button.name = name;
            button.MinWidth = 0;
            button.SetPreferredWidth();
            button.OnClick.AddListener(action);

            return button;
        }

        /// <summary>
        /// Uses the eye icon and a localized label, with null as the click action; any click
        /// behavior must be attached by the caller.
        /// </summary>
        protected UIButton CreateWatchButton(string name, Transform transform){
           return CreateButton(name, transform, I18n.Dashboard.Get("watchOnlineRiders"), EyeIconPath, null);
        }

        /// <summary>
        /// Controller is read at click time, so a controller assigned after the button is built is
        /// used; with none, the click does nothing.
        /// </summary>
        protected UIButton CreateSelectRouteButton(string name, Transform transform, string label)
        {
            var button = ButtonFactory.CreateBlue(transform, label, null, 
                ButtonSize.Plain, ButtonStyle.Plain);

            button.name = name;
            button.OnClick.AddListener(() =>
            {
                if (Controller != null)
                {
                    Controller.ChangeRoute();
                }
            });

            return button;
        }
    }
}
