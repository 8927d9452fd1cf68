/*
 * Runs the device-facing classes against a per-test device folder: iPhone's handle,
 * ApplicationManager's parsing of a binary app list, and the RestoreIPSWBase wrappers over the
 * restore-mode calls. Each test creates a DeviceFolder and writes the files the device serves
 * (apps.plist, ecid, producttype) before constructing iPhone, because the handle is taken at
 * construction. The Device collection keeps these tests from running at the same time as others
 * that share the device folder environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;
using DeviceConnector.Applications;
using DeviceConnector.RestoreIPSW;
using Xunit;

namespace DeviceConnector.Tests
{
    [Collection("Device")]
    public class DeviceTests
    {
        [Fact]
        public void IPhoneFindsTheConnectedDevice()
        {
            using (new DeviceFolder())
            {
                // Inside the using block a device is present, so the handle is set; after Dispose
                // clears the folder variable, a new iPhone sees no device.
                Assert.NotEqual(IntPtr.Zero, new iPhone().DeviceHandle);
            }
            Assert.Equal(IntPtr.Zero, new iPhone().DeviceHandle);
        }

        /// <summary>
        /// Arguments alternate key and value; for example ("CFBundleName", "Beta") gives one entry.
        /// </summary>
        private static Dictionary<string, object> App(params string[] keysAndValues)
        {
            Dictionary<string, object> app = new Dictionary<string, object>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                app.Add(keysAndValues[i], keysAndValues[i + 1]);
            }
            return app;
        }

        [Fact]
        public void ApplicationManagerReadsTheAppList()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                Dictionary<string, object> apps = new Dictionary<string, object>();
                // The four apps cover the name and version choices. Alpha expects its
                // CFBundleDisplayName and its short version 2.1 rather than 210. Beta has no
                // display name, so AppName falls back to CFBundleName, and it expects
                // CFBundleVersion 300 rather than its short 3. Gamma has only a short version, and
                // delta has only CFBundleVersion.
                apps.Add("com.example.alpha", App("CFBundleDisplayName", "Alpha", "CFBundleName", "AlphaName", "CFBundleShortVersionString", "2.1", "CFBundleVersion", "210", "MinimumOSVersion", "9.0", "DTPlatformName", "iphoneos"));
                apps.Add("com.example.beta", App("CFBundleName", "Beta", "CFBundleShortVersionString", "3", "CFBundleVersion", "300"));
                apps.Add("com.example.gamma", App("CFBundleShortVersionString", "2.1 beta"));
                apps.Add("com.example.delta", App("CFBundleVersion", "7"));
                // The device hands the list over as a binary plist.
                File.WriteAllBytes(device.File("apps.plist"), BinaryPropertyListWriter.WriteToArray(NSObject.Wrap(apps)));

                // The list is written as a binary plist, so this also checks that binary input is
                // parsed.
                List<ApplicationEntry> entries = new ApplicationManager(new iPhone()).ParseAppList();

                Assert.Equal(4, entries.Count);
                ApplicationEntry alpha = entries.Find(delegate(ApplicationEntry e) { return e.AppKey == "com.example.alpha"; });
                Assert.Equal("Alpha", alpha.AppName);
                Assert.Equal("2.1", alpha.Version);
                Assert.Equal("9.0", alpha.MinimumOSVersion);
                Assert.Equal("iphoneos", alpha.DTPlatformName);
                ApplicationEntry beta = entries.Find(delegate(ApplicationEntry e) { return e.AppKey == "com.example.beta"; });
                Assert.Equal("Beta", beta.AppName);
                Assert.Equal("300", beta.Version);
                Assert.Equal("2.1 beta", entries.Find(delegate(ApplicationEntry e) { return e.AppKey == "com.example.gamma"; }).Version);
                Assert.Equal("7", entries.Find(delegate(ApplicationEntry e) { return e.AppKey == "com.example.delta"; }).Version);

                // A device without an app list.
                File.Delete(device.File("apps.plist"));
                // With apps.plist gone, ParseAppList returns null rather than an empty list.
                Assert.Null(new ApplicationManager(new iPhone()).ParseAppList());
            }
        }

        [Fact]
        public unsafe void RestoreCallsReadTheDevice()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                // These files supply the ECID and product type that the restore calls read.
                File.WriteAllText(device.File("ecid"), "1234567890123");
                File.WriteAllText(device.File("producttype"), "4660");
                IntPtr handle = new iPhone().DeviceHandle;

                Assert.Equal(1234567890123L, RestoreIPSWBase.GetRestorableDeviceGetECID(handle));
                // The product type 4660 comes back as the text "1234", which is 4660 written in
                // hexadecimal (0x1234).
                Assert.Equal("1234", RestoreIPSWBase.GetRecoveryModeDeviceGetProductCode(handle));
                // Before recovery the state reads 3, no recovery-mode device can be copied, and a
                // restore on the normal handle returns nonzero.
                Assert.Equal(3, RestoreIPSWBase.GetRestorableDeviceGetState(handle));
                Assert.Equal(IntPtr.Zero, RestoreIPSWBase.GetRestorableDeviceCopyRecoveryModeDevice(handle));
                Assert.NotEqual(0L, RestoreIPSWBase.AMRestorePerformRecoveryModeRestore(handle, null));

                // After DeviceEnterRecovery returns 0, the state reads 1, a recovery-mode handle
                // can be copied, and a restore on that handle returns 0.
                Assert.Equal(0, RestoreIPSWBase.DeviceEnterRecovery(handle));
                Assert.Equal(1, RestoreIPSWBase.GetRestorableDeviceGetState(handle));
                Assert.Equal(0, RestoreIPSWBase.GetRestorableDeviceCopyDFUModeDevice(handle));
                IntPtr recovery = RestoreIPSWBase.GetRestorableDeviceCopyRecoveryModeDevice(handle);
                Assert.NotEqual(IntPtr.Zero, recovery);
                Assert.Equal(0L, RestoreIPSWBase.AMRestorePerformRecoveryModeRestore(recovery, null));

                // A lost handle is reported as 0 or "" without a native call.
                Assert.Equal(0L, RestoreIPSWBase.GetRestorableDeviceGetECID(IntPtr.Zero));
                Assert.Equal("", RestoreIPSWBase.GetRecoveryModeDeviceGetProductCode(IntPtr.Zero));
                Assert.Equal(0, RestoreIPSWBase.GetRestorableDeviceGetState(IntPtr.Zero));
                Assert.Equal(0, RestoreIPSWBase.DeviceEnterRecovery(IntPtr.Zero));

                List<int> typeIds = new List<int>();
                typeIds.Add(RestoreIPSWBase.GetDFUModeDeviceGetTypeID());
                typeIds.Add(RestoreIPSWBase.GetRecoveryModeDeviceGetTypeID());
                typeIds.Add(RestoreIPSWBase.GetRestoreModeDeviceGetTypeID());
                // Putting the three mode type IDs into a HashSet checks that they are all
                // distinct.
                Assert.Equal(3, new HashSet<int>(typeIds).Count);
            }
        }
    }
}
