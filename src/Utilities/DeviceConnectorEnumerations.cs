/*
 * Enumerations for feature flags, media category nodes, operation results, confirm button sets,
 * export kinds and error levels. FunctionEnum values are distinct powers of two so they can be
 * combined into one mask with OR, while the other enumerations are single-choice codes.
 */
namespace DeviceConnector.Utilities
{
   
    /// <summary>
    /// Each member takes its own bit, so SupportApp | SupportWifi is 0x21, and (mask &amp;
    /// SupportWifi) != 0 tests one feature. Without a Flags attribute, ToString prints 33 for that
    /// mix rather than the member names.
    /// </summary>
    public enum FunctionEnum
    {
        SupportApp = 0x01,                  //0001,           // 支持App
        SupportFileSystem = 0x02,           //0010,           // 支持文件系统
        SupportIOS = 0x04,                  //0100,           // 支持iOS
        SupportIPod = 0x08,                 //1000,           // 支持iPOD
        SupportMedia = 0x10,                //0001 0000,    // 支持铃声
        SupportWifi = 0x20,                 //0010 0000,    // 支持无线
        SupportMultiDevice = 0x40,          //0100 0000,    // 支持多设备
        SupportiTunesLib = 0x80,            //1000 0000,    // 支持iTunes资料库
        SupportStorage = 0x100,             //0001 0000 0000,   //支持存储空间
        SupportAth = 0x200,                 //0010 0000 0000,   //支持访问Movie、VoiceMemo文件夹
        NeedRegister=0x400,                 //0100 0000 0000,   //需要注册
    }


    /// <summary>
    /// Values run from 0 through 14 with no gaps or repeats.
    /// </summary>
    public enum Nodes
    {
        Category_AllMedia = 0,			// 所有的媒体库
        Category_iBooks = 1,			// iBooks
        Category_Movies = 2,			// 电影
        Category_Music = 3,			    // 音乐
        Category_MusicVideo = 4,		// 音乐视频
        Category_PodCasts = 5,			// PodCasts
        Category_Ringtone = 6,			// 铃声
        Category_TVShow = 7,			// 电视节目
        Category_VoiceMemos = 8,		// 语音备忘录
        Category_Audiobook = 9,			// 有声读物
        Category_FileSystem = 10,		// 文件系统
        Category_Applications = 11,		// 应用程序
        Category_iTunesLib = 12,		// iTuens资料库
        Category_iTunesU = 13,          // iTuens U
        Category_Storage = 14,   // iPhone Storage
    }

    /// <summary>
    /// Success is 0, so an unassigned or default ResultTypeEnum reads as Success.
    /// </summary>
    public enum ResultTypeEnum
    {
        Success=0,
        Failed=1,
        Ignore=2,
        Error=3,
        Exist=4,
        NotExist = 5
    }

    /// <summary>
    /// OkCancel is 0 and is therefore the default value.
    /// </summary>
    public enum ConfirmButtonType
    {
        OkCancel=0,
        Ok=1,
        None=2
    }

    /// <summary>
    /// Numbering starts at 1, so default(ExportTypeEnum) is 0 and matches no member, and the same
    /// is true of ErrorLevelEnum below.
    /// </summary>
    public enum ExportTypeEnum
    {
        Tracks= 1,
        SinglePlaylist=2,
        Rebuild=3
    }

    public enum ErrorLevelEnum
    {
        Error = 1,
        Remind = 2,
        Confrim = 3
    }
}
