using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace DeviceConnector.Tests
{
    /// <summary>
    /// Tests that share the stand-in device (STUB_DEVICE_DIR is one per process) run one at a time.
    /// </summary>
    [CollectionDefinition("Device")]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// A temporary device folder for the stand-in (stubs/MobileDevice.c), named by STUB_DEVICE_DIR
    /// while it lives.
    /// </summary>
    internal class DeviceFolder : IDisposable
    {
        private string _path;

        public DeviceFolder()
        {
            _path = Path.Combine(Path.GetTempPath(), "DeviceConnectorDevice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_path);
            Environment.SetEnvironmentVariable("STUB_DEVICE_DIR", _path);
        }

        /// <summary>
        /// The path of a file in the device folder.
        /// </summary>
        public string File(string name)
        {
            return Path.Combine(_path, name);
        }

        /// <summary>
        /// The replies that the service sends, in order, each written as an XML plist.
        /// </summary>
        public void WriteReplies(string service, params object[] replies)
        {
            Directory.CreateDirectory(File(service));
            for (int i = 0; i < replies.Length; i++)
            {
                System.IO.File.WriteAllText(Path.Combine(File(service), (i + 1) + ".plist"), PListReadWrite.writeXml(replies[i]));
            }
        }

        /// <summary>
        /// The plists sent to the service, read back from their 4-byte big-endian length frames.
        /// </summary>
        public List<object> Sent(string service)
        {
            byte[] sent = System.IO.File.ReadAllBytes(Path.Combine(File(service), "sent"));
            List<object> messages = new List<object>();
            int offset = 0;
            while (offset < sent.Length)
            {
                int length = BigEndianBitConverter.ToInt32(sent, offset);
                byte[] body = new byte[length];
                Array.Copy(sent, offset + 4, body, 0, length);
                messages.Add(PListReadWrite.readPlist(body));
                offset += 4 + length;
            }
            Assert.Equal(sent.Length, offset);
            return messages;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STUB_DEVICE_DIR", null);
            Directory.Delete(_path, true);
        }
    }
}
