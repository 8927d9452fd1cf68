/*
 * Callback signatures for the native device library, each marked Cdecl so unmanaged code can call
 * a managed delegate through a function pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceConnector
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void AMRestoreCallBack(IntPtr device, IntPtr data, IntPtr arg);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void APP_Callback(IntPtr callback_info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceEventSink(IntPtr str, IntPtr user);

    /// <summary>
    /// Because the argument is passed by ref, the native side passes a pointer to an
    /// AMDeviceNotificationCallbackInfo that holds the device pointer and the message.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callback_info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceRestoreNotificationCallback(ref IntPtr callback_info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RestorableDeviceRegisterForNotificationCallback(IntPtr callback_Restorable, int eventval, IntPtr refCon);

    /// <summary>
    /// RestoreIPSWBase uses this shape when it starts a recovery mode restore, and operation and
    /// progress arrive as plain integers.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RestorePerformRestoreCallBack(IntPtr device, int operation, int progress, IntPtr user_info);
}
