/*
 * Desktop variant of the autoscan check screen: it sets larger font sizes and wider vertical
 * spacing, builds desktop check cards, and adds directional focus navigation between the
 * start-scan, connect-manually and close buttons. The navigation graph is rebuilt after the base
 * Start and after every SetState call, so focus follows whether any adapter is on.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Login.Segmentation;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Device
{
    public class AutoscanCheckScreenDesktop : AutoscanCheckScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            // The navigation component is added here, during Initialize, so it already exists when
            // Start first calls UpdateNavigation.
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override int HeaderFontSize() => 40;

        protected override int SubtitleFontSize() => 28;

        protected override AutoscanCheckCardBase CreateCheckCard(string name) =>
            UIRect.Create<AutoscanCheckCardDesktop>(transform, name);

        protected override int[] GetLayoutVerticalSpaces() => new int[] { 16, 24, 56 };

        public override void SetState(bool isAdapterOn)
        {
            base.SetState(isAdapterOn);
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // The graph is cleared first because UpdateNavigation runs again on each state change,
            // and old nodes and links must not remain.
            navigation.Clear();

            var startScanNode = navigation.Add(StartScanButton.ButtonComponent);
            var connectManuallyNode = navigation.Add(ConnectManuallyButton.ButtonComponent);
            var closeNode = navigation.Add(CloseButton.ButtonComponent);

            // With an adapter on, start-scan and connect-manually wrap to each other horizontally
            // and both jump to close vertically. With none on, close gets the default and the
            // selection, and no directional links are set.
            if (controller.IsAnyAdapterOn)
            {
                startScanNode.Left(connectManuallyNode).Right(connectManuallyNode).Up(closeNode).Down(closeNode);
                connectManuallyNode.Left(startScanNode).Right(startScanNode).Up(closeNode).Down(closeNode);
                closeNode.Up(startScanNode).Down(startScanNode);

                navigation.Default = startScanNode;

                EventSystem.current.SetSelectedGameObject(StartScanButton.ButtonComponent.gameObject);
            }
            else
            {
                navigation.Default = closeNode;

                EventSystem.current.SetSelectedGameObject(CloseButton.ButtonComponent.gameObject);
            }

            navigation.UpdateTopology();
        }
    }
}
