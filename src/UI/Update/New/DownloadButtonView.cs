/*
 * A pill-shaped download button shows either a status label or a progress icon with
 * "downloaded/total" text, and forwards clicks to the public OnClick action. UpdateStatus sets the
 * status label and clears the icon, except during a download. During a download, UpdateProgress
 * sets the icon, the text and the radial fill instead. Both end in SetPreferredSize, which sizes
 * the button and places the label; LayoutChildren then sizes the icon and lays the progress bar
 * over it.
 */
using System;
using Sydenor.Backend.Updater;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Update.New
{
    public class DownloadButtonView : UIRect
    {
        /// <summary>
        /// The listener lambda reads this at click time, so it can be assigned or replaced after
        /// Initialize.
        /// </summary>
        public Action OnClick;

        public Button ButtonComponent
        {
            // Null until Initialize has created the button.
            get { return downloadButton?.ButtonComponent; }
        }

        private UIButton downloadButton;
        protected UIRadialProgressBar videoDownloadProgressBar;
        private const string ProgressIconPath = "Images/Icons/DownloadProgressOutline";
        private const string ProgressFillIconPath = "Images/Icons/DownloadProgressFill";

        private Sprite progressIcon;
        protected override void Initialize()
        {
            base.Initialize();
            progressIcon = Resources.Load<Sprite>(ProgressIconPath);

            downloadButton = TempButtonFactory.CreateJonquil(transform, string.Empty, null, 
                ButtonSize.Plain, ButtonStyle.Plain,
                IconPosition.Left);
            downloadButton.name = "downloadButton";
            downloadButton.OnClick.AddListener(() =>
            {
                OnClick?.Invoke();
            });
            downloadButton.LeftInset = 48f;
            downloadButton.RightInset = 48f;
            downloadButton.Label.FontSize = 28f;
            // The progress bar is a child of the button, drawn with the fill sprite and black
            // colours.
            videoDownloadProgressBar = Create<UIRadialProgressBar>(downloadButton.transform, "videoDownloadProgressBar");
            videoDownloadProgressBar.SetGraphics(Resources.Load<Sprite>(ProgressFillIconPath), null, Colors.Black, Colors.Black);
        }

        public void UpdateProgress(float downloadedBytes, float totalBytes)
        {
            downloadButton.Icon = progressIcon;
            downloadButton.Label.Text = Utils.Units.FormatMemory(downloadedBytes) + "/" + Utils.Units.FormatMemory(totalBytes);
            videoDownloadProgressBar.Active = true;
            // The fraction downloaded; for example, 25 MB of 100 MB gives 0.25.
            videoDownloadProgressBar.Value = (float) downloadedBytes / totalBytes;
            SetPreferredSize();
        }

        public void UpdateStatus(InstallerFileDownloadStatus downloadStatus)
        {
            NeedsLayoutChildren = true;
            switch (downloadStatus)
            {
                case InstallerFileDownloadStatus.None:
                default:
                    downloadButton.Label.Text = I18n.General.Get("updateButton").ToUpper();
                    break;
                case InstallerFileDownloadStatus.Downloaded:
                    downloadButton.Label.Text = I18n.General.Get("installButton").ToUpper();
                    break;
                case InstallerFileDownloadStatus.Failed:
                    downloadButton.Label.Text = I18n.General.Get("tryAgainButton").ToUpper();
                    break;
                // During a download, the label, icon and progress bar stay as UpdateProgress last
                // set them.
                case InstallerFileDownloadStatus.DownloadInProgress:
                    return;
            }
            downloadButton.Icon = null;
            videoDownloadProgressBar.Active = false;
            SetPreferredSize();
        }

        private void SetPreferredSize()
        {
            downloadButton.Size = Size;
            // A corner radius of half the height gives fully rounded ends.
            downloadButton.SetCornerRadius(Height / 2f);
            downloadButton.Label.TrimSize();
            // Without an icon, the trimmed label is centred. With one, the icon sits 48 from the
            // left and the label starts 32 to its right, both centred vertically.
            if (downloadButton.Icon == null)
            {
                downloadButton.Label.Center = downloadButton.Size / 2f;
            }
            else
            {
                downloadButton.Image.CenterY = Height / 2f;
                downloadButton.Image.Left = 48;
                downloadButton.Label.CenterY = Height / 2f;
                downloadButton.Label.Left = downloadButton.Image.Right + 32;
            }
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (downloadButton.Icon == null)
            {
                // A zero-size image keeps the cleared icon from being drawn.
                downloadButton.Image.Size = Vector2.zero;
                return;
            }
            
            downloadButton.Image.Size = new Vector2(48, 48);
            // The progress ring is laid exactly over the 48x48 icon.
            videoDownloadProgressBar.Size = downloadButton.Image.Size;
            videoDownloadProgressBar.Position = downloadButton.Image.Position;
        }
    }
}
