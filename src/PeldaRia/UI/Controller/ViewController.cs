using Caliburn.Micro;
using PeldaRia.Configurations;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// Controller component beside a view. It is subscribed to the app's event aggregator from
    /// Awake until it is destroyed, so the IHandle interfaces of a subclass receive messages while
    /// the view exists, on the main thread: at once when the main thread publishes them with
    /// PublishOnCurrentThread, otherwise after the code that published them has run, whatever
    /// thread published them.
    /// </summary>
    public class ViewController : MonoBehaviourWithLog
    {
        protected IEventAggregator messenger;

        /// <summary>
        /// The screen stack this controller's view sits in, or null outside one.
        /// </summary>
        public ScreensController ScreensController => GetComponentInParent<ScreensController>();

        /// <summary>
        /// True once the controller's object has been destroyed; asynchronous work checks it
        /// before touching the view.
        /// </summary>
        public bool IsDestroyed => this == null;

        /// <summary>
        /// What this build is and the platform it runs on, from the app's container.
        /// </summary>
        public IBuildConfig BuildConfig => IoC.Get<IBuildConfig>();

        /// <summary>
        /// Adds a component of type T to this controller's object.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The screen this controller's view belongs to.
        /// </summary>
        public UIScreen GetScreen()
        {
            return GetComponentInParent<UIScreen>();
        }

        /// <summary>
        /// The screen of type T this controller's view belongs to, or null.
        /// </summary>
        public T GetScreen<T>() where T : UIScreen
        {
            return GetComponentInParent<T>();
        }

        protected virtual void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
            messenger.SubscribeBeginOnUIThread(this);
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            messenger?.Unsubscribe(this);
        }
    }
}
