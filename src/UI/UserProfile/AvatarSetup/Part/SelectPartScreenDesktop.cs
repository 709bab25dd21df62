/*
 * The desktop version of the part screen, adding directional focus navigation. Each change that
 * alters which controls are shown rebuilds the whole focus graph through UpdateNavigation: the
 * loading indicator, the error view, each dialog, the full-screen toggle and the visible list
 * rows. The rebuild clears the graph, asks AvatarSetupNavigationFactory for the layout of the
 * current state and updates the topology.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common;
using Sydenor.UI.UserProfile.AvatarSetup.Navigation;
using PeldaRia.UI;
using Sydenor.UI.Workout.Dialogs;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.UI.UserProfile.AvatarSetup.Part
{
    public class SelectPartScreenDesktop: SelectPartScreenBase
    {
        UINavigation navigation;

        protected override UIColorSlider CreateColorSlider()
        {
            // The navigation factory casts the slider to UIColorSliderAppleTv, so it has to be
            // created as that type.
            return UIRect.Create<UIColorSliderAppleTv>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();
            
            // The list nodes come from the list view, so the graph is rebuilt whenever the visible
            // rows change.
            ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
        }
        
        protected override void Start()
        {
            base.Start();
            // Builds the first graph once the base start-up has run.
            UpdateNavigation();
        }
        
        public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            UpdateNavigation();
        }
        
        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            // Every override calls the base first, so the rebuild sees the new state, such as a
            // dialog field already cleared.
            UpdateNavigation();
        }
        
        protected override void ShowErrorView()
        {
            base.ShowErrorView();
            UpdateNavigation();
        }
        
        protected override void HideErrorView()
        {
            base.HideErrorView();
            UpdateNavigation();
        }
        
        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);
            UpdateNavigation();
        }
        
        public override void ShowCoinsNeededDialog()
        {
            base.ShowCoinsNeededDialog();
            UpdateNavigation();
        }

        public override void ShowConfirmPurchaseDialog(AvatarPartItem part)
        {
            base.ShowConfirmPurchaseDialog(part);
            UpdateNavigation();
        }
        
        protected override void ShowBikeParametersDialog()
        {
            base.ShowBikeParametersDialog();
            UpdateNavigation();
        }
        
        protected override void HideCoinsNeededDialog()
        {
            base.HideCoinsNeededDialog();
            UpdateNavigation();
        }
        
        protected override void HideConfirmPurchaseDialog()
        {
            base.HideConfirmPurchaseDialog();
            UpdateNavigation();
        }
        
        protected override void HideBikeParametersDialog()
        {
            base.HideBikeParametersDialog();
            UpdateNavigation();
        }

        void UpdateNavigation()
        {
            // Clearing first drops the nodes and links left from the previous state.
            navigation.Clear();

            AvatarSetupNavigationFactory.SetupNavigation(
                navigation,
                backButton.ButtonComponent,
                colorSlider,
                avatarView.FullScreenButton.ButtonComponent,
                closeFullScreenButton.ButtonComponent,
                partDetailsView.HelpButton.ButtonComponent,
                partDetailsView.BuyButton.ButtonComponent,
                coinsNeededDialog ?? confirmPurchaseDialog ?? bikeParametersDialog,
                ListView,
                isFullScreenAvatarView,
                loadingIndicatorView,
                errorView);

            // Applies the newly added nodes and links.
            navigation.UpdateTopology();
        }
    }
}
