/*
 * Builds the overlay that hosts the Google sign-in web view: a coloured background, a round close
 * button and the web view, fixed at 754 by 435. The screen controller added in Awake has to exist
 * before Initialize, because Initialize hooks its handler onto the view's token event. The view
 * then gets the client id and secret from the app configuration. LayoutChildren sizes the
 * background to the whole screen and lays out the view and the close button.
 */
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.LoginGoogleWebBrowser
{
    /// <summary>
    /// WebBrowser für das WebView, um auf Google einzuloggen
    /// </summary>
    public class GoogleOAuthProviderWebScreen : BaseScreen
    {
        GoogleOAuthProviderWebView view = null;
        UIButton closeButton = null;
        UIImage background = null;
        GoogleOAuthProviderScreenController screenController;

        protected override void Awake()
        {
            base.Awake();
            // Created here rather than in Initialize because Initialize subscribes this
            // controller's handler to the view, and a null controller would fail there.
            screenController = gameObject.AddComponent<GoogleOAuthProviderScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            background = UIRect.Create<UIImage>(transform);
            background.Color = Colors.Black70;

            closeButton = ButtonFactory.Create(transform, null, null, Sydenor.UI.Factories.ButtonSize.Plain, Sydenor.UI.Factories.ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(48, 48);
            closeButton.Image.Size = new Vector2(32, 32);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            // Clicking the button only closes this screen; the web view goes with it as a child.
            closeButton.OnClick.AddListener(() => Close());

            view = UIRect.Create<GoogleOAuthProviderWebView>(transform);
            view.Size = new Vector2(754, 435);
            view.AccessTokenProvidedEvent += screenController.AccessTokenProvidedEvent;
            string clientId = AppConfig.FirebaseGoogleClientId;
            string clientSecret = AppConfig.FirebaseGoogleClientSecret;
            // The client id and secret are read from the app configuration at each Initialize and
            // passed on unchanged.
            view.InitRequestParams(clientId, clientSecret);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            view.Layout(0.5f);
            // The background takes the screen's own size, so it fills the area behind the view and
            // the button.
            background.Size = Size;
            background.Layout(0.5f);
            closeButton.Layout(1, 0, 1, 0, 0, 10, 10);
        }
    }
}
