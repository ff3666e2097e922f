using System;
using System.Collections.Generic;

namespace ValriRen.NVR.UI.FileFolderBrowser
{
    /// <summary>
    /// Values start at 2; each is a single bit. Fixed lists only fixed drives when Drives is not set.
    /// </summary>
    [Flags]
    public enum FileBrowserDisplayItemType
    {
        Folder = 2,
        Fixed = 4,
        Files = 8,
        /// <summary>
        /// Files, filtered by the helper's Pattern.
        /// </summary>
        FilesWithExetensionPattern = Files,
        Drives = 16,
        HideNavigateBack = 32,
        /// <summary>
        /// Excludes HideNavigateBack, so All is 26 rather than 58.
        /// </summary>
        All = Folder | Files | Drives
    }

    public interface IFileBrowserUIHelper {
        string Pattern { get; set; }
        bool HideNavigateBack { get;  set; }
        /// <summary>
        /// item_type is an int, not the enum.
        /// </summary>
        List<FileBrowserDataItem> GetItems(int item_type, string path);
        bool Delete(string path, out string message);
        bool CreateFolder(string path, string name, out string message);
        bool Rename(string path, string new_name, out string message);
    }
}
