/*
 * Records which screen is showing. Each time the screen appears, it fires a display analytics
 * event without awaiting it and writes the screen name under "screen" in the logging manager's
 * user metadata. Subclasses set that name through SetCrashHandlerScreenName, which also writes it
 * at once.
 */
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.RemoteAnalytics;

namespace Sydenor.UI.Common.Screens
{
    public class AppScreenController : ScreenControllerBase
    {
        public string CrashHandlerScreenName { get; private set; }

        protected ILoggingManager loggingManager;

        protected override void Awake()
        {
            base.Awake();
            loggingManager = Caliburn.Micro.IoC.Get<ILoggingManager>(null);
        }

        public override void OnAppear(bool pushed)
        {
            GetComponent<UIScreen>().GetAnalytics().GetElementDisplayAnalyticEvent().SendAsync()
                .AsyncCall();
            base.OnAppear(pushed);
            // Runs after base.OnAppear. Until a subclass sets the name, this writes a null value.
            loggingManager.SetUserMetadata("screen", CrashHandlerScreenName);
        }
        
        protected void SetCrashHandlerScreenName(string screenName)
        {
            this.CrashHandlerScreenName = screenName;
            loggingManager.SetUserMetadata("screen", screenName);
        }

        protected override void SingleInheritanceCertainty()
        {
        }
    }
}
