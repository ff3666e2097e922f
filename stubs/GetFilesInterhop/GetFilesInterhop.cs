// Stand-in for GetFilesInterhop, a native file-listing library that is not served here: lists the files
// of a folder that match a mask, with their names and sizes, through System.IO.
using System.Collections.Generic;
using System.IO;

namespace GetFilesInterhop
{
    /// <summary>
    /// Name (file name only, no folder) and size in bytes of a listed file.
    /// </summary>
    public class BasicFileInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }

    public static class GetFilesInterhop
    {
        /// <summary>
        /// Lists the files of folder that match mask (* and ? wildcards); an empty list when the folder
        /// is missing.
        /// </summary>
        public static List<BasicFileInfo> GetFiles(string folder, string mask)
        {
            List<BasicFileInfo> result = new List<BasicFileInfo>();
            DirectoryInfo directory = new DirectoryInfo(folder);
            if (directory.Exists)
            {
                foreach (FileInfo file in directory.EnumerateFiles(mask))
                {
                    result.Add(new BasicFileInfo { Name = file.Name, Size = file.Length });
                }
            }

            return result;
        }
    }
}
