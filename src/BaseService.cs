/*
 * Frames XML messages over a device service connection: each message goes out as a 4-byte
 * big-endian length followed by its UTF-8 bytes, and each reply is read back the same way, header
 * first and then the body. SendXMLReques and ReadXMLReply both call the AppleMobileDeviceAPI send
 * and receive functions on the shared socket_fd handle, so a derived service sets that handle and
 * then pairs a send with a read. BigEndianBitConverter handles the header's byte order in both
 * directions.
 */
using System;
using System.Text;

namespace DeviceConnector
{
    public class BaseService
    {
        /// <summary>
        /// Connection handle passed to every send and receive below; it starts at 0 and nothing in
        /// this class assigns it.
        /// </summary>
        protected int socket_fd = 0;
        /// <summary>
        /// Returns true only when both the 4-byte header and the whole body are reported as sent in
        /// full; if the header falls short, the body is never sent.
        /// </summary>
        protected bool SendXMLReques(String message)
        {
            bool sucessfull = false;
            byte[] requesBytes = Encoding.UTF8.GetBytes(message);
            int requesLenth = requesBytes.Length;
            byte[] lenth = BitConverter.GetBytes(requesLenth);

            // BitConverter yields host order, and the unconditional reverse makes it big-endian on
            // a little-endian host: a 300-byte message has length bytes 2C 01 00 00, which are
            // sent as 00 00 01 2C.
            lenth = BigEndianBitConverter.ReverseBytes(lenth, 0, 4);

            long bytesReceived = AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, lenth, 4);
            if (bytesReceived == 4)
            {
                long reuslt = AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, requesBytes, requesBytes.Length);

                if (reuslt == requesLenth)
                {
                    sucessfull = true;
                }
                else
                {
                    sucessfull = false;
                }
            }
            else
            {
                sucessfull = false;
            }


            return sucessfull;
        }

        /// <summary>
        /// Returns the body, or null when the header can't be read in full, when the announced
        /// length is zero or negative, or when the body stops before that many bytes arrive.
        /// </summary>
        protected byte[] ReadXMLReply()
        {
            byte[] replyResult = null;

            byte[] resultByteCount = new byte[4];

            long bytesReceived = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, resultByteCount, 4);
            
            if (bytesReceived != 4)
            {
                return replyResult;
            }

            // Read as big-endian, which matches the header SendXMLReques writes.
            int plistReplyLength = BigEndianBitConverter.ToInt32(resultByteCount, 0);

            int havingReceivedByteCount = 0;
            if (plistReplyLength > 0)
            {
                replyResult = new byte[plistReplyLength];
                // A long reply comes over several receives; a receive of zero or less ends it short.
                byte[] part = new byte[plistReplyLength];
                while (havingReceivedByteCount < plistReplyLength)
                {
                    // Each receive asks only for the bytes still missing and writes them at the
                    // start of part, so the copy below moves them to the running offset in
                    // replyResult.
                    int partLength = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, part, plistReplyLength - havingReceivedByteCount);
                    if (partLength <= 0)
                    {
                        break;
                    }
                    Array.Copy(part, 0, replyResult, havingReceivedByteCount, partLength);
                    havingReceivedByteCount += partLength;
                }
            }

            if (havingReceivedByteCount == plistReplyLength)
            {
                return replyResult;
            }

            return null;
        }
    }

    /// <summary>
    /// Reads integers stored most-significant byte first. On a little-endian host the slice is
    /// reversed into a new array before BitConverter reads it, so the caller's array is never
    /// changed.
    /// </summary>
    public static class BigEndianBitConverter
    {
        public static Int16 ToInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            else
            {
                return BitConverter.ToInt16(value, startIndex);
            }
        }

        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            else
            {
                return BitConverter.ToUInt16(value, startIndex);
            }
        }

        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
            }
            else
            {
                return BitConverter.ToInt32(value, startIndex);
            }
        }

        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt32(ReverseBytes(value, startIndex, 4), 0);
            }
            else
            {
                return BitConverter.ToUInt32(value, startIndex);
            }
        }

        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt64(ReverseBytes(value, startIndex, 8), 0);
            }
            else
            {
                return BitConverter.ToInt64(value, startIndex);
            }
        }

        /// <summary>
        /// Copies count bytes starting at offset into a new array in reverse order: for {1,2,3,4},
        /// offset 1 and count 2, it returns {3,2}. A range past the end of the input throws.
        /// </summary>
        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCount = count;
            byte[] reverse = new byte[count];
            for (int i = offset; i < offset + count; i++)
            {
                reverse[--highCount] = inArray[i];
            } 

            return reverse;
        }
    }
}
