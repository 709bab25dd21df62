using NLog;
using PeldaRia.Logging;
using UnityEngine.EventSystems;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A UIBehaviour with a logger named after its concrete class in <see cref="log"/>.
    /// </summary>
    public abstract class UIBehaviourWithLog : UIBehaviour
    {
        protected readonly ILogger log;

        protected UIBehaviourWithLog()
        {
            log = SydenorLogger.GetLogger(GetType());
        }
    }
}
