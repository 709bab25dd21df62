/*
 * Supplies the cache screen's desktop title view, created under this component's transform.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar.Cache
{
    internal class CacheScreenDesktop : CacheScreenBase
    {
        public override TitleViewBase CreateTitle()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }
    }
}
