using System;
using System.Collections.Generic;

namespace ValriRen.Utilities.CustomTypes.HTTPServer
{
    /// <summary>
    /// Min settings required to create a new folder
    /// </summary>
    [Serializable]
    public class VirtualFolderParameters
    {
        /// <summary>
        /// The name of the virtual web folder e.g. news
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// /// The physical path of the sub folder name e.g. D:\wwww\news
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// If true can brows the folder list 
        /// </summary>
        public bool DirectoryBrowsing { get; set; }

        /// <summary>
        /// e.g. index.html
        /// </summary>
        public string HTMLDefaultDocument { get; set; }

        /// <summary>
        /// if true to allow access depending on network client (not implimented)
        /// </summary>
        public bool AccessControl { get; set; }

        /// <summary>
        /// Class constructor
        /// </summary>
        public VirtualFolderParameters()
        {
            this.Name = string.Empty;
            this.Path = string.Empty;
            this.DirectoryBrowsing = false;
            this.HTMLDefaultDocument = string.Empty;
            // AccessControl starts true, while DirectoryBrowsing starts false.
            this.AccessControl = true;
        }
    }

    [Serializable]
    public class WebServerConfiguration
    {
        public List<VirtualFolderParameters> FolderParameters { get; set; }

        /// <summary>
        /// The TCP port to accept incomming HTTP connections
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Idle timeout. Closes connection after idle period
        /// </summary>
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Locates the root folder and returns its physical path
        /// </summary>
        public string RootFolder   
        {   
            get
            {
                string result = string.Empty;
                // Only stored names are lowered before comparing, so this works only while
                // ROOT_FOLDER_NAME stays lower case.
                if (this.Contains(ROOT_FOLDER_NAME))
                {
                    for (int i = 0; i < FolderParameters.Count; i++)
                    {
                        // If several entries match, the last one wins.
                        if (FolderParameters[i].Name.ToLower() == ROOT_FOLDER_NAME)
                        {
                            result = FolderParameters[i].Path;
                        }
                    }

                }
                else
                {
                    // add a default WWW folder
                    VirtualFolderParameters vfp = new VirtualFolderParameters();
                    // Reading RootFolder adds a default root entry when none exists, so this
                    // getter changes FolderParameters and later reads find the added entry.
                    vfp.AccessControl = true;
                    vfp.DirectoryBrowsing = false;
                    vfp.Name = ROOT_FOLDER_NAME;
                    vfp.Path = @"c:\wwww";

                    FolderParameters.Add(vfp);
                    result = vfp.Path;
                }
                return result;
            }
        }        

        /// <summary>
        /// The name of the root folder in conig file e.g. WWW
        /// </summary>
        public string ROOT_FOLDER_NAME = @"root";

        /// <summary>
        /// Class constructor
        /// </summary>
        public WebServerConfiguration()
        {
            // The list is created here so lookups can start without a null check on the list
            // itself.
            this.FolderParameters = new List<VirtualFolderParameters>();
            // default init objects
            this.Port = 80;
            this.ConnectionTimeout = 150;
            
        }

        /// <summary>
        /// Checks if name is present in Foldername or sub folder name
        /// </summary>
        /// <param name="virtual_name">Folder name or sub folder name e.g. NEWS or news</param>
        /// <returns>True if folder is present otherwise False</returns>
        public bool Contains(string virtual_name)
        {
            bool result = false;
            for (int i = 0; i < FolderParameters.Count; i++)
            {
                if (FolderParameters[i] != null)
                {
                    // Names are compared without regard to case: "news" and "NEWS" both find an
                    // entry named "NEWS". Null entries are skipped.
                    if (string.Equals(FolderParameters[i].Name, virtual_name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves the index to the FolerParamters list
        /// </summary>
        /// <param name="virtual_name">Folder or sub folder name</param>
        /// <returns>The zero based index else -1 if not present</returns>
        public int GetIndex(string virtual_name)
        {
            int result = -1;
            for (int i = 0; i < FolderParameters.Count; i++)
            {
                if (FolderParameters[i] != null)
                {
                    if (string.Equals(FolderParameters[i].Name, virtual_name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Returns the first match; later entries with the same name are never
                        // reached.
                        result = i;
                        break;
                    }
                }
            }
            return result;
        }
    }
}
