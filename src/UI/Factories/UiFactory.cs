/*
 * Three style enums for UI controls: button shape, button size and input field size; each has
 * Plain as its zero default.
 */
using TMPro;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Caliburn.Micro;
using PeldaRia.Utils;
using NLog;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Notifications;
using Sydenor.UI.Workout.Common.TopBar;
using Sydenor.UI.RemoteAnalytics;

namespace Sydenor.UI.Factories
{
    public enum ButtonStyle
    {
        Plain,
        Round
    }

    public enum ButtonSize
    {
        Plain,
        Large,
        Small
    }

    public enum InputFieldSize
    {
        Plain,
        Small,
        Large
    }
}
