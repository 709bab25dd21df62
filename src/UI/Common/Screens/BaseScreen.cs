/*
 * Extends UIScreen with shared screen behaviour. It gives a display name that defaults to the
 * concrete type's name and reaches the user's remote and local settings through a user manager
 * resolved in Awake. It fires a single callback after each dialog is shown or hidden. It can also
 * hold a full-size background image that stays behind the other children. The background exists
 * only once CreateBackgroundImage has run; until then, the alpha setter and layout skip it.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.UI;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Title;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Screens
{
    public class BaseScreen : UIScreen
    {
        UIRawImage backgroundImage;
        private string displayName = string.Empty;
        IUserManager userManager;

        public virtual string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }
        
        private Action numberOfDialogsChanged;

        /// <summary>
        /// Can be assigned only once. Any later assignment throws while a callback is held, so each
        /// screen has a single listener.
        /// </summary>
        public Action NumberOfDialogsChanged
        {
            get => numberOfDialogsChanged;
            set
            {
                if (numberOfDialogsChanged != null)
                {
                    throw new Exception($"NumberOfDialogsChanged is already set, it can only be set once per screen.");
                }
                numberOfDialogsChanged = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Uses the runtime type, so a subclass such as OverlayScreen shows its own class name
            // unless DisplayName is overridden.
            DisplayName = GetType().Name;
            userManager = IoC.Get<IUserManager>(null);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }
        
        protected virtual string BackgroundImagePath => "Images/Backgrounds/screen-background-half_res";
        [UsedImplicitly]
        public virtual bool NavigateToHome => false;
        public virtual float ScreenScale => 1.0f;
        public virtual ScreenOrientation Orientation => ScreenOrientation.LandscapeLeft;
        
        /// <summary>
        /// Both settings accessors need Awake to have run first; before that, userManager is null.
        /// </summary>
        protected UserSettingsDataRemote UserSettingsRemote => userManager.GetRemoteSettings();
        protected UserSettingsDataLocal UserSettingsLocal => userManager.GetLocalSettings();

        public override void ShowDialog(UIView dialog, bool modal, Action completed = null)
        {
            base.ShowDialog(dialog, modal, completed);
            // Notifies the listener set through NumberOfDialogsChanged after the base call;
            // nothing happens when none is set.
            NumberOfDialogsChanged?.Invoke();
        }

        public override void HideDialog(UIView dialog, Action completed = null)
        {
            base.HideDialog(dialog, completed);
            NumberOfDialogsChanged?.Invoke();
        }

        public void SetBackgroundImageAlpha(float alpha)
        {
            if (backgroundImage != null)
            {
                backgroundImage.Alpha = alpha;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (backgroundImage != null)
            {
                backgroundImage.Size = Size;
                backgroundImage.Position = Vector2.zero;
            }
        }

        protected virtual void CreateBackgroundImage()
        {
            backgroundImage = UIRect.Create<UIRawImage>(this.transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            // Moved to first sibling so it draws beneath the screen's other children;
            // LayoutChildren then stretches it to the screen size.
            backgroundImage.SetAsFirstSibling();
        }
    }
}
