using NLog;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A MonoBehaviour with a logger named after its concrete class in <see cref="log"/>.
    /// </summary>
    public abstract class MonoBehaviourWithLog : MonoBehaviour
    {
        protected readonly ILogger log;

        protected MonoBehaviourWithLog()
        {
            log = SydenorLogger.GetLogger(GetType());
        }
    }
}
