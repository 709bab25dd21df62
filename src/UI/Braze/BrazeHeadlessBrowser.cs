/*
 * Hosts the JavaScript-SDK adapter in a headless browser component and exposes that browser
 * instance as the adapter.
 */
using JetBrains.Annotations;
using UnityEngine;
using Sydenor.UI.WebBrowser;

namespace Sydenor.UI.Braze
{
    public class BrazeHeadlessBrowser : HeadlessBrowser<BrazeJsSdkAdapter>
    {
        #region Properties

        public BrazeJsSdkAdapter BrazeAdapter => browser;

        #endregion
    }
}
