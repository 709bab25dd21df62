/*
 * Breadcrumb navigation, History as the zero default or TopMost.
 */
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public enum BreadCrumbNavigationMode
    {
        History,
        TopMost
    }
}
