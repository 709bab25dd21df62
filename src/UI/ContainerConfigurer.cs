/*
 * Configure sets the Mapbox access configuration from backend settings, then runs the web view
 * setup; it registers nothing in the container.
 */
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.UI;
using Sydenor.UI.WebBrowser;

using Mapbox.Unity;

namespace Sydenor.UI
{
    internal class ContainerConfigurer : ContainerConfigurerBase
    {
        public override void Configure(SimpleContainer container)
        {
            MapboxAccess.ConfigurationJSON = Sydenor.Backend.Settings.MapBoxConfiguration.Config;

            WebView.WebBrowserSetup();
        }
    }
}
