/*
 * Base for a dialog view. On Awake it fetches the device environment from the IoC container. On
 * Initialize it rounds and sizes itself, and its background color follows its modal flag. Escape
 * destroys the dialog's game object and then runs MainButtonClickAction, unless BlockEscape is set
 * or an enclosing UIScreen is not on top. Subclasses supply the main button and may override the
 * size and colors.
 */
using Caliburn.Micro;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Events;
using UnityEngine;
using Sydenor.Backend.Device;
using Button = UnityEngine.UI.Button;

namespace Sydenor.UI.Dialog
{
    public abstract class BaseDialog : UIView, IEscapeHandler
    {
        private bool modal;

        protected Sydenor.Backend.Device.IDeviceEnvironment EnvironmentSettings;

        public UIButton MainButton;

        protected const int DialogWidth = 368;
        protected const int DialogHeight = 95;
        protected const int VerticalInset = 15;
        protected const int HorizontalInset = 10;


        protected abstract UIButton CreateMainButton(Transform parent);

        public bool BlockEscape { get; protected set; }

        public System.Action MainButtonClickAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            EnvironmentSettings = IoC.Get<IDeviceEnvironment>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            Size = GetDialogSize();

            SetDialogColors();
         }

        /// <summary>
        /// Setting this reapplies the colors at once, so a change after Initialize shows without
        /// rebuilding: true gives Colors.White, false gives Colors.Black70.
        /// </summary>
        public bool Modal
        {
            get { return modal; }
            set
            {
                modal = value;
                SetDialogColors();
            }
        }

        protected virtual void SetDialogColors()
        {
            BackgroundColor = Modal ? Colors.White : Colors.Black70;
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        protected virtual Vector2 GetDialogSize()
        {
            return new Vector2(DialogWidth, DialogHeight);
        }

        /// <summary>
        /// Returns true when there is no UIScreen ancestor, so a dialog outside any screen counts
        /// as on top.
        /// </summary>
        protected bool IsOnTop()
        {
            var screen = GetComponentInParent<UIScreen>();
            if (screen != null && !screen.IsOnTop)
            {
                return false;
            }

            return true;
        }

        public virtual void OnEscape()
        {
            if (!IsOnTop() || BlockEscape)
            {
                return;
            }
            // Unity defers Destroy to the end of the frame, so the action after Hide still runs on
            // a live object.
            Hide();
            MainButtonClickAction?.Invoke();
        }
    }
}
