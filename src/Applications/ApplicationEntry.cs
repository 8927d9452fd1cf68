using System;

namespace DeviceConnector.Applications
{
    /// <summary>
    /// ApplicationManager.PraseAppXml sets only AppKey, AppName, Version, MinimumOSVersion and
    /// DTPlatformName. On that path every other property keeps its default, which is null or 0.
    /// </summary>
    public class ApplicationEntry
    {
        /// <summary>
        /// App名称(CFBundleDisplayName/CFBundleName)
        /// </summary>
        public string AppName {get;set;}

        /// <summary>
        /// App在AppStore上面显示的ID
        /// </summary>
        public string AppStoreID { get; set; }

        /// <summary>
        ///App在iOS设备文件系统中的大小
        /// </summary>
        public long AppSize { get; set; }

        /// <summary>
        /// 应用程序在iOS设备中的图片数据
        /// </summary>
        public byte[] AppIcon { get; set; }

        /// <summary>
        /// AppKey
        /// </summary>
        public string AppKey { get;set;}

        /// <summary>
        /// App支持的iOS设备的版本信息(CFBundleShortVersionString)
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// App支持的iOS设备最底版本信息(MinimumOSVersion)
        /// </summary>
        public string MinimumOSVersion { get; set; }

        /// <summary>
        /// App支持的SDK的信息(DTPlatformName)
        /// </summary>
        public string DTPlatformName { get; set; }

        /// <summary>
        /// App在AppStore上面购买的日期
        /// </summary>
        public string PurchaseDate { get; set; }

        /// <summary>
        /// App的发行者信息
        /// </summary>
        public string Copyright { get; set; }
    }
}
