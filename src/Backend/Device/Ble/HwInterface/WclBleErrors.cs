using System.Collections.Generic;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Result codes of the Windows BLE bridge; zero is success and anything else an error.
    /// </summary>
    public static class WclBleErrors
    {
        public const int WCL_E_BLE_SUCCESS = 0;

        public static bool IsSuccessCode(int code) => code == WCL_E_BLE_SUCCESS;
    }

    /// <summary>
    /// Maps BLE errors to command response codes.
    /// </summary>
    public static class WclBleErrorsExtension
    {
        private static readonly Dictionary<int, CommandResponseCode> ErrorCodeTable = new Dictionary<int, CommandResponseCode>();

        /// <summary>
        /// Fills the table of codes with a meaning of their own; every other code maps to
        /// OperationFailed.
        /// </summary>
        public static void InitializeErrorCodeTable()
        {
            lock (ErrorCodeTable)
            {
                ErrorCodeTable[WclBleErrors.WCL_E_BLE_SUCCESS] = CommandResponseCode.Success;
            }
        }

        /// <summary>
        /// The code's name for log lines: WCL_E_BLE_SUCCESS for success, otherwise the code in
        /// hexadecimal.
        /// </summary>
        public static string Error2String(this int code)
        {
            return WclBleErrors.IsSuccessCode(code) ? nameof(WclBleErrors.WCL_E_BLE_SUCCESS) : $"0x{code:X8}";
        }

        /// <summary>
        /// A missing error, or a code with no entry, gives OperationFailed.
        /// </summary>
        public static CommandResponseCode ToDeviceCommandResponseType(this BleHwInterfaceError error)
        {
            if (error == null)
            {
                return CommandResponseCode.OperationFailed;
            }

            lock (ErrorCodeTable)
            {
                return ErrorCodeTable.TryGetValue(error.Code, out var code) ? code : CommandResponseCode.OperationFailed;
            }
        }
    }
}
