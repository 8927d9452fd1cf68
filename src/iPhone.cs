/*
 * Tracks the connected device through a native notification subscription made in the constructor.
 * The callback sets the handle on a Connected message and clears it on Disconnected, so
 * DeviceHandle reflects the latest event. GetApplicationContent opens a connection and session on
 * that handle, looks up the installed apps, serializes them to XML plist bytes through
 * CoreFoundation, then closes the session and the connection in reverse order.
 * FormatPlistToXMLData re-encodes any plist bytes as XML through PListReadWrite.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DeviceConnector
{
    /// <summary>
    /// The connected device. The constructor subscribes to device notifications; DeviceHandle is
    /// the handle of the connected device, or IntPtr.Zero when none is connected.
    /// </summary>
    public class iPhone
    {
        /// <summary>
        /// Stays IntPtr.Zero until the callback receives a Connected message.
        /// </summary>
        private IntPtr _deviceHandle = IntPtr.Zero;
        private IntPtr _notification = IntPtr.Zero;

        /// <summary>
        /// Kept in a field so that the delegate stays reachable while native code can call it.
        /// </summary>
        private DeviceNotificationCallback _deviceNotificationCallback;

        public IntPtr DeviceHandle
        {
            get { return _deviceHandle; }
        }

        public iPhone()
        {
            _deviceNotificationCallback = new DeviceNotificationCallback(DeviceNotificationHandler);
            AppleMobileDeviceAPI.AMDeviceNotificationSubscribe(_deviceNotificationCallback, 0, 0, 0, out _notification);
        }

        private void DeviceNotificationHandler(ref AMDeviceNotificationCallbackInfo callback_info)
        {
            // Other message kinds leave the handle unchanged.
            if (callback_info.msg == NotificationMessage.Connected)
            {
                _deviceHandle = callback_info.dev_ptr;
            }
            else if (callback_info.msg == NotificationMessage.Disconnected)
            {
                _deviceHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 获取设备中已安装应用程序的plist数据，失败时返回null
        /// </summary>
        public byte[] GetApplicationContent()
        {
            byte[] content = null;
            if (AppleMobileDeviceAPI.AMDeviceConnect(DeviceHandle) == 0)
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(DeviceHandle) == 0)
                {
                    IntPtr apps = IntPtr.Zero;
                    // Both the status and the out pointer are checked, because the serialization
                    // below needs a property list.
                    if (AppleMobileDeviceAPI.AMDeviceLookupApplications(DeviceHandle, IntPtr.Zero, out apps) == 0 && apps != IntPtr.Zero)
                    {
                        IntPtr data = AppleMobileDeviceAPI.CFPropertyListCreateXMLData(IntPtr.Zero, apps);
                        if (data != IntPtr.Zero)
                        {
                            // Example: a CFData of 512 bytes gives a 512-byte array, filled from
                            // the native pointer by Marshal.Copy.
                            content = new byte[AppleMobileDeviceAPI.CFDataGetLength(data)];
                            Marshal.Copy(AppleMobileDeviceAPI.CFDataGetBytePtr(data), content, 0, content.Length);
                        }
                    }
                    // Reached whether or not the lookup succeeded, so a started session is stopped
                    // before the device is disconnected.
                    AppleMobileDeviceAPI.AMDeviceStopSession(DeviceHandle);
                }
                AppleMobileDeviceAPI.AMDeviceDisconnect(DeviceHandle);
            }
            return content;
        }

        /// <summary>
        /// 将plist数据(二进制或XML格式)转换成XML格式
        /// </summary>
        public byte[] FormatPlistToXMLData(byte[] plistData)
        {
            // Reads binary, XML or ASCII input into dictionaries and lists, then writes them back
            // as an XML plist encoded in UTF-8.
            return Encoding.UTF8.GetBytes(PListReadWrite.writeXml(PListReadWrite.readPlist(plistData)));
        }
    }
}
