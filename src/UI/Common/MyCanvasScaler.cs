/*
 * Exposes CanvasScaler's protected Handle so callers can recompute scaling immediately.
 */
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class MyCanvasScaler : CanvasScaler
    {
        public void ForceUpdate()
        {
            Handle();
        }
    }

}
