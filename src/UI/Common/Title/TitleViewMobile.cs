/*
 * Mobile title bar; its height comes from the runtime platform check.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common.Title
{
    public class TitleViewMobile : TitleViewBase
    {
        
    }
}
