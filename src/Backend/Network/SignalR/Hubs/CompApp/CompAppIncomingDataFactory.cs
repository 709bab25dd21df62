/*
 * Maps action names received on the CompAppAction channel to action messages. Start actions and a
 * few others pass their raw data string into a message typed by its payload. Plain commands take
 * no data, and the string they arrive with is dropped. Names must match exactly, since a C# string
 * switch compares ordinally. A null name throws ArgumentNullException and any other unknown name
 * throws ArgumentException, which the hub's handler catches and logs.
 */
using System;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public static class CompAppIncomingDataFactory
    {
        public static CompAppActionMessage CreateMessage(string action, string data)
        {
            switch (action)
            {
                // The race, group ride, training and time-trial starts share one payload type.
                // startWorkout uses its own type but still counts as a start action for
                // ProcessMessage.
                case "startRace":
                    return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartRace, data);
                case "startGroupRide":
                    return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartGroupRide, data);
                case "startTraining":
                    return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartTraining, data);
                case "startTimeTrial":
                    return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartTimeTrial, data);
                case "startWorkout":
                    return new CompAppActionMessage<CompAppStartWorkoutAction>(CompAppIncomingActionType.StartWorkout, data);
                
                // These commands carry no payload, so the incoming data string is ignored.
                case "start":
                    return new CompAppActionMessage(CompAppIncomingActionType.Start);
                case "resume":
                    return new CompAppActionMessage(CompAppIncomingActionType.Resume);
                case "pause":
                    return new CompAppActionMessage(CompAppIncomingActionType.Pause);
                case "stop":
                    return new CompAppActionMessage(CompAppIncomingActionType.Stop);
                case "skipInterval":
                    return new CompAppActionMessage(CompAppIncomingActionType.SkipInterval);
                case "increasePower":
                    return new CompAppActionMessage(CompAppIncomingActionType.IncreasePower);
                case "decreasePower":
                    return new CompAppActionMessage(CompAppIncomingActionType.DecreasePower);
                case "resetPower":
                    return new CompAppActionMessage(CompAppIncomingActionType.ResetPower);
                case "createLap":
                    return new CompAppActionMessage(CompAppIncomingActionType.CreateLap);
                case "endWarmup":
                    return new CompAppActionMessage(CompAppIncomingActionType.EndWarmup);
                case "endCooldown":
                    return new CompAppActionMessage(CompAppIncomingActionType.EndCooldown);
                case "toggleGui":
                    return new CompAppActionMessage(CompAppIncomingActionType.ToggleGui);
                case "setCameraModeAutoPanorama":
                    return new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeAutoPanorama);
                case "setCameraModeRearView":
                    return new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeRearView);
                case "setCameraModeFrontView":
                    return new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeFrontView);
                
                // Payload-bearing actions outside the start group keep the raw data in a generic
                // message typed by its payload.
                case "closeSummary":
                    return new CompAppActionMessage<CompAppCloseSummaryData>(CompAppIncomingActionType.CloseSummary, data);
                case "changePosition":
                    return new CompAppActionMessage<CompAppChangePositionData>(CompAppIncomingActionType.ChangePosition, data);
                
                case "dialogAction":
                    return new CompAppActionMessage<CompAppDialogActionData>(CompAppIncomingActionType.DialogAction, data);
                
                case "takeSnapshot":
                    return new CompAppActionMessage(CompAppIncomingActionType.TakeSnapshot);
                case "snapshotUpload":
                    return new CompAppActionMessage<CompAppSnapshotUploadData>(CompAppIncomingActionType.SnapshotUpload, data);
                
                case null:
                    throw new ArgumentNullException(nameof(action));
                // Any unlisted name lands here, including a case variant such as "Start", because
                // matching is exact.
                default:
                    throw new ArgumentException($"Unsupported value of parameter action. Value [{action}] not supported");
            }
        }
    }
}
