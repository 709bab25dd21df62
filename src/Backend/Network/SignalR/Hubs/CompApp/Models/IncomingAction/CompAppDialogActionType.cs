/*
 * Answers that a CompApp dialog can return. Default, Cancel and Button1 are marked Obsolete, so
 * any use of them is flagged, while the remaining members stay in current use.
 */
using System;
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum CompAppDialogActionType
    {
        [Obsolete("Applies only to CompApp versions lower than 1.0.0.")]
        Default,
        [Obsolete("Applies only to CompApp versions lower than 1.0.0.")]
        Cancel,
        [Obsolete("Applies only to CompApp versions lower than 1.0.0.")]
        Button1,
        Resume,
        Restart,
        End,
        Next,
        Save,
        Skip
    }
}
