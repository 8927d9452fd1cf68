/*
 * Drives Configure.CheackAppleDllAvailable through each install state by writing values into
 * Mono's file-backed registry and creating files in a per-test temporary folder. The static
 * constructor points MONO_REGISTRY_PATH at a fresh folder before the registry is first used. Each
 * instance constructor then wipes HKLM\SOFTWARE and every HKEY_USERS subkey, so each test starts
 * from an empty registry, and Dispose restores PATH and deletes the folder. The tests combine
 * InstallDriver and InstalliTunes to reach Available, calriVioDllLose, InstalliTunes,
 * WindowStoreiTunes and iTunesVersionTooLow.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using DeviceConnector;
using Microsoft.Win32;
using Xunit;

namespace DeviceConnector.Tests
{
    /// <summary>
    /// Runs Configure's install check against Mono's emulated registry, pointed at a temporary
    /// folder before the process first touches the registry, and files in a temporary folder.
    /// </summary>
    public class ConfigureTests : IDisposable
    {
        private const string SharedKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared";
        private const string SupportKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Application Support";
        private const string iTunesKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Computer, Inc.\\iTunes";

        private string folder;
        private string path;

        /// <summary>
        /// Runs once before any instance is created, so Mono keeps its registry under this folder
        /// instead of the user's own.
        /// </summary>
        static ConfigureTests()
        {
            string registryFolder = Path.Combine(Path.GetTempPath(), "DeviceConnectorRegistry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(registryFolder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryFolder);
        }

        public ConfigureTests()
        {
            // PATH is saved here and restored in Dispose, so a change made during one test does
            // not carry into the next.
            path = Environment.GetEnvironmentVariable("PATH");
            folder = Path.Combine(Path.GetTempPath(), "DeviceConnectorConfigure-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Passing false avoids an exception when SOFTWARE or a user key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            // User subkeys are removed as well, because the Windows Store case looks for iTunes
            // under per-user App Paths.
            foreach (string user in Registry.Users.GetSubKeyNames())
            {
                Registry.Users.DeleteSubKeyTree(user, false);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(folder, true);
        }

        private string MakeFile(string name)
        {
            string file = Path.Combine(folder, name);
            // Creates any parent folders in name, so a path such as "iTunes/iTunes.exe" works.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "stand-in");
            return file;
        }

        /// <summary>
        /// The mobile-device DLL and the Apple Application Support folder, registered and present.
        /// </summary>
        private void InstallDriver()
        {
            Registry.SetValue(SharedKey, "iTunesMobileDeviceDLL", MakeFile("Mobile Device Support/iTunesMobileDevice.dll"));
            Registry.SetValue(SharedKey, "AirTrafficHostDLL", MakeFile("Mobile Device Support/AirTrafficHost.dll"));
            Directory.CreateDirectory(Path.Combine(folder, "Apple Application Support"));
            // This InstallDir ends in a backslash, and FullInstallIsAvailable expects
            // AppleApplicationSupportFolderPath without it.
            Registry.SetValue(SupportKey, "InstallDir", Path.Combine(folder, "Apple Application Support") + "\\");
        }

        private void InstalliTunes()
        {
            Registry.SetValue(iTunesKey, "InstallDir", Path.Combine(folder, "iTunes"));
            // This iTunes.exe has no version resource, yet FullInstallIsAvailable expects
            // Available and IsiTunes11Plus, so an empty version is not treated as too low.
            MakeFile("iTunes/iTunes.exe");
        }

        [Fact]
        public void FullInstallIsAvailable()
        {
            InstallDriver();
            InstalliTunes();

            Configure configure = Configure.getInstence();
            Assert.Equal(AppleStatusEnum.Available, configure.CheackAppleDllAvailable());
            Assert.True(configure.AppleDllAvailable);
            Assert.True(configure.IsiTunes11Plus);
            // AirTrafficHost's path comes from the registry, and iTunes.dll is joined onto the
            // iTunes InstallDir.
            Assert.Equal(Path.Combine(folder, "Mobile Device Support/AirTrafficHost.dll"), configure.AirTrafficHostDllPath);
            Assert.Equal(Path.Combine(Path.Combine(folder, "iTunes"), "iTunes.dll"), configure.iTunesDllPath);
            Assert.Equal(Path.Combine(folder, "Apple Application Support"), configure.AppleApplicationSupportFolderPath);
        }

        [Fact]
        public void MissingMobileDeviceDllIsReportedAsLost()
        {
            // With nothing registered at all, the result is calriVioDllLose and AppleDllAvailable
            // is false.
            Assert.Equal(AppleStatusEnum.calriVioDllLose, Configure.getInstence().CheackAppleDllAvailable());
            Assert.False(Configure.getInstence().AppleDllAvailable);

            // Registered, but the file is gone.
            Registry.SetValue(SharedKey, "iTunesMobileDeviceDLL", Path.Combine(folder, "iTunesMobileDevice.dll"));
            Assert.Equal(AppleStatusEnum.calriVioDllLose, Configure.getInstence().CheackAppleDllAvailable());
        }

        [Fact]
        public void MissingSupportFolderOrITunesAsksForITunes()
        {
            // The DLL is present and iTunes is installed, but there is no Apple Application
            // Support key, which gives InstalliTunes.
            Registry.SetValue(SharedKey, "iTunesMobileDeviceDLL", MakeFile("iTunesMobileDevice.dll"));
            InstalliTunes();
            Assert.Equal(AppleStatusEnum.InstalliTunes, Configure.getInstence().CheackAppleDllAvailable());

            // Second case: the iTunes key is removed while the driver and support folder are
            // installed, which also gives InstalliTunes.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Apple Computer, Inc.");
            InstallDriver();
            Assert.Equal(AppleStatusEnum.InstalliTunes, Configure.getInstence().CheackAppleDllAvailable());
            Assert.False(Configure.getInstence().AppleDllAvailable);
        }

        [Fact]
        public void ITunesOnlyInUsersAppPathsIsWindowsStoreITunes()
        {
            InstallDriver();
            // iTunes registered only under a user's App Paths, with no HKLM iTunes key, is
            // reported as WindowStoreiTunes.
            RegistryKey appPath = Registry.Users.CreateSubKey("S-1-5-21-1000\\Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\iTunes.exe");
            appPath.SetValue("", MakeFile("WindowsApps/iTunes.exe"));
            appPath.Close();

            Assert.Equal(AppleStatusEnum.WindowStoreiTunes, Configure.getInstence().CheackAppleDllAvailable());
            Assert.False(Configure.getInstence().AppleDllAvailable);
        }

        [Fact]
        public void ITunesOlderThan11_1IsTooLow()
        {
            InstallDriver();
            Registry.SetValue(iTunesKey, "InstallDir", Path.Combine(folder, "iTunes"));
            WriteVersionedExe(Path.Combine(folder, "iTunes"), "10.7.0.21");

            Configure configure = Configure.getInstence();
            Assert.Equal(AppleStatusEnum.iTunesVersionTooLow, configure.CheackAppleDllAvailable());
            Assert.False(configure.AppleDllAvailable);
            Assert.False(configure.IsiTunes11Plus);
        }

        /// <summary>
        /// Writes an iTunes.exe whose file version resource holds the given version.
        /// </summary>
        private static void WriteVersionedExe(string directory, string version)
        {
            Directory.CreateDirectory(directory);
            // Saves into directory. DefineVersionInfoResource builds a Win32 version resource from
            // the assembly's attributes, so AssemblyFileVersionAttribute sets the FileVersion that
            // FileVersionInfo reads.
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("iTunes"), AssemblyBuilderAccess.Save, directory);
            builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { version }));
            builder.DefineVersionInfoResource();
            builder.DefineDynamicModule("iTunes.exe", "iTunes.exe");
            builder.Save("iTunes.exe");
        }
    }
}
