using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.UI.FileFolderBrowser
{
    /// <summary>
    /// One row of the file browser: a drive, folder, file or the back item. Crosses WCF from the
    /// server's browser helper to a remote client.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FileBrowserDataItem
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string ItemIcon { get; set; }

        [DataMember]
        public string CurrentDirectory { get; set; }

        [DataMember]
        public bool AllowEdit { get; set; }

        [DataMember]
        public bool IsFile { get; set; }

        /// <summary>
        /// A FileBrowserDisplayItemType value as int.
        /// </summary>
        [DataMember]
        public int ItemType { get; set; }

        [DataMember]
        public DateTime ModifiedDate { get; set; }

        [DataMember]
        public long FileSize { get; set; }
    }
}
