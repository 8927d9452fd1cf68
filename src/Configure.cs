/*
 * Holds process-wide settings for the device connector and decides whether the Apple device
 * libraries can be used on this Windows machine. One lazily created instance, reached through
 * getInstence, carries the base directory, support flags, version limits and ports as plain
 * properties. CheackAppleDllAvailable runs a chain of checks: library paths from Util, registry
 * entries under Apple Inc., the iTunes folder, per-user App Paths keys and the installed iTunes
 * version. It sums them up as one AppleStatusEnum value. Along the way it fills the DLL path
 * fields, prepends the Apple Application Support folder to PATH and sets AppleDllAvailable and
 * IsiTunes11Plus, so it has to run before those are read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Net.Sockets;
using System.IO;

namespace DeviceConnector
{
    public class Configure
    {
        private bool _AppleDllAvailable = false;
        private string _baseDirectoryPath;
        private string _iTunesMobileDeviceDllPath;
        private string _airTrafficHostDllPath;
        /// <summary>
        /// Static, unlike the other fields, yet read and written in this class only through the
        /// instance property CoreFoundationDevicePath.
        /// </summary>
        private static string coreFoundationDevicePath;
        private string _appleApplicationSupportFolderPath;
        
        private string _iTunesDllPath;

        private bool _isSupportJailbreak;
        private bool _isSupportWifi;

        private string _iTunesSupportMaxVersion = "";
        private string _iTunesSupportMinVersion = "";
        private string _iOSSupportMaxVersion = "";

        private int _localPort = 6666;
        private int _remotePort = 22;

        private bool _isFullDll = false;

        private string _errorLogPath = "";


        private bool _isiTunes11Plus = false;

        private List<string> keyName = new List<string>() { "Software", "Microsoft", "Windows", "CurrentVersion", "App Paths", "iTunes.exe" };
        /// <summary>
        /// Private, so getInstence is the only way to get an object. All trailing backslashes are
        /// trimmed, so the stored base directory never ends in one.
        /// </summary>
        private Configure()
        {
            // Only the minimum version gets a value; the maximum versions start empty.
            iTunesSupportMinVersion = "9.0.0.0";

            _baseDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;

            if (_baseDirectoryPath.EndsWith(@"\"))
            {
                _baseDirectoryPath = _baseDirectoryPath.TrimEnd('\\');
            }
        }

        private static Configure _instence;
        /// <summary>
        /// Creates the instance on the first call and returns that same object after that, so every
        /// caller shares one set of settings.
        /// </summary>
        public static Configure getInstence()
        {
            if (_instence == null)
            {
                _instence = new Configure();
            }

            return _instence;
        }

        public bool AppleDllAvailable
        {
            get { return _AppleDllAvailable; }
        }

        public string BaseDirectoryPath
        {
            get { return _baseDirectoryPath; }
        }

        public string iTunesMobileDeviceDllPath
        {
            get { return _iTunesMobileDeviceDllPath; }
        }

        public string AirTrafficHostDllPath
        {
            get { return _airTrafficHostDllPath; }
        }

        public string CoreFoundationDevicePath
        {
            get { return coreFoundationDevicePath; }
            set { coreFoundationDevicePath = value; }
        }

        public string AppleApplicationSupportFolderPath
        {
            get { return _appleApplicationSupportFolderPath; }
        }

        public string iTunesDllPath
        {
            get { return _iTunesDllPath; }
        }

        public bool IsSupportJailbreak
        {
            get { return _isSupportJailbreak; }
            set { _isSupportJailbreak = value; }
        }

        public bool IsSupportWifi
        {
            get { return _isSupportWifi; }
            set { _isSupportWifi = value; }
        }

        public string iTunesSupportMaxVersion
        {
            get { return _iTunesSupportMaxVersion; }
            set { _iTunesSupportMaxVersion = value; }
        }

        public string iTunesSupportMinVersion
        {
            get { return _iTunesSupportMinVersion; }
            set { _iTunesSupportMinVersion = value; }
        }

        public string iOSSupportMaxVersion
        {
            get { return _iOSSupportMaxVersion; }
            set { _iOSSupportMaxVersion = value; }
        }


        public int LocalPort
        {
            get { return _localPort; }
            set { _localPort = value; }
        }

        public int RemotePort
        {
            get { return _remotePort; }
            set { _remotePort = value; }
        }

        public bool IsFullDll
        {
            get { return _isFullDll; }
            set { _isFullDll = value; }
        }

        public string ErrorLogPath
        {
            get { return _errorLogPath; }
            set { _errorLogPath = value; }
        }

        public bool IsiTunes11Plus
        {
            get { return _isiTunes11Plus; }
            set { _isiTunes11Plus = value; }
        }

        /// <summary>
        /// Returns Available only when the Apple libraries are found along with an installed iTunes
        /// of at least version 11.1; otherwise it names what is missing. For example, a support
        /// folder, iTunes.exe and a registered DLL that exists, with iTunes 12.x, give Available;
        /// the same setup with 10.7 gives iTunesVersionTooLow.
        /// </summary>
        public AppleStatusEnum CheackAppleDllAvailable()
        {
            AppleStatusEnum result = AppleStatusEnum.Available;
            string itunesPath = "";

            // The three out arguments write straight into the path fields, so the properties
            // reflect this call even when a later check fails.
            if (Util.GetAppleDllPath(out _iTunesMobileDeviceDllPath, out _airTrafficHostDllPath, out _iTunesDllPath))
            {
                if (!string.IsNullOrEmpty(iTunesMobileDeviceDllPath) && File.Exists(iTunesMobileDeviceDllPath))
                {
                    string instenDir = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir", null);

                    if (string.IsNullOrEmpty(instenDir))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(itunesPath))
                            {
                                Path.Combine(new DirectoryInfo(itunesPath).Parent.FullName, "Apple Application Support");
                            }
                        }
                        catch (Exception)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo("Get Application Support Path Error!");
                        }
                    }

                    _appleApplicationSupportFolderPath = instenDir;

                    ToolsBag.SysLog.LogMessager.WriteInfo("_appleApplicationSupportFolderPath:" + _appleApplicationSupportFolderPath);
                    // An empty InstallDir value means no support folder, and the machine is then
                    // treated as lacking iTunes.
                    if (!string.IsNullOrEmpty(_appleApplicationSupportFolderPath))
                    {
                        if (_appleApplicationSupportFolderPath.EndsWith(@"\"))
                        {
                            _appleApplicationSupportFolderPath = _appleApplicationSupportFolderPath.TrimEnd('\\');
                        }

                        if (!string.IsNullOrEmpty(AppleApplicationSupportFolderPath) && Directory.Exists(AppleApplicationSupportFolderPath))
                        {
                            // Putting the folder at the front of this process's PATH lets Windows
                            // find DLLs kept there when they are loaded by name; only this
                            // process's environment changes.
                            Environment.SetEnvironmentVariable(
                                "PATH", AppleApplicationSupportFolderPath + ";" + Environment.GetEnvironmentVariable("PATH")
                                );
                        } 

                        if (IsInstalliTunesSoftware())
                        {
                            // The DLL location is looked up in the native registry view first and
                            // then under Wow6432Node; a missing value or a path to a file that
                            // doesn't exist both give Install32Driver.
                            object registryData = Microsoft.Win32.Registry.GetValue(
                                "HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared",
                                "iTunesMobileDeviceDLL",
                                null
                                );
                            if (registryData == null)
                            {
                                registryData = Microsoft.Win32.Registry.GetValue(
                                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Apple Inc.\\Apple Mobile Device Support\\Shared",
                                    "iTunesMobileDeviceDLL",
                                    null
                                    );
                            }
                            if (registryData == null)
                            {
                                ToolsBag.SysLog.LogMessager.WriteInfo("registryData is null.");
                                result = AppleStatusEnum.Install32Driver;
                            }
                            else
                            {
                                String _iTunesMobileDllPath = registryData.ToString();
                                ToolsBag.SysLog.LogMessager.WriteInfo("CheackAppleDllAvailable method .iTunesMobileDllPath :" + _iTunesMobileDllPath);

                                if (File.Exists(_iTunesMobileDllPath))
                                {
                                    result = AppleStatusEnum.Available;
                                }
                                else
                                {
                                    result = AppleStatusEnum.Install32Driver;
                                }
                            }
                        }
                        else
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo("need Install iTunes.");
                            result = AppleStatusEnum.InstalliTunes;
                        }
                    }
                    else
                    {
                        ToolsBag.SysLog.LogMessager.WriteInfo("_appleApplicationSupportFolderPath is null.need Install iTunes.");
                        result = AppleStatusEnum.InstalliTunes;
                    }
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Cant find iTunesMobileDeviceDllPath.");
                    result = AppleStatusEnum.calriVioDllLose;
                }

            }
            else
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Util.GetAppleDllPath method return false.");
                result = AppleStatusEnum.calriVioDllLose;
            }

            string windowStoreItunes = "";
            // Before a missing install is reported, per-user App Paths entries are checked. An
            // existing iTunes.exe there gives WindowStoreiTunes, and anything else, including an
            // earlier Install32Driver, becomes InstalliTunes.
            if (result == AppleStatusEnum.InstalliTunes || result == AppleStatusEnum.Install32Driver)
            {
                windowStoreItunes = GetiTunesPath();
                if (!string.IsNullOrEmpty(windowStoreItunes) && File.Exists(windowStoreItunes))
                {
                    result = AppleStatusEnum.WindowStoreiTunes;
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("need Install iTunes.");
                    result = AppleStatusEnum.InstalliTunes;
                }
            }


            if (result == AppleStatusEnum.Available)
            {
                // Only an Available result is version-checked, and AppleDllAvailable turns true
                // only when that check passes.
                IsiTunes11Plus = CheckiTunes111Plus();
                if (!IsiTunes11Plus)
                {
                    result = AppleStatusEnum.iTunesVersionTooLow;
                    _AppleDllAvailable = false;
                }
                else
                {
                    _AppleDllAvailable = true;
                }
            }
            else
            {
                if (result == AppleStatusEnum.Install32Driver)
                {
                    IsiTunes11Plus = CheckiTunes111Plus();
                    if (!IsiTunes11Plus)
                    {
                        result = AppleStatusEnum.iTunesVersionTooLow;
                    }
                } 

                // Any result other than Available leaves AppleDllAvailable false.
                _AppleDllAvailable = false;
            }

            return result;
        }

        /// <summary>
        /// Scans each profile under HKEY_USERS and stops after the first whose App Paths entry for
        /// iTunes.exe has a non-empty default value. Profiles that throw on opening are skipped,
        /// and an empty string means none was found.
        /// </summary>
        private string GetiTunesPath()
        {
            String windowStoreItunes = "";
            bool isFind = false;
            foreach (var skn in Registry.Users.GetSubKeyNames())
            {
                if (isFind)
                {
                    break;
                }
                try
                {
                    using (RegistryKey userKey = Microsoft.Win32.Registry.Users.OpenSubKey(skn))
                    {
                        windowStoreItunes = GetiTunesPath(userKey, 0, out isFind);
                    }
                }
                catch
                {
                        
                }
            } 

            return windowStoreItunes;
        }

        /// <summary>
        /// Reads the default value of the App Paths key for iTunes.exe under the given key. isFind
        /// is true only for a non-null, non-empty value; a null key or a missing subkey gives an
        /// empty string.
        /// </summary>
        private string GetiTunesPath(RegistryKey key, int keyCount, out bool isFind)
        {
            isFind = false; 
            String windowStoreItunes = "";
            if (key != null)
            {
                RegistryKey itunesKey = key.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe");

                if (itunesKey != null)
                {
                    object value = itunesKey.GetValue("");
                    if (value != null && !String.IsNullOrEmpty(value.ToString()))
                    {
                        windowStoreItunes = value.ToString();
                        isFind = true;
                    } 
                    itunesKey.Close();
                } 
            }
            return windowStoreItunes;
        }

        /// <summary>
        /// True only when the iTunes base folder reported by ToolsBag exists and holds iTunes.exe;
        /// each failing case is logged with the path it checked.
        /// </summary>
        private bool IsInstalliTunesSoftware()
        {
            string itunesPath = ToolsBag.Tool.Tools.iTunesFolderPath(ToolsBag.Tool.FolderType.iTunesBaseFolder);

            if (Directory.Exists(itunesPath))
            {
                string itunes = Path.Combine(itunesPath, "iTunes.exe");
                if (File.Exists(itunes))
                {
                    return true; 
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("dont exist itunes.exe:" + itunes);
                    return false;
                }
            }
            else
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("dont exist :" + itunesPath);
                return false;
            }
        }

        private bool CheckiTunes111Plus()
        {
            bool result = false;
            string systemItunesVersion = ToolsBag.Tool.Tools.GetSystemiTunesVersion();
            if (!String.IsNullOrEmpty(systemItunesVersion))
            {
                Version systemVersion = new Version(systemItunesVersion);
                Version iTunesVersion = new Version("11.1");

                if (systemVersion < iTunesVersion)
                {
                    result = false;
                }
                else
                {
                    result = true;
                } 
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Same comparison as the overload above, but with the version read for the given iTunes
        /// path.
        /// </summary>
        private bool CheckiTunes111Plus(string itunesPath)
        {
            bool result = false;
            string systemItunesVersion = ToolsBag.Tool.Tools.GetSystemiTunesVersion(itunesPath);
            if (!String.IsNullOrEmpty(systemItunesVersion))
            {
                Version systemVersion = new Version(systemItunesVersion);
                Version iTunesVersion = new Version("11.1");

                if (systemVersion < iTunesVersion)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }

            return result;
        }
    }
}
