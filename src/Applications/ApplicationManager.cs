/*
 * Turns the application data that an iPhone object returns into a list of ApplicationEntry
 * objects. ParseAppList fetches the raw bytes from the device. PraseAppXml asks the same device to
 * convert them to XML plist data, reads that as a dictionary keyed by application key, and copies
 * selected bundle keys into each entry. Errors are logged rather than thrown. ParseAppList returns
 * null when it has no device or data, or when mapping throws, and it returns an empty list when
 * conversion fails.
 */
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;

namespace DeviceConnector.Applications
{
    public class ApplicationManager
    {
        /// <summary>
        /// This is set only by the constructor. When it is null, ParseAppList returns null without
        /// reading anything.
        /// </summary>
        protected iPhone device = null;

        public ApplicationManager(iPhone idevice)
        {
            device = idevice;
        }


        /// <summary>
        /// 从iOS设备的XML data数据中获取App信息
        /// </summary>
        /// <returns></returns>
        public List<ApplicationEntry> ParseAppList()
        {
            // This stays null unless PraseAppXml completes, so callers must tell null (no device,
            // no data or a mapping error) apart from an empty list.
            List<ApplicationEntry> apps = null;
            if (device!=null)
            {
                byte[] appdata = device.GetApplicationContent();
                if (appdata != null)
                {
                    try
                    {
                        // Exceptions thrown while mapping entries end up here, so one bad value,
                        // such as a null bundle name, throws away the whole list.
                        apps = PraseAppXml(appdata);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }
            return apps;
        }

        /// <summary>
        /// 解析iOS设备中XML data格式的应用程序数据
        /// </summary>
        /// <param name="XmlBytes"></param>
        /// <returns></returns>
        private List<ApplicationEntry> PraseAppXml(byte[] XmlBytes)
        {
            List<ApplicationEntry> applist = new List<ApplicationEntry>();

            //获取XML数据中字典类型的数据content
            Dictionary<string, object> content = null;
            // A conversion or read failure is only logged and leaves content null, so the method
            // then returns an empty list instead of null.
            try
            {
                byte[] xmldata = device.FormatPlistToXMLData(XmlBytes);
                if (xmldata != null && xmldata.Length > 0)
                {
                    // The cast assumes the plist root is a dictionary, and any other root type
                    // throws and is caught below.
                    content = (Dictionary<string, object>)PListReadWrite.readPlist(xmldata);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            if (content != null && content.Count > 0)
            {
                //逐个解析字典类型的数据
                foreach (KeyValuePair<string, object> keyvalue in content)
                {
                    ApplicationEntry appentity = new ApplicationEntry();
                    appentity.AppKey = keyvalue.Key;
                    
                    // Values that are not dictionaries, or that are empty, still produce an entry,
                    // but it carries only AppKey.
                    Dictionary<string, object> appDict = keyvalue.Value as Dictionary<string, object>;
                    if (appDict != null && appDict.Count > 0)
                    {
                        // The display name takes priority over the bundle name, and if neither is
                        // present AppName stays null.
                        if (appDict.ContainsKey("CFBundleDisplayName"))
                        {
                            appentity.AppName = appDict["CFBundleDisplayName"].ToString();
                        }
                        else if (appDict.ContainsKey("CFBundleName"))
                        {
                            appentity.AppName = appDict["CFBundleName"].ToString();
                        }
                        if (appDict.ContainsKey("CFBundleShortVersionString"))
                        {
                            appentity.Version = appDict["CFBundleShortVersionString"].ToString();
                            // A short version that System.Version cannot parse, such as "2.1 beta"
                            // or a single "5", is replaced by CFBundleVersion when present, and
                            // otherwise the text is kept as is.
                            try
                            {
                                //判定CFBundleShortVersionString是否为合法的版本号
                                Version ver = new Version(appentity.Version);
                            }
                            catch
                            {
                                if (appDict.ContainsKey("CFBundleVersion"))
                                {
                                    appentity.Version = appDict["CFBundleVersion"].ToString();
                                }
                            }
                        }
                        else if (appDict.ContainsKey("CFBundleVersion"))
                        {
                            appentity.Version = appDict["CFBundleVersion"].ToString();
                        }
                        if (appDict.ContainsKey("MinimumOSVersion"))
                        {
                            appentity.MinimumOSVersion = appDict["MinimumOSVersion"].ToString();
                        }
                        if (appDict.ContainsKey("DTPlatformName"))
                        {
                            appentity.DTPlatformName = appDict["DTPlatformName"].ToString();
                        }
                    }

                    applist.Add(appentity);
                }
            }

            return applist;
        }
        
    }
}
