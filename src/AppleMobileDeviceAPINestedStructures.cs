/*
 * Sequential layouts packed to one byte for device notification data exchanged with native code.
 * The callback info pairs a raw device pointer with a NotificationMessage value.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceConnector
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct AMDeviceNotification
    {
        private uint unknown0;
        private uint unknown1;
        private uint unknown2;
        private DeviceNotificationCallback callback;
        private uint unknown3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct AMDeviceNotificationCallbackInfo
    {
        internal IntPtr dev_ptr;
        public NotificationMessage msg;
    }
}
