namespace DeviceConnector.SyncDevices
{
    #region  SyncCtrType(控制文件的操作类型)
    /// <summary>
    /// Because None is -1, AddFile is 0, so default(SyncCtrType) is AddFile, not None.
    /// </summary>
    public enum SyncCtrType 
    {
        None = -1,// 无
        AddFile,// 添加文件操作
        DelFile,// 删除文件操作
        Other,// 其他操作
        Refresh, // 刷新操作
        Playlists, // Playlists操作
    }
    #endregion

    #region SyncTypeName(数据类型)
    /// <summary>
    /// Members number from 0 in order; DataclassAnchors is the default, and reordering changes
    /// every stored value.
    /// </summary>
    public enum SyncTypeName
    {

        DataclassAnchors,// DataclassAnchors类型
        Keybag,// Keybag类型
        Media,// 多媒体类型
        Ringtone,// 铃声类型
        VoiceMemo,// 语音备忘录类型
        Book,// 书类型
        Photo,// 照片类型
        Application//应用程序类型

    }
    #endregion

}
