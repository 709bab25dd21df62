/*
 * Controller for the ride-next dialog, which reports the user's choice to end or continue riding.
 * Set takes a view model, shows its route with progress and publishes the dialog to the app-state
 * provider, and OnDestroy clears it again. CompApp dialog-action messages can press the dialog's
 * buttons, and a flag set on that path switches EndRide and both next-ride methods to the CompApp
 * analytics actions. A pedaling checker, polled every frame, tells the view when the user's
 * activity changes.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Unity.Services.RemoteConfig;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RideNextViewController : ViewController, IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        /// <summary>
        /// This default model lets GetDialogTitle and CanHandleMessage read a model before Set is
        /// first called.
        /// </summary>
        private RideNextDialogViewModel viewModel = new (new RouteInfoData())
        {
            DialogType = RideNextDialogType.RideNextDialogJustRide,
            TitleText = ""
        };
        /// <summary>
        /// True once a CompApp message has pressed a button, and Set resets it for each new model.
        /// </summary>
        private bool ButtonActionInvokedCompApp { get; set; }

        private RideNextView view;
        private ISignalRAppStateProvider appStateProvider;
        private IAnalyticEventManager analyticEventManager;
        private RouteManager routeManager;
        private UnitSystem unitSystem;

        private PedalingChecker pedalingChecker;

        protected override void Awake()
        {
            base.Awake(); 
            view = GetComponent<RideNextView>();
            routeManager = IoC.Get<RouteManager>();
            unitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();

            // The checker is given a one-second span and reports activity changes straight to the
            // view.
            pedalingChecker = new PedalingChecker(IoC.Get<DeviceSetManager>(), TimeSpan.FromSeconds(1))
            {
                ActivityChangedAction = view.UserActivityChanged
            };
        }

        protected override void Start()
        {
            base.Start();
            // Pushes the current activity once so the view starts in step with the checker.
            view.UserActivityChanged(pedalingChecker.IsActive);
        }

        protected void Update()
        {
            pedalingChecker?.CheckActivity();
        }

        protected override void OnDestroy()
        {
            appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.None, null);
            base.OnDestroy();
        }

        public string GetDialogTitle()
        {
            return viewModel.TitleText;
        }

        /// <summary>
        /// Any dialog type other than JustRide or InstantRide makes the switch throw after the view
        /// has already been updated, so the app state is not set. ItemId is the instant-ride info
        /// id only for InstantRide, and 0 otherwise or when that info is missing.
        /// </summary>
        public void Set(RideNextDialogViewModel viewmodel)
        {
            viewModel = viewmodel;
            ButtonActionInvokedCompApp = false;
            float progress = routeManager.GetRouteProgress(viewModel.Route);
            view.Set(viewModel.Route, progress, unitSystem);

            appStateProvider?.SetTrainingSessionDialog(
                viewModel.DialogType switch { 
                    RideNextDialogType.RideNextDialogJustRide => AppTrainingSessionDialogType.RideNextDialogJustRide,
                    RideNextDialogType.RideNextDialogInstantRide => AppTrainingSessionDialogType.RideNextDialogInstantRide,
                    _ => throw new Exception("Not valid dialog type for RideNextView.")
                },
                new AppTrainingSessionDialogData
                {
                    RouteId = viewModel.Route.Id,
                    ItemId = viewModel.DialogType == RideNextDialogType.RideNextDialogInstantRide ? viewModel.InstantRideInfoData?.Id ?? 0 : 0,
                });
        }

        /// <summary>
        /// Each of the three ride methods first sends the ride-next analytics and then an A/B
        /// testing event tagged with the remote-config AB_GROUP_ID, which is empty when unset.
        /// </summary>
        public async Task EndRide(int routeId)
        {
            RideNextAnalytics.ActionType actionType = ButtonActionInvokedCompApp ? RideNextAnalytics.ActionType.CompAppEndRide : RideNextAnalytics.ActionType.EndRide;
            await SendAnalytics(actionType, false, routeId);

            await analyticEventManager.SendAbTestingAnalyticsAsync(RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID", ""), 
                "ride_next_dialog_end");
        }

        public async Task NextRide(int routeId)
        {
            RideNextAnalytics.ActionType actionType = ButtonActionInvokedCompApp ? RideNextAnalytics.ActionType.CompAppNextRide : RideNextAnalytics.ActionType.NextRide;
            await SendAnalytics(actionType, true, routeId);

            await analyticEventManager.SendAbTestingAnalyticsAsync(RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID", ""),
                "ride_next_dialog_continue");
        }

        public async Task NextRideWithPedaling(int routeId)
        {
            // On the CompApp path this reports CompAppNextRide, the same action as NextRide.
            RideNextAnalytics.ActionType actionType = ButtonActionInvokedCompApp ? RideNextAnalytics.ActionType.CompAppNextRide : RideNextAnalytics.ActionType.NextRideWithPedaling;
            await SendAnalytics(actionType, true, routeId);

            await analyticEventManager.SendAbTestingAnalyticsAsync(RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID", ""),
                "ride_next_dialog_continue");
        }

        /// <summary>
        /// Builds a RideNextAnalytics for the current dialog type, where confirmed is true for
        /// continuing and false for ending.
        /// </summary>
        private async Task SendAnalytics(RideNextAnalytics.ActionType actionType, bool confirmed, int routeId)
        {
            await new RideNextAnalytics(analyticEventManager, viewModel.DialogType)
                .SetAction(actionType, confirmed, routeId)
                .Send();
        }

        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            // Ignored while another screen covers the dialog, as its buttons ignore clicks then;
            // the dialog stays for a later action.
            if (!CanHandleMessage(message) || !view.IsOnTop())
            {
                return;
            }

            // The flag is set before the click handler runs, so if the handler reaches EndRide or
            // a next-ride method, they report the CompApp actions.
            ButtonActionInvokedCompApp = true;
            switch (message.Data.Action)
            {
                case CompAppDialogActionType.End:
                    view.MainButton.OnClick?.Invoke();
                    break;

                case CompAppDialogActionType.Next:
                    view.RightButton.OnClick?.Invoke();
                    break;
            }

            // The view is hidden after either action, even when the matching button has no
            // handler.
            view.Hide();
        }

        /// <summary>
        /// Accepts only a DialogAction message with data whose dialog matches the current dialog
        /// type and whose action is End or Next. For dialog types other than the two known ones,
        /// the type check always passes. Because &amp;&amp; binds tighter than ||, the last clause
        /// rejects any action that is neither End nor Next.
        /// </summary>
        private bool CanHandleMessage(CompAppActionMessage<CompAppDialogActionData> message)
        {
            if (message == null
                || viewModel == null
                || message.Action != CompAppIncomingActionType.DialogAction
                || message.Data == null
                || viewModel.DialogType switch
                {
                    RideNextDialogType.RideNextDialogJustRide => message.Data.Dialog != CompAppDialogType.RideNextDialogJustRide,
                    RideNextDialogType.RideNextDialogInstantRide => message.Data.Dialog != CompAppDialogType.RideNextDialogInstantRide,
                    _ => false
                }
                || message.Data.Action != CompAppDialogActionType.End
                && message.Data.Action != CompAppDialogActionType.Next)
            {
                return false;
            }

            return true;
        }
    }
}
