/*
 * Shows a route card with a video thumbnail on the right, and to its left the route name, a title,
 * distance and climb figures, a country flag and a video download button. Initialize builds every
 * child once, SetRoute fills in the route content, and LayoutChildren places the children right to
 * left, starting from the video image. The RouteInfoViewController added in Awake polls the
 * download state and pushes it in through SetDownloadStatus and SetDownloadProgress. Clicks on the
 * button are sent back to that controller according to the current download status.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Sydenor.UI.Workout.WorkoutDetail {
    public class RouteInfoView : UIRect {
        /// <summary>
        /// Each icon path is loaded with Resources.Load, so it is relative to a Resources folder
        /// and has no file extension.
        /// </summary>
        private const string LengthIconPath = "Images/Workouts/Icons/icon-trainer-ready";
        private const string ClimbIconPath = "Images/Workouts/Icons/icon-elevation";
        private const string DownloadIconPath = "Images/Workouts/Icons/icon-video-download";
        private const string DownloadingOutlineIconPath = "Images/Workouts/Icons/icon-video-downloading-outline";
        private const string PauseIconPath = "Images/Workouts/Icons/icon-video-pause";
        private const string DownloadedIconPath = "Images/Workouts/Icons/icon-video-downloaded";
        /// <summary>
        /// Widest the route name may grow in LayoutChildren; a longer name is trimmed to this
        /// width.
        /// </summary>
        private const int MaxRouteNameLabelWidth = 350;
        /// <summary>
        /// Fixed height shared by the whole view and the video image.
        /// </summary>
        private const int ViewHeight = 112;
        /// <summary>
        /// Side length of the generated sprite that the radial progress fill draws into.
        /// </summary>
        private const int DownloadIconSize = 16;

        private UILabel routeTitleLabel;
        private UILabel routeNameLabel;
        private UIImageLabel routeLengthLabel;
        private UILabel routeLengthUnitLabel;
        private UIImageLabel routeElevationLabel;
        private UILabel routeElevationUnitLabel;
        private CountryFlagImage flagImage;
        private UICachedRawImageView videoImage;
        private UIImage downloadProgressImage;
        /// <summary>
        /// Nullable so that the first SetDownloadStatus call always updates the button; null means
        /// no status has been shown yet.
        /// </summary>
        private RouteVideoDownloadStatus? lastDownloadStatus;

        public UIButton DownloadButton { get; private set; }

        public RouteInfoViewController Controller { get; private set; }

        protected override void Awake() {
            base.Awake();
            // AddComponent runs the controller's Awake straight away, and that Awake finds this
            // view on the same object with GetComponent.
            Controller = AddComponent<RouteInfoViewController>();
        }

        protected override void Initialize() {
            base.Initialize();
            
            routeTitleLabel = Factories.LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            routeTitleLabel.name = "routeTitleLabel";
            routeTitleLabel.Color = Colors.Workouts.Light;

            routeNameLabel = Factories.LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.Alignment = TextAnchor.MiddleRight;
            routeNameLabel.Color = Colors.Workouts.White;
            
            videoImage = Create<UICachedRawImageView>(transform, "videoImage");
            // The surface tint acts as a placeholder until the thumbnail texture arrives.
            videoImage.Color = Colors.Workouts.Surface;
            videoImage.Size = new Vector2(220, ViewHeight);
            videoImage.SetCornerRadius(16f);
            videoImage.MaskChildren = true;
            // Once the image loads, the tint is switched to white so the texture shows in its own
            // colours.
            videoImage.Loaded = () => {
                videoImage.Color = Color.white;
            };
            
            routeLengthLabel = Factories.ImageLabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            routeLengthLabel.name = "routeLengthLabel";
            routeLengthLabel.Space = 8f;
            routeLengthLabel.Image.Sprite = Resources.Load<Sprite>(LengthIconPath);
            routeLengthLabel.Image.Size = new Vector2(16, 16);
            routeLengthLabel.Image.Color = Colors.Workouts.Light;
            routeLengthLabel.Label.Color = Colors.Workouts.White;
            
            routeLengthUnitLabel = Factories.LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto400);
            routeLengthUnitLabel.name = "routeLengthUnitLabel";
            routeLengthUnitLabel.Color = Colors.Workouts.White;
            
            routeElevationLabel = Factories.ImageLabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            routeElevationLabel.name = "routeElevationLabel";
            routeElevationLabel.Space = 8f;
            routeElevationLabel.Image.Sprite = Resources.Load<Sprite>(ClimbIconPath);
            routeElevationLabel.Image.Size = new Vector2(16, 16);
            routeElevationLabel.Image.Color = Colors.Workouts.Light;
            routeElevationLabel.Label.Color = Colors.Workouts.White;
            
            routeElevationUnitLabel = Factories.LabelFactory.Create(transform, 12, Fonts.Workouts.Roboto400);
            routeElevationUnitLabel.name = "routeElevationUnitLabel";
            routeElevationUnitLabel.Color = Colors.Workouts.White;
            
            flagImage = Create<CountryFlagImage>(transform);
            flagImage.name = "flagImage";
            flagImage.Color = Colors.Workouts.Surface;
            flagImage.Size = new Vector2(24, 16);

            DownloadButton = Create<UIButton>(transform);
            DownloadButton.name = "DownloadButton";
            DownloadButton.SetCornerRadius(4f);
            DownloadButton.MinWidth = 44f;
            DownloadButton.Height = 36f;
            DownloadButton.BackgroundColor = Colors.Clear;
            DownloadButton.Label.Font = Fonts.Workouts.Roboto700;
            DownloadButton.Label.FontSize = 14f;
            DownloadButton.Image.Size = new Vector2(16, 16);
            DownloadButton.LeftInset = 0f;
            DownloadButton.RightInset = 0f;
            DownloadButton.Space = 8f;
            DownloadButton.OnClick.AddListener(OnDownloadButtonClicked);
            DownloadButton.AddComponent<MouseOverPointer>();
            
            // Parented to the button so it moves with it; UpdateDownloadButton centres it on the
            // button icon.
            downloadProgressImage = Create<UIImage>(DownloadButton.transform);
            downloadProgressImage.name = "downloadProgressImage";
            downloadProgressImage.Size = new Vector2(16, 16);
            downloadProgressImage.Color = Colors.Workouts.Jonquil;
            downloadProgressImage.Sprite = CreateDownloadingFillIconSprite();
            // A filled radial 360 image starting at the top and running clockwise turns FillAmount
            // into a sweep; for example, 0.25 fills the quarter from the top round to the right.
            downloadProgressImage.ImageType = Image.Type.Filled;
            downloadProgressImage.FillMethod = Image.FillMethod.Radial360;
            downloadProgressImage.FillOrigin = (int) Image.Origin360.Top;
            downloadProgressImage.FillClockwise = true;
        }

        public void SetRoute(RouteInfoData route, UnitSystem unitSystem, bool isSelectedRoute) {
            videoImage.Url = route.VideoScreen;
            // If the new URL is already loaded, the image is shown white at once; otherwise the
            // old texture is cleared so the previous route's thumbnail does not stay visible while
            // the new one loads.
            if (videoImage.IsLoaded) {
                videoImage.Color = Color.white;
            } else {
                videoImage.Texture = null;
                videoImage.Color = Colors.Workouts.Surface;
            }
            routeNameLabel.Text = route.Name;
            
            // The formatter returns the number at index 0 and the unit at index 1, which go into
            // separate labels with different font sizes.
            var distanceParts = Sydenor.Utils.Units.FormatDistanceParts(route.Length, unitSystem);
            routeLengthLabel.Text = distanceParts[0];
            routeLengthUnitLabel.Text = distanceParts[1];

            var climbParts = Sydenor.Utils.Units.FormatClimbParts(route.Upclimb, unitSystem);
            routeElevationLabel.Text = climbParts[0];
            routeElevationUnitLabel.Text = climbParts[1];

            flagImage.CountryCode = route.CountryCode;
            flagImage.Color = Color.white;

            if (isSelectedRoute) {
                routeTitleLabel.Text = I18n.Workout.Get("selectedRoute");
            } else {
                routeTitleLabel.Text = I18n.Workout.Get("recommendedRoute");
            }
            
            // Layout is only flagged here; the controller calls LayoutChildrenIfNeeded after
            // SetRoute.
            NeedsLayoutChildren = true;
        }

        public void SetDownloadStatus(RouteVideoDownloadStatus status) {
            // The controller polls every half second, so an unchanged status returns here without
            // rebuilding the button.
            if (lastDownloadStatus.HasValue && status == lastDownloadStatus.Value) {
                return;
            }
            
            lastDownloadStatus = status;
            UpdateDownloadButton(status);
            // The button width can change with its text and icon, so it is placed again without a
            // full layout.
            LayoutDownloadButton();
        }

        /// <summary>
        /// Expects a value from 0 to 1, which the controller clamps before calling.
        /// </summary>
        public void SetDownloadProgress(float value) {
            downloadProgressImage.FillAmount = value;
        }

        public void SetPrefferedSize() {
            // The 16 and 2 gaps match the spacing used in LayoutChildren, so the child widths
            // should come from a layout pass that has already trimmed them. Example: button 100,
            // length 40 + unit 20, climb 30 + unit 10, flag 24 gives
            // 100+16+40+2+20+16+30+2+10+16+24 = 276.
            float contentWidth = DownloadButton.Width + 16f + // Download
                                 routeLengthLabel.Width + 2f + routeLengthUnitLabel.Width + 16f + // Distance
                                 routeElevationLabel.Width + 2f + routeElevationUnitLabel.Width + 16f + // Elevation
                                 flagImage.Width; // Flag
            // The name line and the stats row share one column, so the wider of the two sets it;
            // with a 300 wide name and the 276 row above, 300 is used, and the total is 300 + 24 +
            // 220 = 544.
            float labelWidth = Mathf.Max(routeNameLabel.Width, contentWidth);
            float width = labelWidth + 24 + // Insets
                          videoImage.Width; // Video
            Size = new Vector2(width, ViewHeight);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            // Anchors the video image to the right edge and centres it vertically; every other
            // child is positioned relative to it.
            videoImage.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 0f, 0f);

            // Trimmed to its natural width first, then trimmed again at the cap only when it is
            // too wide.
            routeNameLabel.TrimSize();
            if (routeNameLabel.Width > MaxRouteNameLabelWidth) {
                routeNameLabel.TrimSize(MaxRouteNameLabelWidth);
            }
            routeNameLabel.CenterY = videoImage.CenterY;
            // The name's right edge sets the right edge of the title, and of the flag row below
            // it.
            routeNameLabel.Right = videoImage.Left - 24;
            
            routeTitleLabel.TrimSize();
            routeTitleLabel.Right = routeNameLabel.Right;
            routeTitleLabel.Bottom = routeNameLabel.Top - 8;
            
            // From the flag, the row is built leftwards: 16 between groups, and 2 between each
            // value and its unit.
            flagImage.Top = routeNameLabel.Bottom + 8;
            flagImage.Right = routeNameLabel.Right;
            
            routeElevationUnitLabel.TrimSize();
            routeElevationUnitLabel.Bottom = flagImage.Bottom;
            routeElevationUnitLabel.Right = flagImage.Left - 16;
            
            routeElevationLabel.TrimSize();
            routeElevationLabel.Bottom = routeElevationUnitLabel.Bottom;
            routeElevationLabel.Right = routeElevationUnitLabel.Left - 2f;
            
            routeLengthUnitLabel.TrimSize();
            routeLengthUnitLabel.Bottom = routeElevationLabel.Bottom;
            routeLengthUnitLabel.Right = routeElevationLabel.Left - 16f;
            
            routeLengthLabel.TrimSize();
            routeLengthLabel.Right = routeLengthUnitLabel.Left - 2f;
            routeLengthLabel.Bottom = routeLengthUnitLabel.Bottom;
            
            LayoutDownloadButton();
        }

        private void LayoutDownloadButton() {
            // Kept separate so a status change can move the button without a full layout; it sits
            // leftmost in the row, centred on the flag.
            DownloadButton.Right = routeLengthLabel.Left - 16f;
            DownloadButton.CenterY = flagImage.CenterY;
        }

        private void UpdateDownloadButton(RouteVideoDownloadStatus status) {
            DownloadButton.Text = GetDownloadStatusString(status);
            DownloadButton.Label.Color = GetDownloadButtonTextColor(status);
            DownloadButton.Icon = GetDownloadStatusIcon(status);
            // Cancelling, Cancelled and Failed have no icon, so the image is hidden and only the
            // text shows.
            DownloadButton.Image.Hidden = DownloadButton.Icon == null;
            // The width is recomputed from the new text and icon, and the children are laid out
            // before the icon centre is read below.
            DownloadButton.SetPreferredWidth();
            DownloadButton.LayoutChildrenIfNeeded();
             
            // The radial fill is shown only while running, drawn over the outline icon.
            downloadProgressImage.Hidden = status != RouteVideoDownloadStatus.Running;
            downloadProgressImage.Center = DownloadButton.Image.Center;
        }

        private void OnDownloadButtonClicked() {
            // Reads the live status from the controller rather than lastDownloadStatus. None
            // starts a download through the quality screen, Paused resumes, and every other
            // status, including Running, Done and Failed, opens the video manager.
            switch (Controller.GetVideoDownloadStatus()) {
                case RouteVideoDownloadStatus.None:
                    Controller.DownloadVideo();
                    break;
                case RouteVideoDownloadStatus.Paused:
                    Controller.ResumeVideoDownload();
                    break;
                default:
                    Controller.ShowVideoManager();
                    break;
            }
        }

        /// <summary>
        /// Pausing and Paused share the pause icon; a value not listed returns null, which hides
        /// the image.
        /// </summary>
        private static Sprite GetDownloadStatusIcon(RouteVideoDownloadStatus status) {
            switch (status) {
                case RouteVideoDownloadStatus.None:
                    return Resources.Load<Sprite>(DownloadIconPath);
                case RouteVideoDownloadStatus.Running:
                    return Resources.Load<Sprite>(DownloadingOutlineIconPath);
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Paused:
                    return Resources.Load<Sprite>(PauseIconPath);
                case RouteVideoDownloadStatus.Cancelling:
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                    return null;
                case RouteVideoDownloadStatus.Done:
                    return Resources.Load<Sprite>(DownloadedIconPath);
            }

            return null;
        }

        /// <summary>
        /// Every known status maps to a key in I18n.Other; any other value gives null text.
        /// </summary>
        private static string GetDownloadStatusString(RouteVideoDownloadStatus status) {
            switch (status) {
                case RouteVideoDownloadStatus.None:
                    return I18n.Other.Get("videoManagerDownload");
                case RouteVideoDownloadStatus.Running:
                    return I18n.Other.Get("videoManagerDownloading");
                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerPausing");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerPaused");
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancelling");
                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerCancelled");
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerFailed");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDownloaded");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Active or idle states use Jonquil, cancellation uses Pumpkin, failure uses ImperialRed
        /// and completion uses Malachite; any other value falls back to Jonquil.
        /// </summary>
        private static Color GetDownloadButtonTextColor(RouteVideoDownloadStatus status) {
            switch (status) {
                case RouteVideoDownloadStatus.None:
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Paused:
                    return Colors.Workouts.Jonquil;
                case RouteVideoDownloadStatus.Cancelling:
                case RouteVideoDownloadStatus.Cancelled:
                    return Colors.Workouts.Pumpkin;
                case RouteVideoDownloadStatus.Failed:
                    return Colors.Workouts.ImperialRed;
                case RouteVideoDownloadStatus.Done:
                    return Colors.Workouts.Malachite;
            }
            
            return Colors.Workouts.Jonquil;
        }

        /// <summary>
        /// The fill shape is generated in code rather than loaded, at DownloadIconSize on both
        /// sides, with a border slice of 8 on every edge.
        /// </summary>
        private Sprite CreateDownloadingFillIconSprite() {
            return UIUtils.CreateSprite(
                width: DownloadIconSize,
                height: DownloadIconSize,
                borderSlices: Vector4.one * 8,
                borderThickness: 0f
            );
        }
    }
}
