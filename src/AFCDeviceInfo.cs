/*
 * Plain value record of a device's model name and its file system capacity figures.
 */
namespace DeviceConnector
{
    public struct AFCDeviceInfo
    {
        public string Model;
        public long FileSystemTotalBytes;
        public long FileSystemFreeBytes;
        public int FileSystemBlockSize;
    }
}
