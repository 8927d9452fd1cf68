/*
 * Unit tests for helpers that need no device: big-endian conversion, the library's Queue,
 * exception message IDs and parameters, and the FirewireId derived from a UUID.
 */
using System;
using DeviceConnector.Applications;
using DeviceConnector.Exceptions;
using Xunit;

namespace DeviceConnector.Tests
{
    public class BasicTypesTests
    {
        [Fact]
        public void BigEndianBitConverterReadsNetworkOrder()
        {
            // Bytes 1 to 4 are 00 00 01 2C, which is 0x12C = 300 in big-endian order. Bytes 3 and
            // 4 alone (01 2C) give 300 as a short, and bytes 0 and 1 (FF 00) give 0xFF00.
            byte[] bytes = new byte[] { 0xFF, 0x00, 0x00, 0x01, 0x2C };
            Assert.Equal(300, BigEndianBitConverter.ToInt32(bytes, 1));
            Assert.Equal((uint)300, BigEndianBitConverter.ToUInt32(bytes, 1));
            Assert.Equal((short)300, BigEndianBitConverter.ToInt16(bytes, 3));
            Assert.Equal((ushort)0xFF00, BigEndianBitConverter.ToUInt16(bytes, 0));
            Assert.Equal(300L, BigEndianBitConverter.ToInt64(new byte[] { 0, 0, 0, 0, 0, 0, 0x01, 0x2C }, 0));

            // ReverseBytes(bytes, 2, 3) takes 00 01 2C and returns it reversed in a new array; the
            // next assert shows that the source array is unchanged.
            Assert.Equal(new byte[] { 0x2C, 0x01, 0x00 }, BigEndianBitConverter.ReverseBytes(bytes, 2, 3));
            Assert.Equal(new byte[] { 0xFF, 0x00, 0x00, 0x01, 0x2C }, bytes);
        }

        [Fact]
        public void QueueIsFirstInFirstOut()
        {
            // The library's Queue uses EnQueue and DeQueue, and it dequeues null when empty
            // instead of throwing.
            Queue<string> queue = new Queue<string>();
            queue.EnQueue("a");
            queue.EnQueue("b");
            Assert.Equal(2, queue.Length);
            Assert.Equal("a", queue.DeQueue());
            Assert.Equal("b", queue.DeQueue());
            Assert.Null(queue.DeQueue());
            Assert.Equal(0, queue.Length);

            // After the queue has been emptied, refilling it still gives first-in-first-out order
            // and a correct Length.
            queue.EnQueue("c");
            queue.EnQueue("d");
            Assert.Equal("c", queue.DeQueue());
            Assert.Equal(1, queue.Length);
        }

        [Fact]
        public void ExceptionsCarryMessageIdAndParameters()
        {
            // The specific exceptions carry a fixed MessageId and an empty MsgParas.
            BaseIDeviceConnectorException passcode = new iDeviceNeedInputPasscodeException();
            Assert.Equal("Message_Ex_NeedInputPasscode", passcode.MessageId);
            Assert.Empty(passcode.MsgParas);
            Assert.Equal("NewtestiPhone_MaxTips", new DownloadNewtestiTunesException().MessageId);

            Exception inner = new InvalidOperationException();
            // The general constructor takes the inner exception, the message id and any number of
            // message parameters; Message stays fixed text whatever the id.
            BaseIDeviceConnectorException wrapped = new BaseIDeviceConnectorException(inner, "Message_Id", "a", "b");
            Assert.Equal("Message_Id", wrapped.MessageId);
            Assert.Equal(new string[] { "a", "b" }, wrapped.MsgParas);
            Assert.Equal("BaseDeviceConnectorException", wrapped.Message);
            Assert.Same(inner, wrapped.InnerException);
        }

        [Fact]
        public void FirewireIdIsTheUuidsFirstSixteenCharactersInUpperCase()
        {
            // Example: a 40-character UUID gives its first sixteen characters in upper case,
            // 0123456789ABCDEF.
            iPhoneBaseInfo info = new iPhoneBaseInfo();
            info.DeviceUuid = "0123456789abcdef0123456789abcdef01234567";
            Assert.Equal("0123456789ABCDEF", info.FirewireId);

            // A shorter or unset UUID gives what there is.
            info.DeviceUuid = "0123456789abcde";
            Assert.Equal("0123456789ABCDE", info.FirewireId);
            Assert.Equal("", new iPhoneBaseInfo().FirewireId);
        }
    }
}
