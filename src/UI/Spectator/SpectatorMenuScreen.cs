/*
 * Builds the spectator pause menu with Video and Map in the top row, Riders and an optional Splits
 * in the middle row, and Settings and End Watch in the bottom row. Most buttons only forward
 * clicks to public Action properties that the owning code assigns, while Settings calls the
 * controller directly. When BuildConfig.IsLorvavoApp is set, Settings and End Watch move into the
 * middle row and Bluetooth and Volume buttons fill the bottom row. Splits is added later through
 * CreateSplitsButton. CreateNavigationMap builds the directional focus graph and substitutes other
 * nodes wherever Video, Map or Splits are missing.
 */
using System;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator {
    public class SpectatorMenuScreen : MenuScreenBase<SpectatorMenuScreenController> {
        
        public  MenuButtonView    VideoButton    { get; private set; }
        public  MenuButtonView    MapButton      { get; private set; }
        public  MenuToggleButtonView RidersButton   { get; private set; }
        public  MenuToggleButtonView SplitsButton   { get; private set; }
        public  MenuButtonView    SettingsButton { get; private set; }
        public  MenuButtonView    EndWatchButton { get; private set; }
        public  MenuButtonView    Bt { get; private set; }
        public  MenuButtonView    Volume { get; private set; }

        public  Action            VideoButtonClicked    { get; set; }
        public  Action            MapButtonClicked      { get; set; }
        public  Action            RidersButtonClicked   { get; set; }
        public  Action            SplitsButtonClicked   { get; set; }
        public  Action            EndWatchButtonClicked { get; set; }
        
        protected override void Awake() {
            base.Awake();
            
            // The controller is added in Awake, ahead of Initialize, because Initialize reads
            // Controller.BuildConfig and binds Controller.ShowSettings.
            Controller = gameObject.AddComponent<SpectatorMenuScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();

            CloseOnEscape = true;

            var      toprowTransform = topRow.transform;
            // By these names, bottomrowTransform holds the middle row and buttonrowTransform holds
            // the bottom row. The buttons below are parented by these names, so Riders lands in
            // the middle row.
            var      bottomrowTransform = middleRow.transform;
            var      buttonrowTransform = bottomRow.transform;
                
            VideoButton = UIRect.Create<MenuButtonView>(toprowTransform, "VideoButton");
            VideoButton.SetButtonLabel(I18n.Other.Get("menuVideo"));
            VideoButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconVideo)));
            // The lambda reads VideoButtonClicked at click time, so the owner can assign or
            // replace the handler after the screen is built. A null handler makes the click do
            // nothing.
            VideoButton.ButtonClickAction = () => VideoButtonClicked?.Invoke();

            MapButton = UIRect.Create<MenuButtonView>(toprowTransform, "MapButton");
            MapButton.SetButtonLabel(I18n.Other.Get("menuMap"));
            MapButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconMap)));
            MapButton.ButtonClickAction = () => MapButtonClicked?.Invoke();

            RidersButton = UIRect.Create<MenuToggleButtonView>(bottomrowTransform, "RidersButton");
            
            RidersButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconFindRider)));
            RidersButton.ButtonClickAction = () => RidersButtonClicked?.Invoke();

            SettingsButton = UIRect.Create<MenuButtonView>(buttonrowTransform, "SettingsButton");
            SettingsButton.SetButtonLabel(I18n.Other.Get("menuSettings"));
            SettingsButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSettings)));
            SettingsButton.ButtonClickAction = Controller.ShowSettings;
            
            EndWatchButton = UIRect.Create<MenuButtonView>(buttonrowTransform, "EndWatchButton");
            EndWatchButton.SetButtonLabel(I18n.Other.Get("menuQuit"));
            EndWatchButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconEndRide)));
            EndWatchButton.ButtonClickAction = () => EndWatchButtonClicked?.Invoke();
            
            if(Controller.BuildConfig.IsLorvavoApp) {
                // Moving Settings and End Watch next to Riders frees the bottom row for the
                // Bluetooth and Volume buttons created below.
                SettingsButton.Parent = bottomrowTransform;
                EndWatchButton.Parent = bottomrowTransform;

                Bt = UIRect.Create<MenuButtonView>(buttonrowTransform, "Bt");
                Bt.Button.name = "BtButtonView";
                Bt.SetButtonLabel(I18n.Other.Get("menuLorvavoBluetooth"));
                Bt.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgBt)));
                Bt.ButtonClickAction = MenuScreenControllerBase.Bt;

                Volume = UIRect.Create<MenuButtonView>(buttonrowTransform, "Volume");
                Volume.Button.name = "VolumeButtonView";
                Volume.SetButtonLabel(I18n.Other.Get("menuLorvavoVolume"));
                Volume.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgVolume)));
                Volume.ButtonClickAction = MenuScreenControllerBase.Volume;
            }
            
            RidersButton.SetButtonLabel(I18n.Other.Get("menuRiders"));
        }

        /// <summary>
        /// Splits is not built in Initialize. This method appends it to the middle row after Riders
        /// and then calls UpdateNavigation so the focus map includes the new button.
        /// </summary>
        public void CreateSplitsButton()
        {
            var bottomrowTransform = middleRow.transform;
                
            SplitsButton = UIRect.Create<MenuToggleButtonView>(bottomrowTransform, "SplitsButton");
            
            SplitsButton.SetButtonLabel(I18n.Other.Get("menuSplits"));
            SplitsButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSplits)));
            SplitsButton.ButtonClickAction = () => SplitsButtonClicked?.Invoke();

            UpdateNavigation();
        }

        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();
            
            var closeNode = Navigation.Add(title.CloseButton.ButtonComponent, null);
            // Video and Map get nodes only while they are active, and Splits gets one only after
            // CreateSplitsButton has run. A missing node stays null, and the fallbacks below route
            // around it.
            var videoNode = VideoButton.Active ? Navigation.Add(VideoButton.Button.ButtonComponent, null) : null;
            var mapNode = MapButton.Active ? Navigation.Add(MapButton.Button.ButtonComponent, null) : null;
            var ridersNode = Navigation.Add(RidersButton.Button.ButtonComponent, null);
            var splitsNode = SplitsButton == null ? null : Navigation.Add(SplitsButton.Button.ButtonComponent, null);
            var settingsNode = Navigation.Add(SettingsButton.Button.ButtonComponent, null);
            var endWatchNode = Navigation.Add(EndWatchButton.Button.ButtonComponent, null);

            // Each fallback picks the nearest existing node. For example, with Video hidden and no
            // Splits, videoMapRightNode is Riders and videoMapLeftNode, ridersLeftNode and
            // ridersUpNode all resolve to Map.
            var videoMapRightNode = splitsNode ?? ridersNode;
            var videoMapLeftNode = mapNode ?? videoNode ?? videoMapRightNode;
            var ridersLeftNode = videoNode ?? mapNode ?? ridersNode;
            var ridersUpNode = videoNode ?? mapNode ?? closeNode;
            var splitsUpNode = mapNode ?? videoNode ?? closeNode;
            var noTopRow = videoNode == null && mapNode == null;
            // With no top row, Left and Right from Riders jump to Close. With a top row and no
            // Splits, both resolve to Riders itself, so horizontal moves stay put.
            var settingsLeftNode = noTopRow ? closeNode : splitsNode ?? ridersNode;
            var settingsRightNode = noTopRow ? closeNode : ridersNode;

            // Up from Close goes to End Watch, and Down from Settings and End Watch returns to
            // Close, so vertical movement cycles through the whole menu.
            closeNode.Down(videoMapLeftNode).Left(videoMapLeftNode).Right(ridersLeftNode).Up(endWatchNode);
            videoNode?.Left(closeNode).Right(mapNode ?? closeNode).Up(closeNode).Down(ridersNode);
            mapNode?.Left(videoNode ?? closeNode).Right(closeNode).Up(closeNode).Down(videoMapRightNode);
            ridersNode.Left(settingsLeftNode).Right(splitsNode ?? settingsRightNode).Up(ridersUpNode).Down(settingsNode);
            splitsNode?.Left(ridersNode).Right(settingsRightNode).Up(splitsUpNode).Down(endWatchNode);
            settingsNode.Left(endWatchNode).Right(endWatchNode).Up(ridersNode).Down(closeNode);
            endWatchNode.Left(settingsNode).Right(settingsNode).Up(videoMapRightNode).Down(closeNode);
            
            // Close receives focus first, and it is the only node that exists in every
            // configuration.
            Navigation.Default = closeNode;
        }
    }
}
