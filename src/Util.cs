using System.IO;
using Microsoft.Win32;
using ToolsBag.Tool;

namespace DeviceConnector
{
    public static class Util
    {
        /// <summary>
        /// Reads the paths of Apple's DLLs: iTunesMobileDevice.dll and AirTrafficHost.dll from the
        /// Apple Mobile Device Support registry key, iTunes.dll from iTunes' folder. True when the
        /// iTunesMobileDevice.dll path was found.
        /// </summary>
        public static bool GetAppleDllPath(out string iTunesMobileDeviceDllPath, out string airTrafficHostDllPath, out string iTunesDllPath)
        {
            string sharedKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared";
            iTunesMobileDeviceDllPath = Registry.GetValue(sharedKey, "iTunesMobileDeviceDLL", null) as string;
            airTrafficHostDllPath = Registry.GetValue(sharedKey, "AirTrafficHostDLL", null) as string;
            iTunesDllPath = Path.Combine(Tools.iTunesFolderPath(FolderType.iTunesBaseFolder), "iTunes.dll");
            return !string.IsNullOrEmpty(iTunesMobileDeviceDllPath);
        }
    }
}
