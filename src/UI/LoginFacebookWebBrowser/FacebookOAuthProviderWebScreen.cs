/*
 * Overlay screen that hosts the Facebook login web view and reports the result. The view's token
 * event goes to FacebookOAuthProviderScreenController, which raises it again for its own
 * subscribers. The close button raises UserCanceledEvent and then closes the screen. Both events
 * are invoked through ExceptionUtils.SafeInvoke with the component's log.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.LoginGoogleWebBrowser;
using UnityEngine;
using PeldaRia.Utils;


namespace Sydenor.UI.LoginFacebookWebBrowser
{
    public class FacebookOAuthProviderScreenController : AppScreenController
    {
        private WeakEvent<EventHandler<FacebookProviderToken>> accessTokenProvidedEvent;

        public event EventHandler<FacebookProviderToken> AccessTokenProvidedEvent
        {
            add => accessTokenProvidedEvent += value;
            remove => accessTokenProvidedEvent -= value;
        }

        /// <summary>
        /// Raises the view's token again with this controller as sender, so subscribers see the
        /// controller rather than the view.
        /// </summary>
        public void AccessTokenProvidedEventViewHandling(object sender, FacebookProviderToken e)
            => ExceptionUtils.SafeInvoke(accessTokenProvidedEvent, new object[] { this, e }, log);
    }

    public class FacebookOAuthProviderWebScreen : OverlayScreen
    {
        private FacebookOAuthProviderWebView view;
        private UIButton closeButton;

        public FacebookOAuthProviderScreenController ScreenController { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Added in Awake so the controller exists before Initialize subscribes the view to it.
            ScreenController = gameObject.AddComponent<FacebookOAuthProviderScreenController>();
        }

        private WeakEvent<EventHandler> userCanceledEvent;

        public event EventHandler UserCanceledEvent
        {
            add => userCanceledEvent += value;
            remove => userCanceledEvent -= value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            closeButton = ButtonFactory.Create(transform,
                    size: ButtonSize.Plain, style: ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(48, 48);
            closeButton.Image.Size = new Vector2(32, 32);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(() =>
            {
                // Subscribers are notified before Close is called.
                ExceptionUtils.SafeInvoke(userCanceledEvent, new object[] { this, EventArgs.Empty }, log);
                Close();
            });

            view = UIRect.Create<FacebookOAuthProviderWebView>(transform);
            view.AccessTokenProvidedEvent += ScreenController.AccessTokenProvidedEventViewHandling;
            log.Info("Using FB Id: " + Facebook.Unity.Settings.FacebookSettings.AppId);
            // The application ID comes from the Facebook SDK settings, and the view builds no
            // login URL while it is empty.
            view.InitRequestParams(Facebook.Unity.Settings.FacebookSettings.AppId);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            view.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            closeButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);
            // The view is resized to 60% by 70% of the screen, for example 1152 by 756 on a 1920
            // by 1080 screen, then laid out again with the same values at the new size.
            view.Size = new Vector2(Size.x * 0.6f, Size.y * 0.7f);
            view.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
    }
}
