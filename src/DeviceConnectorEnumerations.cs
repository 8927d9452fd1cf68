namespace DeviceConnector
{
   

    /// <summary>
    /// Members number from 0 in order; Available is 0 and is therefore the default.
    /// </summary>
    public enum AppleStatusEnum
    {
        Available,	
		calriVioDllLose,
		InstalliTunes,
		iTunesVersionTooLow,
        Install32Driver,
        WindowStoreiTunes
    }

    public enum ArchiveTypeEnum
    {
        All,
        ApplicationOnly,
        DocumentsOnly
    }

    /// <summary>
    /// unknown is 0 and is therefore the default.
    /// </summary>
    public enum DeviceTypeEnum
    {
        unknown,
        iPhone,
        iPodTouch,
        iPod,
        iPad
    }

    /// <summary>
    /// Values are grouped by range: below 1000 are iPods, 1000 is a generic iOS device, 1001+ are
    /// iPod touch, 2001+ are iPhone, and 3001+ and 4001+ are iPad. Declaration order does not
    /// follow the numbers; for example, iPad_5 is 4006 but sits among the 300x values. Gaps such as
    /// 8 or 10 cast to unnamed values.
    /// </summary>
    public enum DeviceFamily
    {
        Unknown = 0,
        iPod_Gen1_Gen2 = 1,
        iPod_Gen3 = 2,
        iPod_Mini = 3,
        iPod_Gen4 = 4,
        iPod_Gen4_2 = 5,
        iPod_Gen5 = 6,
        iPod_Nano_Gen1 = 7,
        iPod_Nano_Gen2 = 9,
        iPod_Classic = 11,
        iPod_Nano_Gen3 = 12,
        iPod_Nano_Gen4 = 15,
        iPod_Nano_Gen5 = 16,
        iPod_Nano_Gen6 = 17,
        iPod_Nano_Gen7 = 18,
        iPod_Shuffle_Gen1 = 128,
        iPod_Shuffle_Gen2 = 130,
        iPod_Shuffle_Gen3 = 132,
        iPod_Shuffle_Gen4 = 133,
        iOS_Device = 1000,
        iPod_Touch_1 = 1001,
        iPod_Touch_2 = 1002,
        iPod_Touch_3 = 1003,
        iPod_Touch_4 = 1004,
        iPod_Touch_5 = 1005,
        iPod_Touch_6 = 1006,
        iPhone = 2001,
        iPhone_3G = 2002,
        iPhone_3GS = 2003,
        iPhone_4 = 2004,
        iPhone_4S = 2005,
        iPhone_5 = 2006,
        iPhone_5C = 2007,
        iPhone_5S = 2008,
        iPhone_6 = 2009,
        iPhone_6_Plus = 2010,
        iPhone_6S = 2011,
        iPhone_6S_Plus = 2012,
        iPhone_SE = 2016,
        iPhone_7 = 2017,
        iPhone_7_Plus = 2018,
        iPhone_8 = 2019,
        iPhone_8_Plus = 2020,
        iPhone_X = 2021,
        iPhone_XR = 2022,
        iPhone_XS = 2023,
        iPhone_XS_Max = 2024,
        iPad_1 = 3001,
        iPad_2 = 3002,
        The_New_iPad = 3003,
        iPad_4 = 3004,
        iPad_5 = 4006,
        iPad_Air = 3005,
        iPad_Air2 = 3006,
        iPad_mini = 4001,
        iPad_mini_2 = 4002,
        iPad_mini_3 = 4003,
        iPad_mini_4 = 4004,
        iPad_Pro = 4005,
        iPad_6 = 4007
    }

    /// <summary>
    /// No member is 0, so default(ConnetTypeEnum) is neither Unknown (-1) nor a connection type.
    /// </summary>
    public enum ConnetTypeEnum
    {
        Unknown = -1,       //未知
        USBConnect = 1,     // USB连接
        WifiConnect = 2     // 无线连接
    }
   
    public enum FileSystemAccess
    {
        /// <summary>
        /// Gives access to the complete file system.  Devices must be jailbroken to use this mode.  The /var/mobile/Media folder is mapped to ‘iTunes_Control\Music’.  All iPod applications and files can be accessed including the contents of SQlite databases.
        /// </summary>
        All,
        /// <summary>
        /// Gives access to regular files only.  This mode doesn’t require a Jailbroken device.  All files and folders are mapped to the root of the file system.  User applications and media can be accessed but SQlite databases are stored in pseudo format and cannot be directly accessed.
        /// </summary>
        Standard,
        /// <summary>
        /// Gives access to the complete file system if device is Jail broken and only user data if device is not jailbroken.
        /// </summary>
        RootIfAvailable
    }

    public enum DirectoryItems
    {
        /// <summary>
        ///  Returns both files & folders
        /// </summary>
        All,
        /// <summary>
        /// Returns files only
        /// </summary>
        Files,
        /// <summary>
        /// Returns folders only
        /// </summary>
        Folders
    }

    /// <summary>
    /// Values are consecutive codes, not single bits, so masking with FileMask does not isolate a
    /// type: Socket (8) &amp; FileMask (7) is 0.
    /// </summary>
    public enum FileType
    {
        File = 0x01,
        Folder = 0x02,
        BlockDevice = 0x03,
        CharDevice = 0x04,
        FIFO = 0x05,
        Link = 0x06,
        FileMask = 0x07,
        Socket = 0x08,
        Unknown = 0x09
    }

    public enum OpenMode
    {
        None,
        Read,
        ReadWrite,
        WriteNew
    }

    public enum RegDomain
    {
        ClassesRoot = 0,
        CurrentUser = 1,
        LocalMachine = 2,
        User = 3,
        CurrentConfig = 4,
        DynDa = 5,
        PerformanceData = 6
    }

    /// <summary>
    /// Members number from 0 in order, and Unknown is the default.
    /// </summary>
    public enum RegValueKind
    {
        Unknown,
        String,
        ExpandString,
        Binary,
        DWord,
        MultiString,
        QWord,
    }

    public enum TraceLevel
    {
        Normal,
        All
    }
}
