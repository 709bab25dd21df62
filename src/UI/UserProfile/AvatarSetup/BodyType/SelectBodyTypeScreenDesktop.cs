/*
 * Desktop variant of the body-type screen that adds focus navigation for directional input.
 * UpdateNavigation clears and rebuilds the whole navigation graph whenever the screen state
 * changes: on start, when the dialog count or the visible list items change, when full screen is
 * toggled, and when the loading or error view is shown or hidden. Before a loading or error view
 * takes over, the focused node is remembered so that focus can return to it once the normal graph
 * is rebuilt.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.AvatarSetup.Navigation;

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType
{
    using PeldaRia.UI;

    public class SelectBodyTypeScreenDesktop : SelectBodyTypeScreenBase
    {
        private UINavigation navigation;

        private Node lastSelectedNode;

        protected override UIColorSlider CreateColorSlider()
        {
            return CreateSubview<UIColorSliderAppleTv>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.navigation = this.AddComponent<UINavigation>();

            this.NumberOfDialogsChanged = this.UpdateNavigation;

            this.ListView.OnVisibleItemsChanged.AddListener(this.UpdateNavigation);
        }

        protected override void Start()
        {
            base.Start();

            this.UpdateNavigation();
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);

            this.UpdateNavigation();
        }

        public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
        {
            // Read before the base call, while the node from the normal layout is still the
            // selected one.
            this.lastSelectedNode = this.navigation.Selected;
            base.ShowLoadingIndicator(message, cancelAction);
            this.UpdateNavigation();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            this.UpdateNavigation();
        }

        protected override void ShowErrorView()
        {
            this.lastSelectedNode = this.navigation.Selected;
            base.ShowErrorView();
            this.UpdateNavigation();
        }

        protected override void HideErrorView()
        {
            base.HideErrorView();
            this.UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            this.navigation.Clear();
            
            // Only the body-type list node and the full-screen button node are kept from the
            // factory's result.
            var (_, _, bodyType, fullScreenAvatarViewActive, _) = AvatarSetupNavigationFactory.SetupNavigation(this.navigation, this.backButton.ButtonComponent, this.colorSlider, this.avatarView.FullScreenButton.ButtonComponent, this.closeFullScreenButton.ButtonComponent, null, null, null, this.ListView, this.isFullScreenAvatarView, this.loadingIndicatorView, this.errorView);

            // The gender toggle joins the graph only in the normal state: no error view, no
            // loading view and no full-screen avatar.
            if (this.errorView == null && this.loadingIndicatorView == null && !this.isFullScreenAvatarView)
            {
                var tab = this.navigation.Add(this.genderToggleBar.SelectableComponent);
                bodyType.Right(tab);
                
                // The list links right to the toggle and the toggle links left back to the list.
                // The toggle links down to the full-screen button, which may be null, and that
                // button links up to the toggle.
                tab.Down(fullScreenAvatarViewActive).Left(bodyType);
                fullScreenAvatarViewActive?.Up(tab);

                if (this.lastSelectedNode != null)
                {
                    // The remembered node becomes the default once and is then cleared, so later
                    // rebuilds fall back to the factory's default.
                    this.navigation.Default = this.lastSelectedNode;
                    this.lastSelectedNode = null;
                }
            }
            
            this.navigation.UpdateTopology();
        }
    }
}
