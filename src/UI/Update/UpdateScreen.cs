/*
 * Update screen with a scrolling changelog in the content panel and a download button in the
 * sidebar. A gradient overlay covers the bottom of the changelog. Clicking the download button
 * runs the controller's UpdateAction. The controller drives the screen: Set fills the version and
 * changelog, while ShowStatus and UpdateProgress forward installer state to the button. Each of
 * these calls flags a new layout pass. Directional navigation links the close and download
 * buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.Update.New;
using Sydenor.UI.Update.New.Temp;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Update
{
    public class UpdateScreen : BaseUpdateScreen
    {
        private const string LinearGradientPath = "Images/Workouts/linear-gradient";

        private UIImage changelogOverlay;
        private UIScrollView changelogContainer;
        private UILabel changelogLabel;

        private DownloadButtonView downloadButton;

        private UINavigation navigation;

        private UpdateScreenController controller;

        protected override void Awake()
        {
            base.Awake();
            // Initialize assigns controller.UpdateAction to the download button, so it needs this
            // field set first.
            controller = AddComponent<UpdateScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            changelogContainer = ScrollViewFactory.Create(contentBackground.transform);
            changelogContainer.Horizontal = false;

            changelogLabel = UIRect.Create<UILabel>(changelogContainer.Content.transform, null);
            changelogLabel.SetSmallStyle();
            // The ContentSizeFitter makes the label's height follow its text, and that height
            // later sizes the scroll content.
            changelogLabel.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            changelogLabel.Alignment = TextAnchor.UpperLeft;

            changelogOverlay = UIRect.Create<UIImage>(contentBackground.transform);
            changelogOverlay.name = "changelogOverlay";
            changelogOverlay.Sprite = Resources.Load<Sprite>(LinearGradientPath);
            changelogOverlay.Color = Colors.Temp.DarkInkBlue;
            // With raycastTarget off, the gradient does not catch pointer input meant for the
            // changelog underneath.
            changelogOverlay.ImageComponent.raycastTarget = false;

            downloadButton = UIRect.Create<DownloadButtonView>(sideBarBackground.transform);
            downloadButton.OnClick = controller.UpdateAction;

            navigation = AddComponent<UINavigation>();
            SetupNavigation();

            SetStartStatus();
        }

        private void SetStartStatus()
        {
            downloadButton.UpdateStatus(InstallerFileDownloadStatus.None);
            NeedsLayoutChildren = true;
        }

        public void ShowStatus(InstallerFileDownloadStatus installerStatus)
        {
            downloadButton.UpdateStatus(installerStatus);
            NeedsLayoutChildren = true;
        }

        public void UpdateProgress(float downloadedSize, float totalSize)
        {
            downloadButton.UpdateProgress(downloadedSize, totalSize);
            NeedsLayoutChildren = true;
        }

        public void Set(List<string> changelog, string version)
        {
            versionLabel.Text = string.Format(I18n.General.Get("updateVersion"), version);

            // Each message becomes a bullet line followed by a blank line, and Trim removes the
            // trailing breaks. For example, ["A", "B"] becomes "• A", a blank line, then "• B".
            var fullLog = changelog
                .Aggregate(new StringBuilder(), (current, message) => current.Append("• ").AppendLine(message)
                    .AppendLine());
            changelogLabel.Text = fullLog.ToString().Trim();

            // The coroutine defers the content sizing by one frame, so the label's fitted height
            // reflects the new text.
            StartCoroutine(AdjustContainerSize());
            NeedsLayoutChildren = true;
        }

        private IEnumerator AdjustContainerSize()
        {
            yield return null;
            // The height comes from the label, but the width is fixed at 370 rather than the
            // container width.
            changelogContainer.Content.Size = new Vector2(370, changelogLabel.Size.y);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The list starts 48 px below the panel top and is 48 px shorter than the panel, so it
            // reaches the panel's bottom edge.
            changelogContainer.Size = new Vector2(contentBackground.Width - 96, contentBackground.Height - 48);
            changelogContainer.CenterX = contentBackground.Width / 2;
            changelogContainer.Top = 48;

            changelogLabel.Width = changelogContainer.Width;

            // A 400 px gradient band sits along the panel bottom, tinted with the panel colour,
            // over the end of the list.
            changelogOverlay.Size = new Vector2(contentBackground.Width, 400);
            changelogOverlay.CenterX = contentBackground.Width / 2;
            changelogOverlay.Bottom = contentBackground.Height;

            closeButton.Center = new Vector2(contentBackground.Right, contentBackground.Top);

            // The button is the sidebar width minus 40 px on each side, 96 px tall, and placed 40
            // px above the sidebar's bottom.
            downloadButton.Size = new Vector2(sideBarBackground.Width - 80f, 96f);
            downloadButton.CenterX = sideBarBackground.Width / 2;
            downloadButton.Bottom = sideBarBackground.Height - 40;
            downloadButton.NeedsLayoutChildren = true;
        }

        private void SetupNavigation()
        {
            // When the navigation component is disabled, no nodes are added.
            if (!navigation.enabled)
            {
                return;
            }
            navigation.Clear();

            var upButton = navigation.Add(closeButton.ButtonComponent);
            var downButton = navigation.Add(downloadButton.ButtonComponent);
            upButton.Down(downButton);
            // From the download button, both Up and Right lead to the close button.
            downButton.Up(upButton).Right(upButton);

            navigation.Default = upButton;

            navigation.UpdateTopology();
        }
    }
}
