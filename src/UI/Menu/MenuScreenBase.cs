using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    /// <summary>
    /// Shared base for menu screens. Initialize creates a background, a full-size content area with
    /// three stacked rows (top, middle and bottom), a desktop title whose close button closes the
    /// screen, and a UINavigation component. LayoutChildren sizes these and sets up the row
    /// layouts. Subclasses fill the rows and override CreateNavigationMap. Start calls
    /// UpdateNavigation, which rebuilds the map and topology only while the navigation component is
    /// enabled.
    /// </summary>
    public abstract class MenuScreenBase<TController> : BaseScreen where TController : MenuScreenControllerBase
    {
        protected const string IconsPathFormat = "Images/Icons/{0}";
        protected const string iconEndRide = "menu-end-ride";
        protected const string iconSettings = "menu-inride-settings";
        protected const string iconFindRider = "menu-find-rider";
        protected const string iconStatistics = "menu-statistics";
        protected const string iconSplits = "menu-split";
        protected const string iconMap = "menu-map";
        protected const string iconVideo = "menu-video";
        protected const string iconSensors = "menu-sensors";
        protected const string iconTgBt = "menu-tg-bt";
        protected const string iconTgVolume = "menu-tg-volume";

        protected TitleViewBase title;

        private UIRect content;

        private VerticalLayoutGroup screenLayout;
        private HorizontalLayoutGroup topRowLayout;
        private HorizontalLayoutGroup middleRowLayout;
        private HorizontalLayoutGroup bottomRowLayout;

        protected UIRect topRow;
        protected UIRect middleRow;
        protected UIRect bottomRow;

        /// <summary>
        /// MenuScreen assigns this in its Awake.
        /// </summary>
        public TController Controller { get; protected set; }

        protected UINavigation Navigation;

        public override float ScreenScale => UserSettingsLocal.UIScale;

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            content = UIRect.Create(transform, "content");

            // The title is always the desktop title view here, whatever the subclass.
            title = UIRect.Create<TitleViewDesktop>(transform);
            title.SetTitle(string.Empty);
            title.CloseButtonAction = Close;

            // The close button is selected at once, so focus has a target before the navigation
            // map exists.
            title.CloseButton.ButtonComponent.Select();

            screenLayout = content.AddComponent<VerticalLayoutGroup>();
            topRow = UIRect.Create(content.transform, "topRow");
            topRowLayout = topRow.AddComponent<HorizontalLayoutGroup>();
            middleRow = UIRect.Create(content.transform, "middleRow");
            middleRowLayout = middleRow.AddComponent<HorizontalLayoutGroup>();
            bottomRow = UIRect.Create(content.transform, "bottomRow");
            bottomRowLayout = bottomRow.AddComponent<HorizontalLayoutGroup>();

            Navigation = AddComponent<UINavigation>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;

            content.Width = Width;
            content.Height = Height;

            // Rows keep their own heights and are centered vertically, 30 pixels apart.
            screenLayout.childForceExpandHeight = false;
            screenLayout.spacing = 30;
            screenLayout.childAlignment = TextAnchor.MiddleCenter;

            SetButtonsRowLayout(topRowLayout);
            SetButtonsRowLayout(middleRowLayout);
            SetButtonsRowLayout(bottomRowLayout);
        }

        /// <summary>
        /// Children keep their own sizes, sit 50 pixels apart and are centered, so a row with fewer
        /// entries stays centered.
        /// </summary>
        private void SetButtonsRowLayout(HorizontalLayoutGroup row)
        {
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 50;
            row.childAlignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// Overrides call this first so that each rebuild starts from an empty map.
        /// </summary>
        protected virtual void CreateNavigationMap()
        {
            Navigation.Clear();
        }

        protected void UpdateNavigation()
        {
            // When navigation is disabled, both the map and the topology are left as they are.
            if (!Navigation.enabled) return;

            CreateNavigationMap();

            // The topology is updated only after every link has been set.
            Navigation.UpdateTopology();
        }
    }
}
