/*
 * Base for test variations: Awake takes the runtime config Store from the ABTestingManager
 * resolved via IoC, and Start then calls the overridable Apply, which reads that Store.
 */
using Caliburn.Micro;
using Sydenor.RemoteConfig;
using UnityEngine;

namespace Sydenor.ABTesting {
    /// <summary>
    /// Base class for ab testing variations
    /// </summary>
    public class ABTestingVariationBase : MonoBehaviour {
        
        protected IRuntimeConfig Store;

        public virtual void Apply() {
        }
        
        public void Awake() {
            Store = IoC.Get<ABTestingManager>().Store;
        }

        public void Start() {
            Apply();
        }
    }
}
