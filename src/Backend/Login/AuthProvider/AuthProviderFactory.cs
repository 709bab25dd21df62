/*
 * Chooses auth provider implementations by platform from BuildConfig. Each Get method throws when
 * its matching Is*Supported check is false, so callers should test that property first.
 */
using Sydenor.Backend.Login.AuthProvider.Apple;
using Sydenor.Backend.Login.AuthProvider.Facebook;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;

namespace Sydenor.Backend.Login.AuthProvider
{
    public static class AuthProviderFactory
    {
        /// <summary>
        /// Returns the browser provider only in the editor and on Windows or macOS; otherwise it
        /// throws.
        /// </summary>
        public static IFacebookAuthProvider GetFacebookAuthProvider(ScreensController screensController)
        {
            if (IsBrowserFacebookAuthSupported)
            {
                return new BrowserFacebookAuthProvider(screensController);
            }
            
            throw new System.Exception("Facebook auth. is not supported for current platform");
        }

        /// <summary>
        /// True on Android or iOS.
        /// </summary>
        public static bool IsNativeFacebookAuthSupported
        {
            get
            {
                var buildConfig = BuildConfig.GetInstance();
                return buildConfig.IsAndroid || buildConfig.IsIOs;
            }
        }

        public static bool IsBrowserFacebookAuthSupported
        {
            get
            {
                var buildConfig = BuildConfig.GetInstance();
                return buildConfig.IsEditor || buildConfig.IsWin || buildConfig.IsOsx;
            }
        }

        /// <summary>
        /// True when either the browser check or the native check passes.
        /// </summary>
        public static bool IsFacebookAuthSupported
        {
            get { return IsBrowserFacebookAuthSupported ||  IsNativeFacebookAuthSupported; }
        }

        /// <summary>
        /// Sign in with Apple is offered only on iOS.
        /// </summary>
        public static bool IsAppleLoginSupported
        {
            get { return BuildConfig.GetInstance().IsIOs; }
        }

        public static IAppleAuthProvider GetAppleAuthProvider()
        {
            if (IsAppleLoginSupported)
            {
                return new NativeAppleAuthProvider();
            }

            throw new System.Exception("Apple auth. is not supported for current platform");
        }
    }
}
