/*
 * Shows a hardware info view as a modal overlay. It has a half-transparent backdrop sized to the
 * enclosing screen, a rounded container at 70% width and 50% height in the centre, and a close
 * button that hides the overlay. Assigning InfoView moves the given view into the container and
 * requests layout. Layout then insets the view by the margin on every side and makes it visible,
 * non-clickable and 20-point text.
 */
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class HWInfoDialog: UIView
    {
        /// <summary>
        /// Inset between the container edge and the info view in both directions; also used as an
        /// offset for the close button.
        /// </summary>
        public const int margin = 30;
        
        private HWInfoView infoDialog;

        private UIView infoDialogContainer;

        public HWInfoView InfoView
        {
            get { return infoDialog; }
            set
            {
                infoDialog = value;
                // Reparenting needs the container, so assign only after Initialize has run.
                infoDialog.transform.SetParent(infoDialogContainer.transform);
                NeedsLayoutChildren = true;
            }
        }

        public UIButton CloseButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            
            BackgroundColor = Colors.Black50;

            infoDialogContainer = UIRect.Create<UIView>(this.transform, "infoDialogContainer");
            infoDialogContainer.SetCornerRadius(16);
            infoDialogContainer.BackgroundColor = Colors.Yellow;

            CloseButton = ButtonFactory.Create(infoDialogContainer.transform);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            // Closing only hides the overlay; the info view stays inside it.
            CloseButton.OnClick.AddListener(() => Hidden = true);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Covers the whole enclosing UIScreen, which has to exist among the parents.
            Size = GetComponentInParent<UIScreen>().Size;
            
            Layout(0, 0, 0, 0, 0, 0, 0, 0);
            
            infoDialogContainer.Size = new Vector2(Width * 0.7f, Height * 0.5f);
            infoDialogContainer.Layout(0.5f, 0.5f, 0.5f, 0.5f,0,0,0,0);
            
            CloseButton.Layout(1, 0, 1, 0, 0, 24, margin, 0);
            
            // Layout of the info view is skipped until one is assigned.
            if(infoDialog) {
                // e.g. a 700 by 500 container gives a 640 by 440 view placed at 30, 30.
                infoDialog.Size = infoDialogContainer.Size - Vector2.one * margin * 2;
                infoDialog.Position = Vector2.one * margin;
                infoDialog.SetFontSize(20);
                infoDialog.RaycastTarget = false;
                infoDialog.Hidden = false;
            }
        }
    }
}
