/*
 * Builds a Command for each device operation, storing any value to send as Parameters and adapting
 * the caller's typed callback into the untyped CommandAction that a Command carries. Three adapter
 * overloads cover callbacks that take only the status, a nullable struct result, or a class
 * result. A null callback always yields a null CommandAction, so the command runs with no
 * notification. The start, pause, resume and stop training commands take no callback at all.
 */
using System;
using Sydenor.Backend.Device.Calibration;

namespace Sydenor.Backend.Device.Commands {
    public static class CommandFactory {
        public static Command GetBatteryLevel(Action<CommandResponseStatus, int?> action = null) {
            return new Command(CommandType.GetBatteryLevel, InjectCommandAction(action));
        }

        public static Command GetCrankLength(Action<CommandResponseStatus, double?> action = null) {
            return new Command(CommandType.RequestCrankLength, InjectCommandAction(action));
        }

        /// <summary>
        /// The crank length is boxed as a double in Parameters and can be read back with
        /// GetTypedParam&lt;double&gt;.
        /// </summary>
        public static Command SetCrankLength(double crankLength, Action<CommandResponseStatus> action = null) {
            return new Command(CommandType.SetCrankLength, crankLength, InjectCommandAction(action));
        }

        /// <summary>
        /// The target power goes out as a boxed int; the callback receives an int? response,
        /// through the struct adapter.
        /// </summary>
        public static Command SetTargetPower(int targetPower, Action<CommandResponseStatus, int?> action = null) {
            return new Command(CommandType.SetTargetPower, targetPower, InjectCommandAction(action));
        }

        public static Command StartTraining() {
            return new Command(CommandType.StartTraining, InjectCommandAction(null));
        }

        public static Command PauseTraining() {
            return new Command(CommandType.PauseTraining, InjectCommandAction(null));
        }

        public static Command ResumeTraining() {
            return new Command(CommandType.ResumeTraining, InjectCommandAction(null));
        }

        public static Command StopTraining() {
            return new Command(CommandType.StopTraining, InjectCommandAction(null));
        }

        public static Command SetSimModeParam(SimModeParameters parameters, Action<CommandResponseStatus, SimModeParameters> action = null) {
            return new Command(CommandType.SetSimParameters, parameters, InjectCommandAction(action));
        }

        public static Command SetSystemWeight(Action<CommandResponseStatus> action = null) {
            return new Command(CommandType.SetSystemWeight, InjectCommandAction(action));
        }

        public static Command GetCalibrationType(Action<CommandResponseStatus, RollDownCalibrationType?> action = null) {
            return new Command(CommandType.GetRollDownCalibrationType, InjectCommandAction(action));
        }

        public static Command RequestFtmsControl(Action<CommandResponseStatus> action = null) {
            return new Command(CommandType.RequestFtmsControl, InjectCommandAction(action));
        }

        /// <summary>
        /// The byte array itself becomes Parameters.
        /// </summary>
        public static Command RequestAntPage(byte[] data, Action<CommandResponseStatus> action = null) {
            return new Command(CommandType.RequestAntPage, data, InjectCommandAction(action));
        }

        #region Helpers

        /// <summary>
        /// The status-only adapter discards whatever response data the command reports.
        /// </summary>
        private static CommandAction InjectCommandAction(Action<CommandResponseStatus> action) {
            if (action == null)
                return null;

            return (status, _) => { action.Invoke(status); };
        }

        /// <summary>
        /// data as T? gives null when data is null or when it is a boxed value of another type. For
        /// example, a boxed int sent to an Action&lt;CommandResponseStatus, double?&gt; arrives as
        /// null rather than as a converted 3.0. Unlike the class adapter, the status is passed
        /// through unchanged in that case.
        /// </summary>
        private static CommandAction InjectCommandAction<T>(Action<CommandResponseStatus, T?> action)
            where T : struct {
            if (action == null)
                return null;

            return (status, data) => { action.Invoke(status, data as T?); };
        }

        /// <summary>
        /// For class results, a non-null response of the wrong type is reported as TypeMismatch,
        /// keeping the original command type, with null data. A null response passes through with
        /// its original status.
        /// </summary>
        private static CommandAction InjectCommandAction<T>(Action<CommandResponseStatus, T> action)
            where T : class {
            if (action == null)
                return null;

            return (status, data) => {
                if (data != null && data is not T) {
                    action.Invoke(new CommandResponseStatus(status.Type, CommandResponseCode.TypeMismatch), null);
                    return;
                }
                
                action.Invoke(status, data as T);
            };
        }

        #endregion
    }
}
