using PeldaRia.UI.Controller;
using Caliburn.Micro;
using Sydenor.Backend.Device;

namespace Sydenor.UI
{
    /// <summary>
    /// Base view controller class, has access to some common services
    /// </summary>
    public class BaseViewController : ViewController {
        protected override void Awake() {
            base.Awake();
            // Resolved in Awake so subclasses can use it from their own Awake once base.Awake has
            // run.
            EnvironmentSettings = IoC.Get<IDeviceEnvironment>();
        }
        
        protected IDeviceEnvironment EnvironmentSettings;
    }
}
