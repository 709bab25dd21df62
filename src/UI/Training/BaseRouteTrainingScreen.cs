/*
 * Adds route-training controls on top of the base training screen: a dialog layer, a button that
 * switches between map and video views, three video camera mode buttons, and two rotating
 * sandglass loading indicators. Button clicks go to the controller. The controller's state comes
 * back through SetActiveVideoControlMode, UpdateChangeViewButtonIcon and the two loading flags.
 * The mode buttons slide in and out using a FloatAnimation started by the ShowVideoModeButtons
 * setter; Update keeps requesting layout while it runs, and LayoutVideoModeButtons reads its value
 * and drops it once finished. Derived screens place the buttons by calling LayoutChangeViewButton
 * and LayoutVideoModeButtons with their own anchors.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training
{
    public abstract class BaseRouteTrainingScreen : BaseTrainingScreen
    {
        private const string MenuButtonIconPath = "Images/Icons/icon-cog";
        private const string VideoButtonIconPath = "Images/Icons/menu-video";
        private const string MapButtonIconPath = "Images/Icons/menu-map";
        private const string VideoModeButtonIconRearPath = "Images/Icons/training-video-rear";
        private const string VideoModeButtonIconFrontPath = "Images/Icons/training-video-front";
        private const string VideoModeButtonIconPanoPath = "Images/Icons/training-video-pano";
        
        /// <summary>
        /// Narrows the base controller field to the route controller; the as-cast yields null for
        /// any other controller type, and the click handlers here call through it.
        /// </summary>
        public new BaseRouteTrainingScreenController Controller
        {
            get { return controller as BaseRouteTrainingScreenController; }
        }

        protected DialogsView dialogsView;
        protected UIButton changeViewModeButton;
        protected UIButton videoModeRearButton;
        protected UIButton videoModePanoButton;
        protected UIButton videoModeFrontButton;
        protected bool showVideoModeButtons = false;
        public virtual bool ShowVideoModeButtons
        {
            get => showVideoModeButtons;
            set
            {
                // Setting the same value returns early, so a running slide is not restarted.
                if (showVideoModeButtons == value)
                    return;

                // A running animation supplies the live position, so reversing mid-slide continues
                // from where the buttons are instead of jumping to 0 or 1.
                float currentValue = showVideoModeButtons ? 1 : 0;
                if (videoModeButtonsAnimStatus != null)
                {
                    currentValue = (float)videoModeButtonsAnimStatus.GetValue();
                }

                // The third argument is the distance still to cover: showing from 0.3 gives (0.3,
                // 1, 0.7), and hiding from 0.3 gives (0.3, 0, 0.3).
                if (value)
                {
                    videoModeButtonsAnimStatus = new FloatAnimation(currentValue, 1, 1-currentValue);
                }
                else
                {
                    videoModeButtonsAnimStatus = new FloatAnimation(currentValue, 0, currentValue);
                }
                this.showVideoModeButtons = value;
            }
        }
        /// <summary>
        /// While true, Update makes the panorama button transparent and spins panoLoadImage over
        /// it.
        /// </summary>
        public bool VideoModePanoLoadingInprogress { get; set; }

        /// <summary>
        /// Read every frame by Update to show and spin mapLoadImage over the change-view button.
        /// </summary>
        public bool ShowMapLoading { get; set; }
        private UIImage panoLoadImage;
        private UIImage mapLoadImage;
        /// <summary>
        /// The last mode passed to SetActiveVideoControlMode, used to skip repeat calls; it starts
        /// at the enum's default value.
        /// </summary>
        private VideoControlMode lastVideoControlMode;
        /// <summary>
        /// ShowMapLoading as seen on the previous Update, so the map spinner is reset only on the
        /// frame loading turns off.
        /// </summary>
        private bool lastShowMapLoading;
        protected override void Initialize()
        {
            base.Initialize();

            dialogsView = Create<DialogsView>(transform);
            // The dialog layer is sized to the whole screen in LayoutChildren; with its own
            // raycast target off, the layer itself takes no pointer hits.
            dialogsView.RaycastTarget = false;
            changeViewModeButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            changeViewModeButton.name = "changeViewModeButton";
            changeViewModeButton.OnClick.AddListener(OnChangeViewModeButtonClick);

            videoModeRearButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            videoModeRearButton.name = "videoModeRearButton";
            videoModeRearButton.OnClick.AddListener(VideoModeRearClicked);
            // Mode icons are scaled to 0.163 of their native size and centred in their button by a
            // Layout with every anchor at 0.5.
            videoModeRearButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconFrontPath);
            videoModeRearButton.Image.Size  = videoModeRearButton.Image.NativeSize * 0.163f;
            videoModeRearButton.Image.Layout(0.5f,0.5f,0.5f, 0.5f, 0, 0, 0,0);
            videoModeRearButton.GetAnalytics().Init(interactionId: "Training_CameraRear", uiId: "RouteTrainingScreen_VideoModeRearButton");
            videoModeFrontButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            videoModeFrontButton.name = "videoModeFrontButton";
            videoModeFrontButton.OnClick.AddListener(VideoModeFrontClicked);
            videoModeFrontButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconRearPath);
            videoModeFrontButton.Image.Size  = videoModeFrontButton.Image.NativeSize * 0.163f;
            videoModeFrontButton.Image.Layout(0.5f,0.5f,0.5f, 0.5f, 0, 0, 0,0);
            // ColorBlock is a struct, so it is copied, changed and assigned back; the front button
            // starts blue until SetActiveVideoControlMode recolours the set.
            var colors = videoModeFrontButton.ButtonComponent.colors;
            colors.normalColor = Colors.Blue;
            videoModeFrontButton.ButtonComponent.colors = colors;
            
            videoModeFrontButton.GetAnalytics().Init(interactionId: "Training_CameraFront", uiId: "RouteTrainingScreen_VideoModeFrontButton");

            videoModePanoButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            videoModePanoButton.name = "videoModePanoButton";
            videoModePanoButton.OnClick.AddListener(VideoModePanoClicked);
            videoModePanoButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconPanoPath);
            videoModePanoButton.Image.Size  = videoModePanoButton.Image.NativeSize * 0.163f;
            videoModePanoButton.Image.Layout(0.5f,0.5f,0.5f, 0.5f, 0, 0, 0,0);
            videoModePanoButton.GetAnalytics().Init(interactionId: "Training_CameraPanorama", uiId: "RouteTrainingScreen_VideoModePanoButton");
            
            // The centre pivot lets Update rotate the sandglass around its own middle.
            panoLoadImage = Create<UIImage>(transform);
            panoLoadImage.name = "panoLoadImage";
            panoLoadImage.Sprite = Resources.Load<Sprite>("Images/Icons/sandglass-small");
            panoLoadImage.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            
            mapLoadImage = Create<UIImage>(transform);
            mapLoadImage.name = "mapLoadImage";
            mapLoadImage.Sprite = Resources.Load<Sprite>("Images/Icons/sandglass-small");
            mapLoadImage.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            // The map spinner starts hidden; Update shows it only while ShowMapLoading is true.
            mapLoadImage.Hidden = true;
        }

        public void ShowUpdateRequiredDialog()
        {
            // Only one update dialog is shown at a time; a call while it is open does nothing.
            if (dialogsView.IsDialogDisplayed<UpdateRequiredDialog>())
                return;

            var updateRequiredDialog = dialogsView.ShowDialog<UpdateRequiredDialog>();
            updateRequiredDialog.MainButtonClickAction = Controller.UpdateApp;
            updateRequiredDialog.RightButtonClickAction = Controller.Close;
        }

        public virtual void SetChangeViewModeButtonVisible(bool visible)
        {
            changeViewModeButton.Active = visible;
        }

        public void UpdateChangeViewButtonIcon(TrainingViewMode viewMode)
        {
            // The icon shows the view the button switches to: the video icon in map view and the
            // map icon in video view. Any other mode keeps the current icon but still resizes it.
            if (viewMode == TrainingViewMode.Map)
            {
                changeViewModeButton.Icon = Resources.Load<Sprite>(VideoButtonIconPath);
            }
            else if (viewMode == TrainingViewMode.Video)
            {
                changeViewModeButton.Icon = Resources.Load<Sprite>(MapButtonIconPath);
            }

            // The icon is drawn at a quarter of its native size and centred in the button.
            changeViewModeButton.Image.Size = changeViewModeButton.Image.NativeSize / 4;
            changeViewModeButton.Image.Center = changeViewModeButton.Size / 2;
        }

        protected override UIButton CreateMenuButton()
        {
            UIButton button = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(MenuButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            button.name = "menuButton";
            button.Image.Size = button.Image.NativeSize / 2;
            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            menuButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);
            // The dialog layer is resized to the full screen on every layout pass.
            dialogsView.Size = Size;
        }

        /// <summary>
        /// In any view mode other than Video or Map, the click does nothing.
        /// </summary>
        protected virtual void OnChangeViewModeButtonClick()
        {
            if (Controller.ViewMode == TrainingViewMode.Video)
            {
                Controller.ShowMap(true);
            }
            else if (Controller.ViewMode == TrainingViewMode.Map)
            {
                Controller.ShowVideo();
            }
        }

        /// <summary>
        /// Each mode button only asks the controller to switch; the blue highlight changes when
        /// SetActiveVideoControlMode is called.
        /// </summary>
        private void VideoModeFrontClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.Front);
        }
        private void VideoModeRearClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.Rear);
        }
        private void VideoModePanoClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.AutoPanorama);
        }

        /// <summary>
        /// Places the change-view button 10 from the top at the given right offset, and lays
        /// mapLoadImage over it at 90% of its size, centred on it.
        /// </summary>
        protected void LayoutChangeViewButton(float right)
        {
            this.changeViewModeButton.Top = 10;
            this.changeViewModeButton.Right = right;
            mapLoadImage.Size = this.changeViewModeButton.Size * 0.9f;
            mapLoadImage.Position = changeViewModeButton.Center;
        }

        protected void LayoutVideoModeButtons(UIButton rightButtonInMenu)
        {
            // spacing runs from 0 (hidden) to 1 (shown). It comes from the running animation, or
            // from ShowVideoModeButtons once no animation is left.
            float spacing = 0f;
            if (videoModeButtonsAnimStatus != null)
            {
                spacing = (float)videoModeButtonsAnimStatus.GetValue();
                // A finished animation is dropped after its last value is used, so Update stops
                // requesting layout.
                if (videoModeButtonsAnimStatus.IsFinished)
                {
                    videoModeButtonsAnimStatus = null;
                }
            }else if (ShowVideoModeButtons)
            {
                spacing = 1;
            }
            // Top moves from minus the button height at spacing 0 to 10 at spacing 1; for example,
            // height 80 and spacing 0.5 gives Lerp(-80, 10, 0.5) = -35.
            float top = Mathf.Lerp(videoModeRearButton.Height * -1, 10f, spacing);
            // Buttons chain leftwards: each right offset, Width minus the neighbour's Left plus
            // 10, leaves a 10-unit gap. From left to right this gives rear, pano, front, then
            // rightButtonInMenu.
            videoModeFrontButton.Layout(1, 0, 1, 0, 0, top, Width - rightButtonInMenu.Left + 10, 0);
            videoModePanoButton.Layout(1, 0, 1, 0, 0, top, Width - videoModeFrontButton.Left + 10, 0);
            videoModeRearButton.Layout(1, 0, 1, 0, 0, top, Width - videoModePanoButton.Left + 10, 0);
            // The spinner is centred on the pano button and given a Z 100 above the button's.
            panoLoadImage.Size = videoModePanoButton.Size * 0.9f;
            panoLoadImage.Left = videoModePanoButton.Left + videoModePanoButton.Width / 2;
            panoLoadImage.Top = videoModePanoButton.Top + videoModePanoButton.Height / 2;
            panoLoadImage.Z = videoModePanoButton.Z + 100;
        }

        private FloatAnimation videoModeButtonsAnimStatus;
        protected override void Update()
        {
            base.Update();
            // While the slide animation exists, layout is requested every frame so the buttons
            // move each frame.
            if (videoModeButtonsAnimStatus != null)
            {
                this.NeedsLayoutChildren = true;
            }
            // The pano spinner turns at 180 degrees per second while loading. Otherwise its
            // rotation is reset, so the next load starts upright.
            if (VideoModePanoLoadingInprogress)
            {
                videoModePanoButton.Alpha = 0;
                panoLoadImage.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 180f), Space.Self);
                panoLoadImage.Active = true;
            }
            else
            {
                videoModePanoButton.Alpha = 1;
                panoLoadImage.transform.localRotation = Quaternion.identity;
                panoLoadImage.Active = false;
            }

            // The map spinner is updated every frame while loading and once more on the frame
            // loading stops, then left alone while idle.
            if (ShowMapLoading || ShowMapLoading != lastShowMapLoading)
            {
                if (ShowMapLoading)
                {
                    mapLoadImage.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 180f), Space.Self);
                    mapLoadImage.Active = true;
                }
                else
                {
                    mapLoadImage.transform.localRotation = Quaternion.identity;
                    mapLoadImage.Active = false;
                }
                lastShowMapLoading = ShowMapLoading;
            }
        }

        public void SetActiveVideoControlMode(VideoControlMode activeMode)
        {
            // A repeat call with the same mode returns early, leaving colours and selection as
            // they are.
            if (lastVideoControlMode == activeMode)
                return;

            lastVideoControlMode = activeMode;
            // Both colour blocks start from the rear button's colours and differ only in normal
            // colour: black for idle, blue for the active mode. The struct copy keeps them
            // independent.
            var colors = videoModeRearButton.ButtonComponent.colors;
            colors.normalColor = Colors.Black;

            var selectedColors = colors;
            selectedColors.normalColor = Colors.Blue;
            videoModeRearButton.ButtonComponent.colors = 
                activeMode == VideoControlMode.Rear ? selectedColors : colors;

            videoModeFrontButton.ButtonComponent.colors =
                activeMode == VideoControlMode.Front ? selectedColors : colors;

            videoModePanoButton.ButtonComponent.colors =
                activeMode == VideoControlMode.AutoPanorama ? selectedColors : colors;
            // The event-system selection moves to the active button only while the mode buttons
            // are shown.
            if (showVideoModeButtons)
            {
                switch (activeMode)
                {
                    case VideoControlMode.AutoPanorama:
                        videoModePanoButton.ButtonComponent.Select();
                        break;
                    case VideoControlMode.Front:
                        videoModeFrontButton.ButtonComponent.Select();
                        break;
                    case VideoControlMode.Rear:
                        videoModeRearButton.ButtonComponent.Select();
                        break;
                }
            }
        }
    }
}
