/*
 * Drives the level-up pre-summary screen. SetData builds a share image named after the new level
 * and tells the app-state provider that a level-up dialog is open. Save and Skip both close the
 * screen, and Save first publishes the image through the activity manager. OnClose sets the dialog
 * state back to None. Hub dialog-action messages aimed at the level-up dialog become simulated
 * left clicks on the matching button, so remote actions take the same listener path as a local
 * press.
 */
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.UI.Common.Screens;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public class LevelUpScreenController : AppScreenController,
    IHandle<CompAppActionMessage<CompAppDialogActionData>>
  {
    public const string AnalyticsBaseInteractionId = "ActivityDetail_LevelUpScreen";
    public const string AnalyticsBaseUiId = "ActivityDetailScreen_LevelUpScreen";

    private LevelUpScreenBase screen;
    private IActivityManager activityManager;
    private ActivityShareImage image;
    private ISignalRAppStateProvider appStateProvider;

    protected override void Awake()
    {
      base.Awake();

      activityManager = IoC.Get<IActivityManager>();
      screen = GetComponent<LevelUpScreenBase>();
      appStateProvider = IoC.Get<ISignalRAppStateProvider>();
    }

    public void SetData(Texture2D texture, CareerLevelChange levelInfo, ActivityData activityData)
    {
      ActivityShareImageType imageType = ActivityShareImageType.LevelUp;
      // For a new level id of 5 the name is the image type's string, then a dash, then 5.png.
      var fileName = imageType.ImageTypeToString() + "-" + levelInfo.NewLevel.Id +  ".png";
      image = new ActivityShareImage(fileName, imageType, texture, activityData);

      // The provider may be null; then no dialog state is reported.
      appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.LevelUpDialog);
    }

    public void Skip()
    {
      CloseScreen(false);
    }

    public void Save()
    {
      CloseScreen(true);
    }

    public override void OnClose()
    {
      appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.None);
      base.OnClose();
    }

    /// <summary>
    /// The finally block closes the screen even when publishing throws, and the exception still
    /// propagates to the caller.
    /// </summary>
    private void CloseScreen(bool publish)
    {
      try
      {
        if (publish)
        {
          activityManager.PublishImageForActivity(image);
        }
      }
      finally
      {
        screen.Close();
      }
    }

    void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(
      CompAppActionMessage<CompAppDialogActionData> message
    )
    {
      // Ignores messages meant for other dialogs and any that arrive after the screen has been
      // destroyed.
      if (!CanHandleMessage(message) || screen.IsDestroyed())
        return;

      // Sending a pointer click to the button, rather than calling Save or Skip directly, runs the
      // button's own click handling.
      PointerEventData clickEventData = new PointerEventData(EventSystem.current)
      {
        button = PointerEventData.InputButton.Left
      };

      // Action values other than Save and Skip are ignored.
      switch (message.Data.Action)
      {
        case CompAppDialogActionType.Save:
          ExecuteEvents.Execute(screen.SaveButton.ButtonComponent.gameObject, clickEventData,
            ExecuteEvents.pointerClickHandler);
          break;

        case CompAppDialogActionType.Skip:
          ExecuteEvents.Execute(screen.SkipButton.ButtonComponent.gameObject, clickEventData,
            ExecuteEvents.pointerClickHandler);
          break;
      }
    }

    /// <summary>
    /// Accepts only a non-null dialog-action message with non-null data that names the level-up
    /// dialog.
    /// </summary>
    private bool CanHandleMessage(CompAppActionMessage<CompAppDialogActionData> message)
    {
      if (message == null
          || message.Action != CompAppIncomingActionType.DialogAction
          || message.Data == null)
        return false;

      return message.Data.Dialog == CompAppDialogType.LevelUpDialog;
    }
  }
}
