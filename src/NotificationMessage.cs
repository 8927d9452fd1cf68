/*
 * Connection event codes carried inside native device notification callback data.
 */
namespace DeviceConnector
{
    internal enum NotificationMessage
    {
        Connected = 1,
        Disconnected = 2,
        Unknown = 3
    }
}
