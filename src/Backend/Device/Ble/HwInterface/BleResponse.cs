namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Outcome of one BLE operation: success, or the error that ended it.
    /// </summary>
    public class BleResponse
    {
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Null on success, and on failures the platform did not explain.
        /// </summary>
        public BleHwInterfaceError Error { get; set; }

        public override string ToString()
        {
            return IsSuccess ? "Success" : $"Failed: {Error?.ToString() ?? "unknown error"}";
        }
    }

    /// <summary>
    /// Outcome of one BLE operation together with the data it returned.
    /// </summary>
    public class BleResponse<T> : BleResponse
    {
        public T Data { get; set; }
    }
}
