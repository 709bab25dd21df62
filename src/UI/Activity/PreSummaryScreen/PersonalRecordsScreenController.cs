/*
 * Drives the personal-records pre-summary screen. SetData builds a share image with a fixed file
 * name and reports an open personal-record dialog, with the record count, to the app-state
 * provider. Save and Skip both close the screen, and Save first publishes the image through the
 * activity manager. OnClose sets the dialog state back to None. Hub dialog-action messages aimed
 * at the personal-record dialog become simulated left clicks on the matching button, so remote and
 * local presses follow one path.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.UI.Common.Screens;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public class PersonalRecordsScreenController : AppScreenController,
    IHandle<CompAppActionMessage<CompAppDialogActionData>>
  {
    public const string AnalyticsBaseInteractionId = "ActivityDetail_PersonalRecordsScreen";
    public const string AnalyticsBaseUiId = "ActivityDetailScreen_PersonalRecordsScreen";

    private PersonalRecordsScreenBase screen;
    private IActivityManager activityManager;
    private ActivityShareImage image;
    private ISignalRAppStateProvider appStateProvider;

    protected override void Awake()
    {
      base.Awake();

      activityManager = IoC.Get<IActivityManager>();
      screen = GetComponent<PersonalRecordsScreenBase>();
      appStateProvider = IoC.Get<ISignalRAppStateProvider>();
    }

    public void SetData(Texture2D texture, ActivityData activityData, IList<PersonalRecordItem> records)
    {
      ActivityShareImageType imageType = ActivityShareImageType.PersonalRecord;
      // No id is added to the name, so every personal-record image gets the same file name, the
      // type string followed by .png.
      var fileName = imageType.ImageTypeToString() + ".png";
      image = new ActivityShareImage(fileName, imageType, texture, activityData);

      // A null record list is reported as a quantity of 0.
      var data = new AppTrainingSessionDialogData
      {
        PersonalRecordQty = records?.Count ?? 0
      };

      // The provider may be null; then no dialog state is reported.
      appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.PersonalRecordDialog, data);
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
    /// Accepts only a non-null dialog-action message with non-null data that names the
    /// personal-record dialog.
    /// </summary>
    private bool CanHandleMessage(CompAppActionMessage<CompAppDialogActionData> message)
    {
      if (message == null
          || message.Action != CompAppIncomingActionType.DialogAction
          || message.Data == null)
        return false;

      return message.Data.Dialog == CompAppDialogType.PersonalRecordDialog;
    }
  }
}
