/*
 * 16-bit result codes: Success is 0x01 and the three error codes sit at 0xFC to 0xFE.
 */
using System;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public enum ResponseCode : UInt16
    {
        Success = 0x01,
        
        // Errors
        OperationFailed = 0xFC,
        InvalidParameters = 0xFD,
        OperationNotSupported = 0xFE
    }
}
