/*
 * Runs the multiplayer connection for a rider on a route training. Outgoing info and runtime data
 * are filled only from the training's main rider, and that rider is kept out of the net riders
 * built from incoming messages. The client stays stopped once the training is finished. Subscribed
 * messages adjust incoming filtering from the user's settings and resend rider info when the main
 * rider's career level changes.
 */
using MPCommon.Messages;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using Caliburn.Micro;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerRide : NetworkControllerWatch,
        IHandle<CareerLevelChangedMessage>,
        IHandle<UserSettingsChangedMessage>
    {
        private readonly RouteTraining routeTraining;

        public NetworkControllerRide(RouteTraining routeTraining, NetworkControllerSetting setting, IEventAggregator messenger) :
            base(setting, messenger)
        {
            this.routeTraining = routeTraining;
        }

        protected override bool ShouldClientStart()
        {
            // Once the training finishes, the base Update ends a running client and stops starting
            // new ones.
            return base.ShouldClientStart() && !routeTraining.IsFinished;
        }

        public override void FillRidersInfo(RidersInfoMessage msg)
        {
            // Outgoing info always holds exactly one entry, built from the training.
            msg.Riders.Add(NetworkRuntimeDataFactory.CreateRiderInfo(routeTraining));
        }

        public override void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            msg.RidersData.Add(NetworkRuntimeDataFactory.CreateNormalRuntimeData(routeTraining));
        }

        protected override NetRider AddOrUpdateRiderInfo(RiderInfo info)
        {
            // Info carrying the main rider's own id yields null, so the local rider is never added
            // as a net rider.
            return routeTraining.MainRider.UserId == info.Id ? null : base.AddOrUpdateRiderInfo(info);
        }

        protected override bool ShouldAddNetRiderByData(RiderRuntimeData firstRuntimeData)
        {
            return routeTraining.MainRider.UserId != firstRuntimeData.Id && base.ShouldAddNetRiderByData(firstRuntimeData);
        }

        protected virtual void HandleNewUserSettingsData(UserSettingsDataRemote userSettings)
        {
            // Group rides ignore this setting and keep their current limitation.
            if (routeTraining is GroupRideTraining)
                return;

            // Hiding net riders sets the incoming limitation, which makes the base class ignore
            // rider info and remove riders on their next runtime data.
            if (userSettings.HideNetRiders)
                ConnectionLimitation |= ConnectionLimitationStatus.IncomingLimitation;
            else
                ConnectionLimitation &= ~ConnectionLimitationStatus.IncomingLimitation;
        }

        void IHandle<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
        {
            HandleNewUserSettingsData(message.Data);
        }

        void IHandle<CareerLevelChangedMessage>.Handle(CareerLevelChangedMessage message)
        {
            if (message == null || message.UserId != routeTraining.MainRider.UserId)
                return;

            // Info is resent only for the main rider's own level change, and only while the client
            // is connected.
            var c = Client;
            if (c != null && c.State == MPCommon.ClientState.Connected)
                Client.SendRidersInfo(false);
        }
    }
}
