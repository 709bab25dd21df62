/*
 * Builds the "ride_next_interaction" analytics event. SetAction records the action, a confirmation
 * flag and a route id. Send attaches these, together with the dialog type from the constructor,
 * and sends them through the base class's collector. If SetAction is never called, Send reports
 * FailedToShowDialog, false and 0.
 */
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.UI.Training.Dialog.RideNext;
using PeldaRia.Logging;

namespace Sydenor.UI.Training
{
    public class RideNextAnalytics : SimpleAnalyticsBase
    {
        private bool confirmed;
        private ActionType actionType;
        private int routeId;
        private readonly RideNextDialogType dialogType;

        public RideNextAnalytics(IAnalyticEventManager analyticEventManager, RideNextDialogType dialogType) : base(analyticEventManager, "ride_next_interaction")
        {
            this.dialogType = dialogType;
        }

        public enum ActionType
        {
            FailedToShowDialog,
            AcceptViaClick,
            AcceptViaPedalling,
            AcceptViaCompApp,
            DeclineViaClick,
            DeclineViaCompApp,
            ShowRideNextVariant,
            EndRide,
            CompAppEndRide,
            NextRide,
            CompAppNextRide,
            NextRideWithPedaling
        }

        /// <summary>
        /// Returns this so that Send can be chained. confirmed and routeId default to false and 0
        /// when they are omitted.
        /// </summary>
        public ISimpleAnalyticsBase SetAction(ActionType actionType, bool confirmed = false, int routeId = 0)
        {
            this.confirmed = confirmed;
            this.actionType = actionType;
            this.routeId = routeId;
            return this;
        }

        public override async Task Send()
        {
            // action_type is the enum member name, such as "AcceptViaClick". Dialog types other
            // than the two listed are reported as "Unknown".
            eventDataCollector
               .WithParameterValue("route_id", routeId)
               .WithParameterValue("confirmed", confirmed)
               .WithParameterValue("action_type", actionType.ToString("G"))
               .WithParameterValue("ride_next_type", dialogType switch
                {
                    RideNextDialogType.RideNextDialogJustRide => "JustRide",
                    RideNextDialogType.RideNextDialogInstantRide => "InstantRide",
                    _ => "Unknown"
                });
            await eventDataCollector.SendAsync();
        }
    }
}
