#nullable enable

using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Dashboard.Loading
{
    /// <summary>
    /// Desktop (use pointer and click) flavor of a screen showing a loading animation and details about the upcoming training.
    /// </summary>
    public class TrainingLoadingScreenDesktop : TrainingLoadingScreenBase
    {
        private UINavigation navigation = null!;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // Clears earlier nodes and the selection first so repeated calls do not add the button
            // twice.
            navigation.Clear();
            navigation.Deselect();

            // The close button is the only focusable node and the default one, so keyboard or pad
            // input lands on it.
            navigation.Default = navigation.Add(closeButton.ButtonComponent);

            navigation.UpdateTopology();
        }
    }
}
