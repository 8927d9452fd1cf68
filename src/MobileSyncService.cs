/*
 * Runs a mobilesync service session with one device and exchanges property-list messages over it.
 * InitSyncService must come first to copy the device handle. StartMobileSyncService then connects,
 * pairs if needed, starts a device session and opens the service connection kept in socket_fd,
 * reporting success through MobileSyncStatus. The session methods each send a fixed series of XML
 * plists, each framed by SendXMLReques as a 4-byte big-endian length plus UTF-8 text, and read
 * replies through ReadXMLReply, parsed by SendMessageGetReply. EndSessionWidthDomain sends the
 * closing messages, and StopMobileSyncService releases the connection, stops the session and
 * disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsBag.SysLog;

namespace DeviceConnector
{
    /// <summary>
    /// 同步服务
    /// </summary>
    public class MobileSyncService
    {
        #region 属性

        /// <summary>
        /// 同步连接状态
        /// </summary>
        public bool MobileSyncStatus
        {
            get
            {
                return _mobileSyncStatus;
            }
            set
            {
                _mobileSyncStatus = value;
            }
        }

        /// <summary>
        /// Only StartQuerySessionWithDomain sets this, to the XML of the acknowledge message it
        /// sent last, not to any reply.
        /// </summary>
        public string SendMsg
        {
            get;
            set;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// The handle is copied at call time, so a later change to iphone.DeviceHandle is not seen
        /// until this is called again.
        /// </summary>
        public void InitSyncService(iPhone iphone)
        {
            this._iphone = iphone;
            this.deviceHanlde = iphone.DeviceHandle;
        }

        /// <summary>
        ///  开启同步服务
        /// </summary>
        public void StartMobileSyncService()
        {
            //判断连接状态
            if (AppleMobileDeviceAPI.AMDeviceConnect(deviceHanlde) != 0)
            {
                // A failed connect is reported only through MobileSyncStatus and the log; nothing
                // is thrown, so callers must check the status.
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                LogMessager.WriteInfo("device connect failed.");
                MobileSyncStatus = false;
                return;
            }

            //验证配对状态
            if (AppleMobileDeviceAPI.AMDeviceIsPaired(deviceHanlde) != 1)
            {
                // Pairing is attempted only when AMDeviceIsPaired returns something other than 1.
                if (AppleMobileDeviceAPI.AMDevicePair(deviceHanlde) != 0)
                {
                    AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                    MobileSyncStatus = false;
                    return;
                }
            }
            // Validation runs even right after a fresh pair; a failed validation gets one more
            // pair attempt before giving up.
            if (AppleMobileDeviceAPI.AMDeviceValidatePairing(deviceHanlde) != 0)
            {
                if (AppleMobileDeviceAPI.AMDevicePair(deviceHanlde) != 0)
                {
                    AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                    MobileSyncStatus = false;
                    return;
                }
            }

            //开启设备端会话连接
            if (AppleMobileDeviceAPI.AMDeviceStartSession(deviceHanlde) != 0)
            {
                // The session is stopped even though starting it failed, then the device is
                // disconnected, matching the cleanup of the earlier failures.
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                LogMessager.WriteInfo("device start session failed.");
                MobileSyncStatus = false;
                return;
            }


            //开启同步服务
            IntPtr service = IntPtr.Zero;
            // On success the device stays connected with its session open; both are closed only by
            // StopMobileSyncService.
            if (AppleMobileDeviceAPI.AMDeviceStartService(deviceHanlde, "com.apple.mobilesync", ref service, IntPtr.Zero) == 0)
            {
                // The connection value is stored as an int in socket_fd, where 0 means no
                // connection, and every send and receive uses it.
                socket_fd = AppleMobileDeviceAPI.AMDServiceConnectionCreate(service, IntPtr.Zero, IntPtr.Zero);
                if (socket_fd != 0)
                {
                    MobileSyncStatus = true;
                }
                else
                {
                    MobileSyncStatus = false;
                }

            }
            else
            {
                MobileSyncStatus = false;
            }
        }

        /// <summary>
        /// 停止同步服务
        /// </summary>
        public bool StopMobileSyncService()
        {
            // With the status set, this invalidates the connection, releases it, stops the session
            // and disconnects, and returns true only when the invalidation returned 0.
            if (MobileSyncStatus)
            {
                // Invalidation is given the connection wrapped in an IntPtr, while the other calls
                // in this class pass socket_fd as an int.
                int result = AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(socket_fd));

                if (socket_fd != 0)
                {
                    AppleMobileDeviceAPI.CFRelease(socket_fd);
                    // Zeroing socket_fd means a second call finds nothing left to release.
                    socket_fd = 0;
                }

                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                
                MobileSyncStatus = false;

                // The result reflects only the invalidation; stopping the session and
                // disconnecting are not checked.
                if (result == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                MobileSyncStatus = false;
                // If the status was set to false while a connection value remains, that value is
                // still released here; this branch always returns false.
                if (socket_fd != 0)
                {
                    AppleMobileDeviceAPI.CFRelease(socket_fd);
                    socket_fd = 0;
                }

                return false;
            }

        }

        #endregion


        #region 发送数据包
        /// <summary>
        /// Returns null when the send fails or no reply is wanted; otherwise it returns whatever
        /// ReadXMLReply produced, which is itself null when the length header cannot be read.
        /// </summary>
        public byte[] SendReciveMessage(string message, bool waitingReply)
        {
            byte[] returnObject = null;
            //发送请求包
            if (SendXMLReques(message))
            {
                if (waitingReply)
                    returnObject = ReadXMLReply();
            }
            return returnObject;
        }


        /// <summary>
        /// Runs four request and reply steps and returns null as soon as any reply is missing or
        /// fails to parse; the value returned is the parsed reply to the acknowledge in step four.
        /// </summary>
        public List<object> StartQuerySessionWithDomain(string domainName)
        {
            string messages = "";
            //第一步
            messages = PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            List<object> tmpReply = SendMessageGetReply(messages, true);

            if (tmpReply == null)
            {
                return null;
            }
            //第二步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageSyncDataClassWithDevice", domainName, "---", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            tmpReply = SendMessageGetReply(messages, true);

            if (tmpReply == null)
            {
                return null;
            }

            //第三步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageGetAllRecordsFromDevice", domainName });
            // The reply to the get-all-records request is only checked for null and is then
            // overwritten by the step-four reply.
            tmpReply = SendMessageGetReply(messages, true);

            if (tmpReply == null)
            {
                return null;
            }

            //第四步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageAcknowledgeChangesFromDevice", domainName });
            List<object> cmdOkStatus = SendMessageGetReply(messages, true);

            this.SendMsg = messages;


            return cmdOkStatus;

        }

        /// <summary>
        /// Replies to steps one to three are not checked. Step four resends the acknowledge until a
        /// reply shows it is done, or no reply comes.
        /// </summary>
        public List<object> StartInsertSessionWithDomain(string domainName, string anchor)
        {
            List<object> tmpReply = null;
            string messages = "";
            //第一步
            messages = PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            // Unlike the query session, replies in steps one to three are not checked for null, so
            // a missing reply does not stop the sequence.
            tmpReply = SendMessageGetReply(messages, true);
            //第二步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageSyncDataClassWithDevice", domainName, anchor, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            tmpReply = SendMessageGetReply(messages, true);

            //第三步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            tmpReply = SendMessageGetReply(messages, true);

            //第四步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageAcknowledgeChangesFromDevice", domainName });

            bool bFinished = false;
            while (!bFinished)    //等待设备处理  e.g. : [true, 1, [1, "SDMessageProcessChanges", [false]]]
            {
                // For a reply like [true, 1, [1, "SDMessageProcessChanges", [false]]] the
                // top-level items are true, 1 and a list, so no top-level false is found and the
                // acknowledge is sent again.
                tmpReply = SendMessageGetReply(messages, true);
                if (tmpReply != null)
                {
                    foreach (Object obj in tmpReply)
                    {
                        // The loop exits when a top-level element of the reply is the boolean
                        // false. Nested lists are not searched.
                        if (typeof(bool).IsAssignableFrom(obj.GetType()) && (bool)obj == false)
                        {
                            bFinished = true;
                        }
                    }
                }
                else
                {
                    // No reply (the device is gone or its reply did not parse): stop waiting.
                    bFinished = true;
                }
            }

            //第五步
            messages = PListReadWrite.writeXml(new List<object> { "DLMessagePing", "Preparing to get changes for device" });
            tmpReply = SendMessageGetReply(messages, true);

            // For the contacts domain step six is skipped, so the value returned is the ping
            // reply; for any other domain it is the reply to the repeated get-changes request.
            if (domainName != "com.apple.Contacts")
            {
                // 第六步
                messages = PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
                tmpReply = SendMessageGetReply(messages, true);
            }
            return tmpReply;
        }

        /// <summary>
        /// Sends the same six steps as StartInsertSessionWithDomain except that step six always
        /// runs; every reply is discarded and nothing is returned.
        /// </summary>
        public void StartModifySessionWithDomain(string domainName, string anchor)
        {
            List<object> tmpReply = null;
            string messages = "";
            //第一步
            messages = PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            tmpReply = SendMessageGetReply(messages, true);

            //第二步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageSyncDataClassWithDevice", domainName, anchor, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            tmpReply = SendMessageGetReply(messages, true);

            //第三步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            tmpReply = SendMessageGetReply(messages, true);
            //第四步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageAcknowledgeChangesFromDevice", domainName });

            bool bFinished = false;
            while (!bFinished)    //等待设备处理  e.g. : [true, 1, [1, "SDMessageProcessChanges", [false]]]
            {
                tmpReply = SendMessageGetReply(messages, true);
                if (tmpReply != null)
                {
                    foreach (Object obj in tmpReply)
                    {
                        // The same finishing test as in StartInsertSessionWithDomain: only a
                        // top-level boolean false ends the wait, and a null element in the reply
                        // would throw on GetType.
                        if (typeof(bool).IsAssignableFrom(obj.GetType()) && (bool)obj == false)
                            bFinished = true;
                    }
                }
                else
                {
                    // A missing or unparsable reply ends the wait, so the ping in step five is
                    // still sent.
                    bFinished = true;
                }
            }

            //第五步
            messages = PListReadWrite.writeXml(new List<object> { "DLMessagePing", "Preparing to get changes for device" });
            tmpReply = SendMessageGetReply(messages, true);

            // 第六步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            tmpReply = SendMessageGetReply(messages, true);
        }

        /// <summary>
        /// The message sequence is the same as StartModifySessionWithDomain; only the domain and
        /// anchor supplied by the caller differ.
        /// </summary>
        public void StartDeleteSessionWithDomain(string domainName, string anchor)
        {
            List<object> tmpReply = null;
            string messages = "";
            //第一步
            messages = PListReadWrite.writeXml(new List<object> { "DLMessageVersionExchange", "DLVersionsOk", 100 });
            tmpReply = SendMessageGetReply(messages, true);
            //第二步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageSyncDataClassWithDevice", domainName, anchor, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 106, "___EmptyParameterString___" });
            tmpReply = SendMessageGetReply(messages, true);

            //第三步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            tmpReply = SendMessageGetReply(messages, true);
            //第四步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageAcknowledgeChangesFromDevice", domainName });

            bool bFinished = false;
            while (!bFinished)    //等待设备处理  e.g. : [true, 1, [1, "SDMessageProcessChanges", [false]]]
            {
                tmpReply = SendMessageGetReply(messages, true);
                if (tmpReply != null)
                {
                    foreach (Object obj in tmpReply)
                    {
                        if (typeof(bool).IsAssignableFrom(obj.GetType()) && (bool)obj == false)
                            bFinished = true;
                    }
                }
                else
                {
                    bFinished = true;
                }
            }

            //第五步
            messages = PListReadWrite.writeXml(new List<object> { "DLMessagePing", "Preparing to get changes for device" });
            tmpReply = SendMessageGetReply(messages, true);

            // 第六步
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageGetChangesFromDevice", domainName });
            tmpReply = SendMessageGetReply(messages, true);
        }

        /// <summary>
        /// 结束同步会话
        /// </summary>
        /// <param name="domainName"></param>
        public void EndSessionWidthDomain(string domainName)
        {
            string messages = "";
            // None of these three messages waits for a reply, so any answer the device sends is
            // not read here.
            messages = PListReadWrite.writeXml(new List<object> { "SDMessageFinishSessionOnDevice", domainName });
            SendMessageGetReply(messages, false);

            messages = PListReadWrite.writeXml(new List<object> { "SDMessageDeviceFinishedSession", domainName });
            SendMessageGetReply(messages, false);

            // After this disconnect message the service connection is still open in socket_fd
            // until StopMobileSyncService releases it.
            messages = PListReadWrite.writeXml(new List<object> { "DLMessageDisconnect", "So long and thanks for all the fish" });
            SendMessageGetReply(messages, false);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// The parameter named SendMsg hides the property of the same name inside this method. The
        /// result is null when the send fails, no reply is wanted, the reply is empty, or parsing
        /// fails, and a parsing failure is only logged. A reply whose top level is not a list fails
        /// the cast, is caught and also gives null.
        /// </summary>
        List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            List<object> tmpReply = null;

            byte[] recvBuffer = null;
            recvBuffer = SendReciveMessage(SendMsg, waitingReply);

            if (recvBuffer != null)
            {
                if (recvBuffer.Length > 0)
                {
                    try
                    {
                        tmpReply = (List<object>)PListReadWrite.readPlist(recvBuffer);
                    }
                    catch (Exception err)
                    {
                        LogMessager.WriteInfo("SendMessageGetReply readPlist Exception:" + err.Message);
                        tmpReply = null;
                    }
                }
            }
            return tmpReply;
        }

        /// <summary>
        /// If the top level holds several dictionaries the last one wins; nested lists are not
        /// searched, and null is returned when there is no reply or no dictionary.
        /// </summary>
        Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            Dictionary<string, object> dic = null;
            if (replyMessage != null)
            {
                foreach (Object obj in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(obj.GetType()))
                    {
                        dic = (Dictionary<string, object>)obj;
                    }
                }
            }
            return dic;
        }


        /// <summary>
        /// 发送请求包
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool SendXMLReques(string message)
        {
            // The length counts UTF-8 bytes, not characters. On a little-endian machine a 300-byte
            // message gives 2C 01 00 00, which is reversed to 00 00 01 2C before sending.
            bool state = false;
            byte[] messageByte = System.Text.Encoding.UTF8.GetBytes(message);
            int dwLengthNBO = messageByte.Length;
            byte[] dwLengthNBOByte = BitConverter.GetBytes(dwLengthNBO);
            dwLengthNBOByte = BigEndianBitConverter.ReverseBytes(dwLengthNBOByte, 0, 4);

            // Each send must report its full byte count; a short send makes the whole call return
            // false and nothing is retried.
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, dwLengthNBOByte, 4) == 4)
            {

                if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, messageByte, messageByte.Length) == dwLengthNBO)
                {
                    state = true;
                }
                else
                {
                    state = false;
                }
            }
            else
            {
                state = false;
            }
            return state;
        }

        /// <summary>
        /// 读取iPhone的响应包(不带指定包大小)
        /// </summary>
        /// <returns></returns>
        protected byte[] ReadXMLReply()
        {
            byte[] resultBuffer = null;

            byte[] recvBuffer = new byte[4];
            // Anything other than exactly 4 header bytes returns null without reading further.
            if (AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, recvBuffer, 4) != 4)
            {
                return resultBuffer;
            }

            // The header is big-endian, so it is reversed before conversion: 00 00 01 2C becomes
            // 300.
            int length = BitConverter.ToInt32(ReByte(recvBuffer), 0);

            const int chunkSize = 65536;
            // A zero or negative length returns null rather than an empty array.
            if (length > 0)
            {
                List<byte> nRecvbuffers = new List<byte>();
                int remaining = length;
                // One buffer of at most 65536 bytes is reused for every chunk; a 150000-byte reply
                // whose reads each return in full arrives as 65536, 65536 and 18928 bytes.
                byte[] recvbuffers = new byte[Math.Min(remaining, chunkSize)];
                while (remaining > 0)
                {
                    int toRead = Math.Min(remaining, recvbuffers.Length);
                    int dataLength = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, recvbuffers, toRead);
                    // When a receive returns zero or less, the bytes gathered so far are still
                    // returned, so the result can be shorter than the header said and may then
                    // fail to parse.
                    if (dataLength <= 0)
                    {
                        LogMessager.WriteInfo("------------ReadXMLReply Break------------");
                        break;
                    }
                    // The count is capped at what was requested, so no more bytes are copied than
                    // the buffer was asked to fill.
                    if (dataLength > toRead)
                    {
                        dataLength = toRead;
                    }
                    for (int i = 0; i < dataLength; i++)
                    {
                        nRecvbuffers.Add(recvbuffers[i]);
                    }
                    remaining -= dataLength;
                }
                resultBuffer = nRecvbuffers.ToArray();
                nRecvbuffers.Clear();
            }
            return resultBuffer;
        }

        /// <summary>
        /// Returns a new array with the bytes in reverse order; an empty input gives an empty
        /// output.
        /// </summary>
        private byte[] ReByte(byte[] SourceByte)
        {
            byte[] DestByte = new byte[SourceByte.Length];
            if (SourceByte != null && SourceByte.Length > 0)
            {
                int j = SourceByte.Length - 1;
                for (int i = 0; i < SourceByte.Length; i++)
                {
                    DestByte[i] = SourceByte[j];
                    j--;
                }
            }
            return DestByte;
        }




        #endregion

        #region 字段
        private IntPtr deviceHanlde = IntPtr.Zero;
        IntPtr _service = IntPtr.Zero;

        object sendReques = new object();
        object readReply = new object();

        /// <summary>
        /// Set by InitSyncService along with the device handle.
        /// </summary>
        iPhone _iphone = null;

        /// <summary>
        /// 默认同步服务关闭
        /// </summary>
        protected int socket_fd = 0;

        /// <summary>
        /// Starts false, so StopMobileSyncService on a service that was never started takes the
        /// branch that returns false.
        /// </summary>
        private bool _mobileSyncStatus;

        #endregion
    }
}
