/*
 * Native stdcall notification callback that receives a sender pointer. Its delegate instance must
 * stay referenced for as long as native code may call it.
 */
using System;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void WCL_NOTIFY_EVENT([In, MarshalAs(UnmanagedType.SysInt)] IntPtr sender);
}
