/*
 * Opens the device's installation proxy service and lists the user-installed apps on it. The
 * constructor connects to the device, starts a session, starts the service and creates a service
 * connection whose handle goes into socket_fd, recording success in AppInstallProxyStatus.
 * GetAppDetailInfo sends a Browse command as an XML property list through SendXMLReques and reads
 * replies with ReadXMLReply until it gets a null reply or a Complete status. Each CurrentList is
 * passed to FilterSystemAppsInfo, which keeps only User apps keyed by bundle identifier.
 * StopAppInstallProxyService invalidates the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace DeviceConnector
{
    public class AppInstallProxyService:BaseService 
    {
        /// <summary>
        /// True only when the device connect, session start, service start and connection create
        /// all succeeded and a non-zero handle came back. StopAppInstallProxyService does nothing
        /// while this is false.
        /// </summary>
        private bool _appInstallProxyStatus = false;

        public bool AppInstallProxyStatus
        {
            get { return _appInstallProxyStatus; }
            set { _appInstallProxyStatus = value; }
        }

        /// <summary>
        /// Guards GetAppDetailInfo against a repeat run. While this is true, that method returns
        /// null instead of browsing.
        /// </summary>
        private bool _used = false;

        public bool Used
        {
            get { return _used; }
            set { _used = value; }
        }
        


        /// <summary>
        /// The request plist is a field reused across calls, so GetAppDetailInfo must clear it
        /// first; adding ClientOptions or Command a second time would throw.
        /// </summary>
        Dictionary <string, object> message = new Dictionary<string, object>();
        private IntPtr _service = IntPtr.Zero;
        
        public AppInstallProxyService(iPhone idevice)
        {
            IntPtr device = idevice.DeviceHandle;

            // Each device API call returns 0 on success. A failure anywhere in the chain leaves
            // the status false.
            if (AppleMobileDeviceAPI.AMDeviceConnect(device) == 0)
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(device) == 0)
                {
                    if (AppleMobileDeviceAPI.AMDeviceStartService(device,"com.apple.mobile.installation_proxy",ref _service,IntPtr.Zero) == 0)
                    {
                        // The connection handle is kept as an integer in socket_fd, and zero is
                        // treated as no connection.
                        socket_fd = AppleMobileDeviceAPI.AMDServiceConnectionCreate(_service,IntPtr.Zero,IntPtr.Zero);
                        if (socket_fd != 0)
                        {
                            AppInstallProxyStatus = true;
                        }
                        else
                        {
                            AppInstallProxyStatus = false;
                        }
                    }
                    // The session is stopped and the device disconnected once the service step has
                    // been tried, whether or not the connection was created.
                    AppleMobileDeviceAPI.AMDeviceStopSession(device);
                    Used = false;
                }
                else
                {
                    AppInstallProxyStatus = false;
                }
                AppleMobileDeviceAPI.AMDeviceDisconnect(device);
            }
            else
            {
                AppInstallProxyStatus = false;
            }
        }

        public bool StopAppInstallProxyService()
        {
            if (AppInstallProxyStatus)
            {
                // The stored integer handle is wrapped back into an IntPtr. A zero result from the
                // invalidate call counts as success.
                if (AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(socket_fd)) == 0)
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
                return false;
            }
        }

        public Dictionary<string, object> GetAppDetailInfo()
        {
            Dictionary<string, object> appsInfoDictionary = new Dictionary<string, object>(); 
            // The first call claims the instance by setting Used. Any later call returns null
            // until something clears Used through its public setter.
            if (Used)
            {
                return null;
            }
            else
            {
                Used = true;
            }
            
            if (message.Count>0)
            {
                message.Clear();
            }

            // These names limit which attributes each app entry in the reply carries.
            // FilterSystemAppsInfo depends on ApplicationType and CFBundleIdentifier being among
            // them.
            List<Object> returnAttributesArray = new List<object>();
            returnAttributesArray.Add("CFBundleIdentifier");
            returnAttributesArray.Add("ApplicationType");
            returnAttributesArray.Add("CFBundleName");
            returnAttributesArray.Add("CFBundleDisplayName");
            returnAttributesArray.Add("CFBundleExecutable");
            returnAttributesArray.Add("CFBundleVersion");
            returnAttributesArray.Add("CFBundleShortVersionString");
            returnAttributesArray.Add("Path");
            returnAttributesArray.Add("MinimumOSVersion");
            returnAttributesArray.Add("UIDeviceFamily");
            returnAttributesArray.Add("DynamicDiskUsage");
            returnAttributesArray.Add("StaticDiskUsage");

            Dictionary<string, object> returnAttributesDict = new Dictionary<string, object>();
            returnAttributesDict.Add("ReturnAttributes", returnAttributesArray);
            message.Add("ClientOptions", returnAttributesDict);
            message.Add("Command", "Browse");

            string b = "";
            try
            {
                // If serialization throws, b stays empty, nothing is sent, and the caller gets an
                // empty dictionary.
                b = PListReadWrite.writeXml(message);
            }
            catch (System.Exception ErrorMsg)
            {
                Debug.WriteLine(string.Format("StackTrace:{0}---Message:{1}", ErrorMsg.StackTrace, ErrorMsg.Message));
                b = "";
            }

            if (!string.IsNullOrEmpty(b)&& SendXMLReques(b))
            {
                // Replies arrive in batches. The loop ends only on a null reply or a Status of
                // Complete compared in any case, so a reply with neither keeps it reading.
                while (true)
                {
                    byte[] response=ReadXMLReply();
                    if (response == null)
                    {
                        break;
                    }
                    // This is a direct cast, so a reply whose top level is not a dictionary throws
                    // instead of being skipped.
                    Dictionary<string,object> response_dict=(Dictionary<string,object>)PListReadWrite.readPlist(response);
                    if (response_dict!=null)
                    {
                        if (response_dict.Count>0)
                        {
                            //获取安装状态
                            string InstallStatus="";
                            if (response_dict.ContainsKey("Status"))
                            {
                                InstallStatus = response_dict["Status"] != null ? response_dict["Status"].ToString() : "";
                            }
                            //如果读取已经完成，则退出
                            if (!string.IsNullOrEmpty(InstallStatus)&&InstallStatus.ToLower()=="complete")
                            {
                                break;
                            }
                            
                            if (response_dict.ContainsKey("CurrentList"))
                            {
                                List<object> temp_CurrentList=(List<object>)response_dict["CurrentList"];
                                FilterSystemAppsInfo(temp_CurrentList, appsInfoDictionary);
                            }
                        }
                    }
                }
            }
            // The result is empty when nothing could be sent or no User apps were reported.
            return appsInfoDictionary;
        }


        //过滤系统应用
        private void FilterSystemAppsInfo(List<object> AppList, Dictionary<string, object> appsInfoDict)
        {
            // Keeps only entries whose ApplicationType is User in any letter case and stores the
            // whole entry dictionary under its bundle identifier. Entries that are not
            // dictionaries, have no identifier, or repeat one already stored are skipped. For
            // example, if two batches both list the same identifier, only the entry from the
            // earlier batch is kept.
            if (AppList != null && AppList.Count > 0)
            {
                
                foreach (var item in AppList)
                {
                    Dictionary<string, object> item_dict = item as Dictionary<string, object>;

                    if (item_dict != null && item_dict.Count > 0)
                    {
                        if (item_dict.ContainsKey("ApplicationType"))
                        {
                            string app_type = item_dict["ApplicationType"]!=null?item_dict["ApplicationType"].ToString():"";
                            if (!string.IsNullOrEmpty(app_type) && app_type.ToLower() == "user")
                            {
                                string _ID = "";
                                if (item_dict.ContainsKey("CFBundleIdentifier"))
                                {
                                    _ID = item_dict["CFBundleIdentifier"] != null ? item_dict["CFBundleIdentifier"].ToString() : "";
                                }
                                if (!string.IsNullOrEmpty(_ID)&&!appsInfoDict.ContainsKey(_ID))
                                {
                                    appsInfoDict.Add(_ID, item_dict);
                                }
                            }
                        }
                    }
                }
            }
        }



    }
}
