/*
 * Parameter holders for synchronisation between applications and media. SyncDataEntity pairs
 * source and target paths for each content kind and adds a few names and a local temp folder.
 * ParamsAssetEntity names one asset by its media type text and ID. AthServiceEntity keeps version
 * text, a library ID, a computer name, raw native pointers and a thread value for internal use.
 * None of these classes validate, combine or derive values, and they only store what callers
 * assign.
 */
namespace DeviceConnector.SyncDevices
{
    #region SyncDataEntity(App和Media之间同步需要的参数实体类)

    /// <summary>
    /// App和Media之间同步需要的参数实体类
    /// </summary>
    public class SyncDataEntity
    {

        /// <summary>
        /// Every string field starts as an empty string rather than null, so an unset value reads
        /// back as "", although a setter can still store null.
        /// </summary>
        private string _cigName = "";
        private string _ringtoneName = "";
        private string _voiceMemoName = "";

        private string _localTempFolder = "";

        /// <summary>
        /// Paths come in target and source pairs for each content kind: media, Cig, ringtone, voice
        /// memo, book, photo, app and app icon state.
        /// </summary>
        private string _targetMediaPath = "";
        private string _targetCigPath = "";

        private string _sourceMediaPath = "";
        private string _sourceCigPath = "";

        private string _targetRingtonePath = "";
        private string _sourceRingtonePath = "";

        private string _targetVoicememoPath = "";
        private string _sourceVoicememoPath = "";

        private string _targetBookPath = "";
        private string _sourceBookPath = "";

        private string _targetPhotoPath = "";
        private string _sourcePhotoPath = "";

        private string _targetAppPath = "";
        private string _sourceAppPath = "";

        private string _targetAppIconStatePath = "";
        private string _sourceAppIconStatePath = "";

        /// <summary>
        /// CigName, RingtoneName and VoiceMemoName are standalone names, separate from the path
        /// pairs and the temp folder.
        /// </summary>
        public string CigName
        {
            get { return _cigName; }
            set { _cigName = value; }
        }

        public string RingtoneName
        {
            get { return _ringtoneName; }
            set { _ringtoneName = value; }
        }

        public string VoiceMemoName
        {
            get { return _voiceMemoName; }
            set { _voiceMemoName = value; }

        }


        public string LocalTempFolder
        {
            get { return _localTempFolder; }
            set { _localTempFolder = value; }
        }

        public string TargetMediaPath
        {
            get { return _targetMediaPath; }
            set { _targetMediaPath = value; }
        }

        public string TargetCigPath
        {
            get { return _targetCigPath; }
            set { _targetCigPath = value; }
        }

        public string SourceMediaPath
        {
            get { return _sourceMediaPath; }
            set { _sourceMediaPath = value; }
        }

        public string SourceCigPath
        {
            get { return _sourceCigPath; }
            set { _sourceCigPath = value; }
        }

        public string TargetRingtonePath
        {
            get { return _targetRingtonePath; }
            set { _targetRingtonePath = value; }
        }

        public string SourceRingtonePath
        {
            get { return _sourceRingtonePath; }
            set { _sourceRingtonePath = value; }
        }

        public string TargetVoicememoPath
        {
            get { return _targetVoicememoPath; }
            set { _targetVoicememoPath = value; }
        }

        public string SourceVoicememoPath
        {
            get { return _sourceVoicememoPath; }
            set { _sourceVoicememoPath = value; }
        }

        public string TargetBookPath
        {
            get { return _targetBookPath; }
            set { _targetBookPath = value; }
        }

        public string SourceBookPath
        {
            get { return _sourceBookPath; }
            set { _sourceBookPath = value; }
        }

        public string TargetPhotoPath
        {
            get { return _targetPhotoPath; }
            set { _targetPhotoPath = value; }
        }

        public string SourcePhotoPath
        {
            get { return _sourcePhotoPath; }
            set { _sourcePhotoPath = value; }
        }

        public string TargetAppPath
        {
            get { return _targetAppPath; }
            set { _targetAppPath = value; }
        }

        public string SourceAppPath
        {
            get { return _sourceAppPath; }
            set { _sourceAppPath = value; }
        }

        public string TargetAppIconStatePath
        {
            get { return _targetAppIconStatePath; }
            set { _targetAppIconStatePath = value; }
        }

        public string SourceAppIconStatePath
        {
            get { return _sourceAppIconStatePath; }
            set { _sourceAppIconStatePath = value; }
        }

    }

    #endregion


    #region ParamsAssetEntity(App和Media之间同步需要的参数实体类)

    /// <summary>
    /// App和Media之间同步需要的参数实体类
    /// </summary>
    public class ParamsAssetEntity {

        /// <summary>
        /// Both values start as null, and nothing here checks them or ties them together.
        /// </summary>
        public string MediaTypeStr { get; set; }

        public string AssetID { get; set; }

    }

    #endregion

    /// <summary>
    /// Every member is internal, so only this assembly can set or read it.
    /// </summary>
    public class AthServiceEntity
    {
        internal string iTunesVer { get; set; }
        internal string iTunesLibID { get; set; }
        internal string ComputerName { get; set; }
        /// <summary>
        /// These unsafe void* properties hold raw native addresses as given, and this object
        /// neither allocates nor frees what they point to.
        /// </summary>
        internal unsafe void* CFBoolean { get; set; }
        internal unsafe void* kCFTypeDictionaryKeyCallBacks { get; set; }
        internal unsafe void* kCFTypeDictionaryValueCallBacks { get; set; }
        internal long ThreadValue { get; set; }
    }
}
