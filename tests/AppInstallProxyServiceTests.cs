/*
 * Tests AppInstallProxyService against a device folder that serves queued plist replies and
 * records what the service sends. The service is expected to send one Browse command and read
 * BrowsingApplications batches until a Complete status. It should keep only User apps that carry a
 * CFBundleIdentifier, and only the first entry for each identifier, in arrival order. The Device
 * collection keeps these tests from running alongside others that share the device folder
 * variable.
 */
using System.Collections.Generic;
using Xunit;

namespace DeviceConnector.Tests
{
    [Collection("Device")]
    public class AppInstallProxyServiceTests
    {
        private const string Service = "com.apple.mobile.installation_proxy";

        /// <summary>
        /// A null id leaves out CFBundleIdentifier; the test uses this for an app the service must
        /// skip.
        /// </summary>
        private static Dictionary<string, object> App(string type, string id, string name)
        {
            Dictionary<string, object> app = new Dictionary<string, object>();
            app.Add("ApplicationType", type);
            if (id != null)
            {
                app.Add("CFBundleIdentifier", id);
            }
            app.Add("CFBundleName", name);
            return app;
        }

        /// <summary>
        /// Wraps the apps as one reply: the apps go in CurrentList, with Status
        /// BrowsingApplications.
        /// </summary>
        private static Dictionary<string, object> Batch(params object[] apps)
        {
            Dictionary<string, object> batch = new Dictionary<string, object>();
            batch.Add("CurrentList", new List<object>(apps));
            batch.Add("Status", "BrowsingApplications");
            return batch;
        }

        [Fact]
        public void ListsTheUserApps()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                Dictionary<string, object> complete = new Dictionary<string, object>();
                complete.Add("Status", "Complete");
                // Three replies in order. The first batch holds a System app and a User app
                // without an identifier, both of which must be dropped. The second batch repeats
                // com.example.notes under another name. The last reply closes the listing with
                // Complete.
                device.WriteReplies(Service,
                    Batch(App("User", "com.example.notes", "Notes"), App("System", "com.apple.mobilesafari", "Safari"), App("User", null, "NoId")),
                    Batch(App("User", "com.example.maps", "Maps"), App("User", "com.example.notes", "Notes again")),
                    complete);

                AppInstallProxyService service = new AppInstallProxyService(new iPhone());
                Assert.True(service.AppInstallProxyStatus);
                Dictionary<string, object> apps = service.GetAppDetailInfo();

                // Notes comes from batch one and Maps from batch two. Safari, NoId and the
                // repeated Notes are dropped, and the first Notes entry wins.
                Assert.Equal(new string[] { "com.example.notes", "com.example.maps" }, new List<string>(apps.Keys).ToArray());
                Assert.Equal("Notes", ((Dictionary<string, object>)apps["com.example.notes"])["CFBundleName"]);

                List<object> sent = device.Sent(Service);
                Assert.Single(sent);
                Dictionary<string, object> browse = (Dictionary<string, object>)sent[0];
                Assert.Equal("Browse", browse["Command"]);
                List<object> attributes = (List<object>)((Dictionary<string, object>)browse["ClientOptions"])["ReturnAttributes"];
                // The Browse command asks for twelve attributes, including the two that the filter
                // needs.
                Assert.Equal(12, attributes.Count);
                Assert.Contains("ApplicationType", attributes);
                Assert.Contains("CFBundleIdentifier", attributes);

                // Once the replies are used up, a second call yields null.
                Assert.Null(service.GetAppDetailInfo());
                Assert.True(service.StopAppInstallProxyService());
            }
        }

        [Fact]
        public void ReplyLargerThanOneReceiveIsReadWhole()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                // A 40,000-character name makes this reply larger than a single receive, so the
                // service must keep reading until it has the whole message.
                device.WriteReplies(Service, Batch(App("User", "com.example.long", new string('x', 40000))));

                Dictionary<string, object> apps = new AppInstallProxyService(new iPhone()).GetAppDetailInfo();
                Assert.Equal(new string[] { "com.example.long" }, new List<string>(apps.Keys).ToArray());
            }
        }

        [Fact]
        public void DeviceWithoutTheServiceIsNotConnected()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                // No replies were written for the service, so AppInstallProxyStatus is false and
                // stopping also reports false.
                AppInstallProxyService service = new AppInstallProxyService(new iPhone());
                Assert.False(service.AppInstallProxyStatus);
                Assert.False(service.StopAppInstallProxyService());
            }
        }
    }
}
