/*
 * Lists drives, folders and files of the local file system as FileBrowserDataItem rows for the
 * browser window, and performs its delete, create and rename actions. GetItems is the main entry:
 * it may split a wildcard pattern off the path, then concatenates the results of GetBackItem,
 * GetDrives, GetFolders and GetFiles according to display flags. The chosen search pattern is kept
 * in instance state and reused by later calls. Read and edit errors are caught and turned into
 * empty lists or false with a message, except where noted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using System.Reflection;
using ValriRen.Utilities;
namespace ValriRen.NVR.UI.FileFolderBrowser
{
    public class LocalFileBrowserUIHelper : IFileBrowserUIHelper
    {
        /// <summary>
        /// Resource name endings that GetIconImage matches against the assembly's embedded
        /// resources; each item stores one of them in ItemIcon.
        /// </summary>
        public string ICON_DRIVE = "drive_image.jpg";
        public string ICON_FILE = "file_image.jpg";
        public string ICON_FOLDER = "folder_image.jpg";
        public string ICON_BACK = "back_image.jpg";

        public string Pattern
        {
            get
            {
                return _Pattern;
            }
            set
            {
                _Pattern = value;
            }
        }

        /// <summary>
        /// Search pattern used by GetItems for files; GetItems overwrites it when a path ends in a
        /// wildcard name, and the new pattern stays for every later call on this instance.
        /// </summary>
        private string _Pattern = "*.*";

        public bool HideNavigateBack
        {
            get
            {
                return _HideNavigateBack;
            }
            set
            {
                _HideNavigateBack = value;
            }
        }

        private bool _HideNavigateBack = false;

        /// <summary>
        /// Builds one list in the order back item, drives, subfolders, files, chosen by the
        /// FileBrowserDisplayItemType flags in item_type. With a blank path only drives can appear,
        /// since the back, folder and file steps need a path. Example: Folder and Files set with
        /// path "D:\Clips\*.avi" gives back item D:\, then the folders and .avi files of D:\Clips,
        /// each with CurrentDirectory "D:\Clips".
        /// </summary>
        public List<FileBrowserDataItem> GetItems(int item_type, string path)
        {
            // Pattern
            if (!String.IsNullOrWhiteSpace(path))
            {
                if (!path.EndsWith("\\"))
                {
                    // A wildcard anywhere in a path not ending in a backslash moves its last
                    // segment into the pattern: "D:\Clips\*.avi" becomes pattern "*.avi" and path
                    // "D:\Clips". A path ending in a backslash keeps the current pattern.
                    if (path.Contains("*") || path.Contains("?"))
                    {
                        this._Pattern = Path.GetFileName(path);
                        path = Path.GetDirectoryName(path);
                    }
                }
            }

            // Results
            List<FileBrowserDataItem> items = new List<FileBrowserDataItem>();

            // Back Item
            if (!String.IsNullOrWhiteSpace(path) && !((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.HideNavigateBack))
                items.AddRange(this.GetBackItem(path));

            // Drive Info
            if (((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.Drives))
                items.AddRange(this.GetDrives());
            else if (((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.Fixed))
                items.AddRange(this.GetDrives(true));

            // Path
            if (!String.IsNullOrWhiteSpace(path))
            {
                // Get SubDirectories
                if (((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.Folder))
                    items.AddRange(this.GetFolders(path));

                // Get Files
                if (((FileBrowserDisplayItemType)item_type).HasFlag(FileBrowserDisplayItemType.Files))
                    items.AddRange(this.GetFiles(path, _Pattern));
            }

            // Add Current Directory
            foreach (FileBrowserDataItem item in items)
            {
                // Every item, drives and back item included, records the folder that was listed;
                // the browser window refreshes from this value after a delete or rename.
                item.CurrentDirectory = path;
            }

            // Return
            return items;
        }

        /// <summary>
        /// Listing for folder selection that ignores flags: back item when the path is not blank,
        /// every drive, then subfolders; files and the stored pattern are never used.
        /// </summary>
        public List<FileBrowserDataItem> GetFolderItems(string path)
        {
            // Results
            List<FileBrowserDataItem> items = new List<FileBrowserDataItem>();

            // Back Item
            if (!String.IsNullOrWhiteSpace(path))
                items.AddRange(this.GetBackItem(path));

            // Drive Info
            items.AddRange(this.GetDrives());

            // Path
            if (!String.IsNullOrWhiteSpace(path))
            {
                // Get SubDirectories
                items.AddRange(this.GetFolders(path));
            }

            // Add Current Directory
            foreach (FileBrowserDataItem item in items)
            {
                item.CurrentDirectory = path;
            }

            // Return
            return items;
        }

        /// <summary>
        /// Each drive becomes an item that cannot be edited, with a fixed early modified date. With
        /// fixed_only, drives whose DriveType is not Fixed (removable, network, optical and so on)
        /// are skipped. If the drive list cannot be read, an empty list is returned.
        /// </summary>
        public List<FileBrowserDataItem> GetDrives(bool fixed_only = false)
        {
            // Results
            List<FileBrowserDataItem> items = new List<FileBrowserDataItem>();

            // Get Drive Information
            DriveInfo[] drive_infos = new DriveInfo[0];
            try
            {
                drive_infos = System.IO.DriveInfo.GetDrives();
            }
            catch (Exception) { }

            // Enumerate
            foreach (DriveInfo drive_info in drive_infos)
            {
                if (fixed_only && drive_info.DriveType != DriveType.Fixed)
                    continue;
                // Data
                FileBrowserDataItem data_item = new FileBrowserDataItem();
                data_item.Path = drive_info.Name;
                string label = string.Empty;
                try
                {
                    // VolumeLabel throws for a drive that is not ready, such as an empty optical
                    // drive; the label then stays empty and the drive is still listed.
                    label = drive_info.VolumeLabel;
                }
                catch (Exception) { }
                // Example: drive "C:\" labelled "System" shows as "  C:\[System]", without a label
                // as "  C:\". The leading spaces (three for the back item, two for drives, one for
                // folders, none for files) place those groups first under an ordinal sort by
                // DisplayName.
                data_item.DisplayName = "  " + data_item.Path + (!String.IsNullOrWhiteSpace(label) ? "[" + label + "]" : string.Empty);
                data_item.ItemIcon = ICON_DRIVE;
                data_item.AllowEdit = false;
                data_item.ItemType = (int)FileBrowserDisplayItemType.Drives;
                data_item.ModifiedDate = new DateTime(1900,1,1);

                // Add
                items.Add(data_item);
            }

            // Return
            return items;
        }

        /// <summary>
        /// Lists the files in path that match pattern as editable items with size and last write
        /// time. A missing or unreadable folder or an invalid pattern makes Directory.GetFiles
        /// throw, which is caught, so the result is an empty list rather than an exception.
        /// </summary>
        public List<FileBrowserDataItem> GetFiles(string path, string pattern)
        {
            // Results
            List<FileBrowserDataItem> items = new List<FileBrowserDataItem>();

            // Enumerate Files
            string[] files = new string[0];
            try
            {
                files = System.IO.Directory.GetFiles(path, pattern);
            }
            catch (Exception) { }
            foreach (string file in files)
            {
                FileInfo fileinfo = new FileInfo(file);
                FileBrowserDataItem data_item = new FileBrowserDataItem();
                data_item.Path = fileinfo.FullName;
                data_item.DisplayName = fileinfo.Name;
                data_item.ItemIcon = ICON_FILE;
                data_item.IsFile = true;
                data_item.FileSize = fileinfo.Length;
                data_item.ModifiedDate = fileinfo.LastWriteTime;
                data_item.ModifiedDate = fileinfo.LastWriteTime;
                data_item.AllowEdit = true;
                data_item.ItemType = (int)FileBrowserDisplayItemType.Files;
                items.Add(data_item);
            }

            // Add Current Directory
            foreach (FileBrowserDataItem item in items)
            {
                item.CurrentDirectory = path;
            }

            // Return
            return items;
        }

        /// <summary>
        /// Works like GetFiles for subfolders: errors give an empty list, each folder can be
        /// edited, and its DisplayName has one leading space.
        /// </summary>
        public List<FileBrowserDataItem> GetFolders(string path)
        {
            // Results
            List<FileBrowserDataItem> items = new List<FileBrowserDataItem>();

            // Enumerate Directories
            string[] directories = new string[0];
            try
            {
                directories = System.IO.Directory.GetDirectories(path);
            }
            catch (Exception) { }
            foreach (string directory in directories)
            {
                DirectoryInfo directoryinfo = new DirectoryInfo(directory);
                FileBrowserDataItem data_item = new FileBrowserDataItem();
                data_item.Path = directoryinfo.FullName;
                data_item.DisplayName = " " + directoryinfo.Name;
                data_item.ItemIcon = ICON_FOLDER;
                data_item.ModifiedDate = directoryinfo.LastWriteTime;
                data_item.ModifiedDate = directoryinfo.LastWriteTime;
                data_item.AllowEdit = true;
                data_item.ItemType = (int)FileBrowserDisplayItemType.Folder;
                items.Add(data_item);
            }

            // Add Current Directory
            foreach (FileBrowserDataItem item in items)
            {
                item.CurrentDirectory = path;
            }

            // Return
            return items;
        }

        /// <summary>
        /// Returns zero or one item pointing at the parent of path; a root such as "C:\" has no
        /// parent, so no back item is added. The item cannot be edited, keeps the default ItemType
        /// and IsFile false, and shows the parent's name. Errors from Directory.GetParent on an
        /// invalid path are not caught here and reach the caller.
        /// </summary>
        public List<FileBrowserDataItem> GetBackItem(string path)
        {
            // Results
            List<FileBrowserDataItem> items = new List<FileBrowserDataItem>();

            // Parent Directory
            DirectoryInfo parent = Directory.GetParent(path);
            if (parent != null)
            {
                FileBrowserDataItem back_item = new FileBrowserDataItem();
                back_item.Path = parent.FullName;
                back_item.DisplayName = "   " + parent.Name;
                back_item.ItemIcon = ICON_BACK;
                back_item.AllowEdit = false;
                back_item.ModifiedDate = new DateTime(1900, 1, 1);
                items.Add(back_item);
            }

            // Return
            return items;
        }

        /// <summary>
        /// Loads the first embedded resource whose name ends with match, for example ICON_FOLDER,
        /// into a BitmapImage; returns null when no resource matches.
        /// </summary>
        public BitmapImage GetIconImage(string match)
        {
            // Result
            BitmapImage bitmap = null;

            // Load Image
            Stream stream;
            if (_GetImageFromResource(match, out stream))
            {
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }

            // Return
            return bitmap;
        }

        private bool _GetImageFromResource(string match, out Stream stream)
        {
            // Result
            stream = null; 
           
            // Load Image
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resnames = assembly.GetManifestResourceNames();
            foreach (string resname in resnames)
            {
                // Embedded resource names carry namespace and folder prefixes, so matching is by
                // suffix; the first match in manifest order wins.
                if (resname.EndsWith(match))
                {
                    stream = assembly.GetManifestResourceStream(resname);
                    break;
                }
            }

            // Return
            return (stream != null);
        }

        // Delete
        public bool Delete(string path, out string message)
        {
            // Result
            bool result = false;
            // Folder.IsFolder chooses between Directory.Delete and File.Delete. Directory.Delete
            // without the recursive flag fails on a folder that still has content, so only empty
            // folders can be removed. Any failure returns false with the exception text in
            // message.
            message = string.Empty;

            // Delete
            try
            {
                if (Folder.IsFolder(path))
                {
                    Directory.Delete(path);
                    result = true;
                }
                else
                {
                    System.IO.File.Delete(path);
                    result = true;
                }
            }
            catch (Exception err)
            {
                result = false;
                message = err.Message;
            }

            // Return
            return result;
        }

        // Create Folder
        public bool CreateFolder(string path, string name, out string message)
        {
            // Result
            bool result = false;
            message = string.Empty;

            // Create Folder
            try
            {
                // Example: path "D:\Clips" and name "New Folder" create "D:\Clips\New Folder"; if
                // that folder already exists, the result is false with a message and nothing is
                // created.
                if (!Directory.Exists(System.IO.Path.Combine(path, name)))
                {
                    Directory.CreateDirectory(System.IO.Path.Combine(path, name));
                    result = true;
                }
                else
                    message = "Folder Name Already Exists.";
            }
            catch (Exception err)
            {
                result = false;
                message = err.Message;
            }

            // Return
            return result;
        }

        // Rename
        public bool Rename(string path, string new_name, out string message)
        {
            // Result
            bool result = false;
            message = string.Empty;

            // Rename
            try
            {
                // Renaming is a move inside the same parent: "D:\Clips\Old" with new_name "New"
                // becomes "D:\Clips\New". A root has no parent, so parentDirectory is null and the
                // resulting exception comes back as the message. Files follow the same rule
                // through GetDirectoryName and File.Move.
                if (Folder.IsFolder(path))
                {
                    // Get ParentDirectory Path
                    DirectoryInfo parentDirectory = Directory.GetParent(path);
                    string parent = parentDirectory.FullName;

                    // Move
                    Directory.Move(path, System.IO.Path.Combine( parent,new_name));
                    result = true;
                }
                else
                {
                    // Get Parent Directory Path
                    string directorypath = System.IO.Path.GetDirectoryName(path);

                    // Move
                    File.Move(path, System.IO.Path.Combine(directorypath,new_name));
                    result = true;
                }
            }
            catch (Exception err)
            {
                result = false;
                message = err.Message;
            }

            // Return
            return result;
        }
    }
}
