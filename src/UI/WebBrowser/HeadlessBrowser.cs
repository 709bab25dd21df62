/*
 * Runs a web view component with rendering and input turned off. Awake adds the browser component
 * to this object; when it raises BrowserReady, the handler disables rendering and input and then
 * unsubscribes, so this runs once. Url passes straight through to the browser.
 */
using PeldaRia.UI.Controller;
using UnityEngine.EventSystems;

namespace Sydenor.UI.WebBrowser
{
    public class HeadlessBrowser : HeadlessBrowser<WebView>
    {
    }
    
    public abstract class HeadlessBrowser<BrowserType> : MonoBehaviourWithLog where BrowserType : UIBehaviour, IWebView
    {
        protected BrowserType browser;

        protected virtual void Awake()
        {
            browser = gameObject.AddComponent<BrowserType>();
            browser.BrowserReady += BrowserOnBrowserReady;
        }
        
        private void BrowserOnBrowserReady(object sender, System.EventArgs e)
        {
            browser.SetupRendering(false);
            browser.EnableInput = false;
            browser.BrowserReady -= BrowserOnBrowserReady;
        }

        public string Url { get => browser.Url; set => browser.Url = value; }
    }
}
