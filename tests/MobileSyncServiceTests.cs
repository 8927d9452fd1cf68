/*
 * Tests run MobileSyncService against a DeviceFolder that serves scripted replies for the
 * mobilesync service and records every message sent to it. Each test writes its replies first,
 * calls Start, runs a session, then checks both the reply returned and the commands sent.
 * SentCommands reduces the recorded traffic to each message's first element, and EndsInTime bounds
 * sessions that might keep waiting. The Device collection stops these tests from running in
 * parallel with other tests in that collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace DeviceConnector.Tests
{
    [Collection("Device")]
    public class MobileSyncServiceTests
    {
        /// <summary>
        /// Keys the DeviceFolder traffic: replies are written under it and sent messages are read
        /// back by it.
        /// </summary>
        private const string Service = "com.apple.mobilesync";

        /// <summary>
        /// Builds a plist array message; nesting Reply calls gives nested arrays, as in the insert
        /// test.
        /// </summary>
        private static List<object> Reply(params object[] items)
        {
            return new List<object>(items);
        }

        private static MobileSyncService Start()
        {
            // Initializes the service on a new iPhone and then starts it; every test calls this
            // only after writing its replies.
            MobileSyncService sync = new MobileSyncService();
            sync.InitSyncService(new iPhone());
            sync.StartMobileSyncService();
            return sync;
        }

        /// <summary>
        /// The first element of each message sent, in order.
        /// </summary>
        private static List<object> SentCommands(DeviceFolder device)
        {
            List<object> commands = new List<object>();
            foreach (object message in device.Sent(Service))
            {
                // Every recorded message is cast to a list, so a sent message that is not a plist
                // array would make this throw.
                commands.Add(((List<object>)message)[0]);
            }
            return commands;
        }

        [Fact]
        public void QuerySessionReturnsTheAcknowledgeReply()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                device.WriteReplies(Service,
                    Reply("DLMessageVersionExchange", "DLVersionsOk", 100),
                    Reply("SDMessageSyncDataClassWithDevice", "com.apple.Contacts", "---"),
                    Reply("SDMessageProcessChanges", "com.apple.Contacts"),
                    Reply("SDMessageDeviceReadyToReceiveChanges", "done"));

                MobileSyncService sync = Start();
                Assert.True(sync.MobileSyncStatus);
                // The session reads four scripted replies and returns the last one it read, the
                // ready-to-receive reply.
                List<object> reply = sync.StartQuerySessionWithDomain("com.apple.Contacts");

                Assert.Equal(new object[] { "SDMessageDeviceReadyToReceiveChanges", "done" }, reply.ToArray());
                // The session sends four messages: it answers the version exchange, names the data
                // class, asks for all records and then acknowledges.
                Assert.Equal(new object[] { "DLMessageVersionExchange", "SDMessageSyncDataClassWithDevice", "SDMessageGetAllRecordsFromDevice", "SDMessageAcknowledgeChangesFromDevice" }, SentCommands(device).ToArray());
                // After the session, SendMsg still holds the text of the acknowledge message.
                Assert.Contains("SDMessageAcknowledgeChangesFromDevice", sync.SendMsg);

                Assert.True(sync.StopMobileSyncService());
                Assert.False(sync.MobileSyncStatus);
            }
        }

        [Fact]
        public void QuerySessionStopsOnAMissingReply()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                device.WriteReplies(Service, Reply("DLMessageVersionExchange", "DLVersionsOk", 100));

                MobileSyncService sync = Start();
                // Only the version-exchange reply exists, so after two sends the session finds no
                // reply and returns null instead of going on.
                Assert.Null(sync.StartQuerySessionWithDomain("com.apple.Contacts"));
                Assert.Equal(2, device.Sent(Service).Count);
            }
        }

        [Fact]
        public void InsertSessionAcknowledgesUntilTheDeviceIsDone()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                // Seven replies are scripted and seven messages are sent; the fourth and fifth
                // replies each draw an acknowledge before the ping.
                device.WriteReplies(Service,
                    Reply("DLMessageVersionExchange"),
                    Reply("SDMessageSyncDataClassWithDevice"),
                    Reply("SDMessageProcessChanges"),
                    Reply(true, 1, Reply(1, "SDMessageProcessChanges", Reply(false))),
                    Reply(false, "acknowledged"),
                    Reply("DLMessagePing", "pong"),
                    Reply("SDMessageProcessChanges", "changes"));

                MobileSyncService sync = Start();
                List<object> reply = sync.StartInsertSessionWithDomain("com.apple.Calendars", "anchor");
                Assert.Equal(new object[] { "SDMessageProcessChanges", "changes" }, reply.ToArray());
                // For Calendars the session goes on after the ping with another request for
                // changes and returns the final ProcessChanges reply.
                Assert.Equal(new object[] { "DLMessageVersionExchange", "SDMessageSyncDataClassWithDevice", "SDMessageGetChangesFromDevice", "SDMessageAcknowledgeChangesFromDevice", "SDMessageAcknowledgeChangesFromDevice", "DLMessagePing", "SDMessageGetChangesFromDevice" }, SentCommands(device).ToArray());
                // The second message sent, which names the data class, carries the anchor at index
                // 2.
                Assert.Equal("anchor", ((List<object>)device.Sent(Service)[1])[2]);
                sync.StopMobileSyncService();

                // Contacts ends with the ping.
                sync = Start();
                // For Contacts the session returns the ping reply and sends six messages, so no
                // request for changes follows the ping.
                reply = sync.StartInsertSessionWithDomain("com.apple.Contacts", "anchor");
                Assert.Equal(new object[] { "DLMessagePing", "pong" }, reply.ToArray());
                Assert.Equal(6, device.Sent(Service).Count);
            }
        }

        /// <summary>
        /// Runs a session on its own thread; false when it has not ended within ten seconds.
        /// </summary>
        private static bool EndsInTime(ThreadStart session)
        {
            Thread thread = new Thread(session);
            // A background thread does not keep the test process alive if the session never
            // returns.
            thread.IsBackground = true;
            thread.Start();
            // Join returns false if the thread is still running after 10000 ms.
            return thread.Join(10000);
        }

        [Fact]
        public void SessionsStopWaitingWhenTheDeviceStopsReplying()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                // The last reply is not done, so the replies run out while the session is still
                // waiting for more.
                device.WriteReplies(Service, Reply("DLMessageVersionExchange"), Reply("SDMessageSyncDataClassWithDevice"), Reply("SDMessageProcessChanges"), Reply(true, "processing"));

                MobileSyncService sync = Start();
                // Starting with a non-null list lets Assert.Null show that the session itself
                // returned null.
                List<object> reply = new List<object>();
                Assert.True(EndsInTime(delegate { reply = sync.StartInsertSessionWithDomain("com.apple.Calendars", "anchor"); }));
                Assert.Null(reply);
                // The acknowledge goes again after the reply that is not done, and not after no reply.
                Assert.Equal(7, device.Sent(Service).Count);
                sync.StopMobileSyncService();

                MobileSyncService modify = Start();
                // Modify and delete sessions are only checked to end within the time limit.
                Assert.True(EndsInTime(delegate { modify.StartModifySessionWithDomain("com.apple.Calendars", "anchor"); }));
                modify.StopMobileSyncService();

                MobileSyncService delete = Start();
                Assert.True(EndsInTime(delegate { delete.StartDeleteSessionWithDomain("com.apple.Calendars", "anchor"); }));
            }
        }

        [Fact]
        public void EndSessionSendsWithoutReading()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                device.WriteReplies(Service, Reply("first"));

                MobileSyncService sync = Start();
                // Sends three closing messages without consuming a scripted reply, as the next
                // call shows.
                sync.EndSessionWidthDomain("com.apple.Contacts");
                Assert.Equal(new object[] { "SDMessageFinishSessionOnDevice", "SDMessageDeviceFinishedSession", "DLMessageDisconnect" }, SentCommands(device).ToArray());

                // With true the call returns the reply bytes, which here are the still-unread
                // first reply.
                byte[] reply = sync.SendReciveMessage(PListReadWrite.writeXml(Reply("next")), true);
                Assert.Equal(new object[] { "first" }, ((List<object>)PListReadWrite.readPlist(reply)).ToArray());
            }
        }

        [Fact]
        public void ReplyOver64KiBIsReadWhole()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                // 150000 characters make the reply file larger than 64 KiB (65536 bytes).
                device.WriteReplies(Service, Reply(new string('x', 150000)));

                MobileSyncService sync = Start();
                byte[] reply = sync.SendReciveMessage(PListReadWrite.writeXml(Reply("query")), true);
                // Replies are stored as numbered plist files under the service folder, starting
                // with 1.plist, and the reply must match that file byte for byte.
                Assert.Equal(File.ReadAllBytes(device.File(Path.Combine(Service, "1.plist"))), reply);
            }
        }

        [Fact]
        public void DeviceWithoutMobileSyncIsNotConnected()
        {
            using (DeviceFolder device = new DeviceFolder())
            {
                // With no replies written for the service, the connection reports false and Stop
                // returns false as well.
                MobileSyncService sync = Start();
                Assert.False(sync.MobileSyncStatus);
                Assert.False(sync.StopMobileSyncService());
            }
        }
    }
}
