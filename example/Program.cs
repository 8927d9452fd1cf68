/*
 * Connects to the device reported by the notification subscription and prints, in turn, the user
 * apps from the installation proxy, the app entries parsed by ApplicationManager, a
 * contacts-domain sync query reply, restore-mode identifiers and the install-check status. Every
 * step uses the iPhone instance or its DeviceHandle. The handle is read once, right after
 * construction, so the check below relies on a Connected notification having arrived during the
 * constructor. The installation proxy is stopped after its listing, and the sync service is
 * queried and stopped only when MobileSyncStatus shows it started.
 */
using System;
using System.Collections.Generic;
using DeviceConnector;
using DeviceConnector.Applications;
using DeviceConnector.RestoreIPSW;

namespace Example
{
    /// <summary>
    /// Finds the connected device and prints what the library reads from it.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            iPhone device = new iPhone();
            // IntPtr.Zero means no Connected message arrived, or a Disconnected one followed it;
            // every later call needs this handle, so the program stops here.
            if (device.DeviceHandle == IntPtr.Zero)
            {
                Console.WriteLine("No device is connected.");
                return;
            }
            Console.WriteLine("Device connected.");

            AppInstallProxyService installProxy = new AppInstallProxyService(device);
            Console.WriteLine("User apps:");
            // GetAppDetailInfo maps each bundle identifier to that app's attribute dictionary; the
            // value is cast back to Dictionary<string, object> because plists read through
            // PListReadWrite come back in that shape.
            foreach (KeyValuePair<string, object> app in installProxy.GetAppDetailInfo())
            {
                Dictionary<string, object> info = (Dictionary<string, object>)app.Value;
                // The indexer needs CFBundleShortVersionString in every app's dictionary; a
                // missing key throws KeyNotFoundException.
                Console.WriteLine("  {0}, version {1}", app.Key, info["CFBundleShortVersionString"]);
            }
            installProxy.StopAppInstallProxyService();

            Console.WriteLine("App entries:");
            List<ApplicationEntry> entries = new ApplicationManager(device).ParseAppList();
            // ParseAppList returns null when the device has no app list, which DeviceTests checks,
            // so the loop is guarded.
            if (entries != null)
            {
                foreach (ApplicationEntry entry in entries)
                {
                    Console.WriteLine("  {0}: {1} {2} (iOS {3}+, {4})", entry.AppKey, entry.AppName, entry.Version, entry.MinimumOSVersion, entry.DTPlatformName);
                }
            }

            MobileSyncService sync = new MobileSyncService();
            // InitSyncService binds the device before StartMobileSyncService; MobileSyncStatus
            // then reports whether the start succeeded.
            sync.InitSyncService(device);
            sync.StartMobileSyncService();
            if (sync.MobileSyncStatus)
            {
                // The query and EndSessionWidthDomain name the same domain, so they open and close
                // one session.
                List<object> reply = sync.StartQuerySessionWithDomain("com.apple.Contacts");
                Console.WriteLine("Query session reply: {0}", reply == null ? "none" : string.Join(", ", reply.ToArray()));
                sync.EndSessionWidthDomain("com.apple.Contacts");
                sync.StopMobileSyncService();
            }

            // These helpers take the raw handle; DeviceTests shows they return 0 or "" for
            // IntPtr.Zero without a native call.
            Console.WriteLine("ECID: {0}", RestoreIPSWBase.GetRestorableDeviceGetECID(device.DeviceHandle));
            Console.WriteLine("Product code: {0}", RestoreIPSWBase.GetRecoveryModeDeviceGetProductCode(device.DeviceHandle));
            Console.WriteLine("State: {0}", RestoreIPSWBase.GetRestorableDeviceGetState(device.DeviceHandle));

            // The check returns an AppleStatusEnum value, which is printed by name.
            Console.WriteLine("Install check: {0}", Configure.getInstence().CheackAppleDllAvailable());
        }
    }
}
