/*
 * Declares the native entry points the library binds to: device notification, connection, pairing
 * and session calls, service start and connection I/O, restore-mode queries, and CoreFoundation
 * helpers that turn a property list into bytes. Callers such as iPhone pass each call the device
 * handle received from the notification callback. The callers shown treat an int result of 0 as
 * success. iPhone.GetApplicationContent uses Connect, StartSession, StopSession and Disconnect in
 * that nested order.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceConnector
{
    /// <summary>
    /// P/Invoke declarations of the MobileDevice (iTunesMobileDevice.dll) and CoreFoundation
    /// (CoreFoundation.dll) functions the library calls. All are Cdecl.
    /// </summary>
    internal static class AppleMobileDeviceAPI
    {
        /// <summary>
        /// The name carries no path, so the runtime's normal DLL search must find it when the first
        /// call is made; otherwise that call throws DllNotFoundException.
        /// </summary>
        private const string MobileDeviceDll = "iTunesMobileDevice.dll";
        private const string CoreFoundationDll = "CoreFoundation.dll";

        #region 设备连接和会话

        /// <summary>
        /// Registers callback for connect and disconnect events; the three unused arguments are
        /// passed as 0, and notification receives the subscription handle. The caller must keep the
        /// delegate referenced, as iPhone does with a field, or the garbage collector may collect
        /// it while native code still holds it.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused1, uint unused2, uint unused3, out IntPtr notification);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceConnect(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceDisconnect(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceIsPaired(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceValidatePairing(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDevicePair(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceStartSession(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceStopSession(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceEnterRecovery(IntPtr device);

        /// <summary>
        /// options may be IntPtr.Zero; on status 0, apps receives a CoreFoundation property list
        /// that CFPropertyListCreateXMLData can serialize.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceLookupApplications(IntPtr device, IntPtr options, out IntPtr apps);

        #endregion

        #region 服务连接

        /// <summary>
        /// service is passed by ref so that it receives the started service's handle.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceStartService(IntPtr device, string serviceName, ref IntPtr service, IntPtr unused);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDServiceConnectionCreate(IntPtr service, IntPtr unused1, IntPtr unused2);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDServiceConnectionInvalidate(IntPtr connection);

        /// <summary>
        /// length is the number of bytes to send from the start of buffer; for Receive it bounds
        /// how many bytes are written into buffer.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDServiceConnectionSend(int connection, byte[] buffer, int length);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDServiceConnectionReceive(int connection, byte[] buffer, int length);

        #endregion

        #region 恢复模式

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern long AMRestorableDeviceGetECID(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern long AMRestorableDeviceGetProductType(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMRestorableDeviceGetState(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMRestorableDeviceCopyDFUModeDevice(IntPtr device);

        /// <summary>
        /// Returns a handle, unlike the other Copy calls; DeviceTests sees IntPtr.Zero through its
        /// wrapper before the device enters recovery.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AMRestorableDeviceCopyRecoveryModeDevice(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMRestorableDeviceCopyRestoreModeDevice(IntPtr device);

        /// <summary>
        /// DeviceTests checks that the three mode type IDs differ.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDFUModeDeviceGetTypeID();

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMRecoveryModeDeviceGetTypeID();

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMRestoreModeDeviceGetTypeID();

        /// <summary>
        /// Declared unsafe because options and userInfo are raw pointers; callback must stay
        /// referenced for as long as native code may call it.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe int AMRestorePerformRecoveryModeRestore(IntPtr device, void* options, RestorePerformRestoreCallBack callback, void* userInfo);

        #endregion

        #region CoreFoundation

        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CFRelease(int cf);

        /// <summary>
        /// Serializes propertyList into a CFData of XML bytes; an allocator of IntPtr.Zero selects
        /// CoreFoundation's default allocator.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CFPropertyListCreateXMLData(IntPtr allocator, IntPtr propertyList);

        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int CFDataGetLength(IntPtr data);

        /// <summary>
        /// The pointer refers to the CFData's own storage, so callers copy CFDataGetLength bytes
        /// out with Marshal.Copy.
        /// </summary>
        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CFDataGetBytePtr(IntPtr data);

        #endregion
    }
}
