/*
 * Asks whether to resume a ride or restart it from the start, and records which choice was made
 * through analytics. The dialog reports itself to the app-state provider while it is alive and
 * clears that state on destroy. It also listens on the event aggregator for remote dialog actions
 * and turns them into clicks on its own buttons, so the same analytics handlers run either way.
 * The right button counts down from 10 seconds, and when it runs out the dialog sends a timeout
 * choice and hides.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class ResumeOrRestartDialog : TwoButtonDialog, 
        IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        private ISignalRAppStateProvider appStateProvider;
        private TimeoutButton countdownButton;

        private IEventAggregator messenger;
        
        private IAnalyticEventManager analyticEventManager;
        private IResumeOrRestartAnalyticEvent resumeOrRestartAnalyticEvent;

        /// <summary>
        /// The UI-thread subscription and the app-state flag set here are undone in OnDestroy.
        /// </summary>
        protected override void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
            messenger.SubscribeBeginOnUIThread(this);

            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
            appStateProvider?.SetTrainingSessionDialog(
                AppTrainingSessionDialogType.ResumeOrRestartJustRide, null);
            
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            resumeOrRestartAnalyticEvent = new ResumeOrRestartAnalyticEvent(analyticEventManager);
        }

        protected override void Initialize()
        {
            this.GetAnalytics();
            
            base.Initialize();

            dialogTitleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            dialogTitleLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            // The title may be as wide as both buttons plus their 12-unit gap, and never narrower
            // than 336.
            dialogTitleLabel.TrimSize(Mathf.Max(336f, MainButton.Width + RightButton.Width + 12f));
            
            // The dialog width is whichever is larger: the buttons plus margins or the title plus
            // 32. For example, buttons 150 and 200 wide need 394 units.
            Width = Math.Max(MainButton.Width + RightButton.Width + 44f, dialogTitleLabel.Width + 32f);
            Height = dialogTitleLabel.Height + MainButton.Height + 48f;

            MainButton.OnClick.AddListener(MainButtonClickHandler);
            RightButton.OnClick.AddListener(RightButtonClickHandler);

            // countdownButton is assigned in CreateRightButton, so that method must already have
            // run by this point or this line throws.
            countdownButton.TimedAction = TimeoutHandler;
        }

        /// <summary>
        /// Sends the Resume choice, then runs the action the owner supplied, if any.
        /// </summary>
        private void MainButtonClickHandler()
        {
            resumeOrRestartAnalyticEvent
                .WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.Resume)
                .SendAsync();
            MainButtonClickAction?.Invoke();
        }

        /// <summary>
        /// Sends only the FromStart analytics choice and invokes no action of its own.
        /// </summary>
        private void RightButtonClickHandler()
        {
            resumeOrRestartAnalyticEvent
                .WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.FromStart)
                .SendAsync();
        }

        /// <summary>
        /// Runs once the countdown expires without a click: the choice is recorded as Timeout and
        /// the dialog closes.
        /// </summary>
        private void TimeoutHandler()
        {
            resumeOrRestartAnalyticEvent
                .WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.Timeout)
                .SendAsync();
            Hide();
        }
        
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(parent, I18n.Training.Get("continueOrRestartDialogResume"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            NeedsLayoutChildren = true;
            // The 10 passed here is the countdown length in seconds, shown in the button's badge.
            countdownButton = ButtonFactory.CreateTimeoutButton(
                parent, I18n.Training.Get("continueOrRestartDialogFromTheStart"), 10, Colors.Green);
            return countdownButton;
        }

        protected override string GetDialogTitle() =>
            I18n.Training.Get("continueOrRestartDialogTitle");

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Top = 16;
            dialogTitleLabel.Left = 16;

            // Centres the buttons as a pair. With Width 394 and buttons of 150 and 200, the pair
            // is 362 wide, so the main button starts at 16 and the right button at 178.
            var totalButtonWidth = MainButton.Width + RightButton.Width + 12f;
            MainButton.Top = RightButton.Top = dialogTitleLabel.Bottom + 16;
            MainButton.Left = (Width - totalButtonWidth) / 2;
            RightButton.Left = MainButton.Right + 12;
        }

        /// <summary>
        /// Ignores messages that are not dialog actions, carry no data or target a different
        /// dialog, and ignores unknown actions.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            if (message.Action != CompAppIncomingActionType.DialogAction ||
                message.Data == null)
                return;

            if (message.Data.Dialog != CompAppDialogType.ResumeOrRestartJustRide)
                return;

            if (message.Data.Action != CompAppDialogActionType.Resume &&
                message.Data.Action != CompAppDialogActionType.Restart &&
                message.Data.Type != CompAppDialogActionType.Cancel && 
                message.Data.Type != CompAppDialogActionType.Button1)
                return;

            // Cancel or Resume acts like pressing the main button, and Button1 or Restart acts
            // like pressing the right button. The listeners added in Initialize therefore also
            // send the analytics event.
            if (message.Data.Type == CompAppDialogActionType.Cancel || message.Data.Action == CompAppDialogActionType.Resume)
            {
                MainButton.OnClick?.Invoke();
            }
            else if (message.Data.Type == CompAppDialogActionType.Button1 || message.Data.Action == CompAppDialogActionType.Restart)
            {
                RightButton.OnClick?.Invoke();
            }

            // Every message that passes the filters closes the dialog, even one that matched
            // neither branch.
            Hide();
        }

        /// <summary>
        /// Resets the app-state dialog to None and stops receiving messages before the base
        /// teardown runs.
        /// </summary>
        protected override void OnDestroy()
        {
            appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.None, null);
            messenger.Unsubscribe(this);
            base.OnDestroy();
        }
    }    
}
