/*
 * Holds the descriptive and storage details of one connected phone as settable properties over
 * private fields. String fields start as empty strings and numeric ones as zero, so an instance
 * reads that way until a setter assigns something else. FirewireId is the only computed member and
 * is derived from DeviceUuid on each read.
 */
using System;

namespace DeviceConnector
{
    /// <summary>
    /// The setters do no checking and accept any value, null included; if DeviceUuid is set to
    /// null, reading FirewireId throws because Substring is called on it.
    /// </summary>
    public class iPhoneBaseInfo
    {
        #region 属性
        public string AppleId
        {
            get { return _appleId; }
            set { _appleId = value; }
        }
        /// <summary>
        /// FirewireId has no setter or field of its own, so a change to DeviceUuid shows up in the
        /// next read.
        /// </summary>
        public string FirewireId
        {
            get
            {
                // A 40-character UUID yields its first 16 characters in upper case; a shorter or
                // unset one yields all it has.
                return this.DeviceUuid.Substring(0, Math.Min(16, this.DeviceUuid.Length)).ToUpper();
            }
        }
        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }
        public string DeviceClass
        {
            get { return _deviceClass; }
            set { _deviceClass = value; }
        }
        public string ProductType
        {
            get { return _productType; }
            set { _productType = value; }
        }
        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }
        public string DeviceUuid
        {
            get { return _deviceUuid; }
            set { _deviceUuid = value; }
        }
      
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { _firmwareVersion = value; }
        }
        /// <summary>
        /// The capacity and availability figures are stored as given; nothing here relates them, so
        /// an available value larger than its capacity is kept as is.
        /// </summary>
        public long TotalDiskCapacity
        {
            get { return _totalDiskCapacity; }
            set { _totalDiskCapacity = value; }
        }
        public long TotalDataAvailable
        {
            get { return _totalDataAvailable; }
            set { _totalDataAvailable = value; }
        }
        public long TotalDataCapacity
        {
            get { return _totalDataCapacity; }
            set { _totalDataCapacity = value; }
        }
        public long TotalSystemAvailable
        {
            get { return _totalSystemAvailable; }
            set { _totalSystemAvailable = value; }
        }
        public long TotalSystemCapacity
        {
            get { return _totalSystemCapacity; }
            set { _totalSystemCapacity = value; }
        }
        public long MobileApplicationUsage
        {
            get { return _mobileApplicationUsage; }
            set { _mobileApplicationUsage = value; }
        }
        /// <summary>
        /// TimeZoneOffset is a plain stored number with no conversion applied by this class.
        /// </summary>
        public long TimeZoneOffset
        {
            get { return _timeZoneOffset; }
            set { _timeZoneOffset = value; }
        }
        #endregion

        #region 字段
        /// <summary>
        /// These initial values are what every getter returns before the matching setter is called.
        /// </summary>
        private string _appleId = "";
        private string _deviceName = "";
        private string _serialNumber = "";
        private string _deviceClass = "";
        private string _productType = "";
        private string _productVersion = "";
        private string _phoneNumber = "";
        private string _deviceUuid = "";
        private string _firmwareVersion = "";
        private long _totalDiskCapacity = 0;
        private long _totalDataAvailable = 0;
        private long _totalDataCapacity = 0;
        private long _totalSystemAvailable = 0;
        private long _totalSystemCapacity = 0;
        private long _mobileApplicationUsage = 0;
        private long _timeZoneOffset = 0;
        #endregion
    }
}
