using ValriRen.NVR.Database.LowLevel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRen.NVR.Database
{
    public class VideoBufferMaintainance
    {
        /// <summary>
        /// Purge the database of 'broken' entries, entries with DataFile that does not exist
        /// </summary>
        public string Purge(Func<string,bool> message_callback)
        {
            string result_message = string.Empty;

            List<string> paths = VideoBufferPathsCache.GetPaths();

            V2DataFileFormat nformat = new V2DataFileFormat();

            int totalInvalidFilenames = 0;
            int invalidFilenamesDeleted = 0;
            int overLimitFilesDeleted = 0;
            bool cancelled = false;
            // The reader's names before any deletion: the names marked below push them out of the
            // five-entry list, so they are checked here as well.
            List<string> last_find = VideoBufferPathsCache.GetLastFind();
            foreach (string path in paths)
            {
                if (cancelled)
                    break;
                if (!Directory.Exists(path))
                    continue;
                //pass 1 - remove all invalid files... (older than 60 minutes in existence)...
                List<string> invalid_files = Directory.EnumerateFiles(path).Where(f =>
                {
                    bool invalid = false;
                    try
                    {
                        // Names shorter than a full data file name may be files still being
                        // written. Only those older than 60 minutes are treated as invalid.
                        invalid = Path.GetFileName(f).Length < nformat.DataFileLength(true) && DateTime.Now.Subtract(new FileInfo(f).CreationTime).TotalMinutes > 60;
                    }
                    catch (Exception) { }
                    return invalid;
                }).ToList();
                totalInvalidFilenames += invalid_files.Count;

                //delete all invalid files and warn if there are any 'recent' invalid files...
                FileSystemIO fsio = new FileSystemIO();
                foreach (string invalidfile in invalid_files)
                {
                    fsio.DeleteFile(invalidfile);
                    cancelled = message_callback.Invoke("Deleted invalid file : " + invalidfile);
                    invalidFilenamesDeleted += 1;

                    if (cancelled)
                        break;
                }

                if (cancelled)
                    break;


                //pass 2 - cleanup folders by ensuring free space and deleting oldest files...
                //ensure that there is at least 5GB free disk space (per drive)...
                //also, ensure that files exist for no longer than 50GB (per drive)...
                int FACTOR = 1024;
                long BYTES_5_GB = 5 * Convert.ToInt64(Math.Pow(FACTOR, 3)); // 5GB (or 4GB file size cap limitaton causes an exception)...
                long BYTES_50_GB = 50 * Convert.ToInt64(Math.Pow(FACTOR, 3)); // 50GB...
                long BYTES_10_GB = 10 * Convert.ToInt64(Math.Pow(FACTOR, 3)); // 10GB...
                // All files in the folder are counted and may be deleted, not only data files.
                // Creation order means the oldest are removed first.
                List<FileInfo> files_oldest_first = new DirectoryInfo(path).GetFiles().OrderBy(fi => fi.CreationTime).ToList();

                long total_buffer_bytes = files_oldest_first.Sum(f => f.Length);
                if (total_buffer_bytes > BYTES_10_GB)
                {
                    long drive_free_space = fsio.GetFreeSpace(path);
                    long bytes_to_delete = 0;
                    if (drive_free_space < BYTES_5_GB)
                    {
                        bytes_to_delete = BYTES_5_GB - drive_free_space;
                    }
                    if (total_buffer_bytes > BYTES_50_GB)
                    {
                        if (total_buffer_bytes - BYTES_50_GB > bytes_to_delete)
                            bytes_to_delete = total_buffer_bytes - BYTES_50_GB;
                    }

                    int current_file_to_delete = 0;
                    while (bytes_to_delete > 0)
                    {
                        if (current_file_to_delete < files_oldest_first.Count && !cancelled)
                        {
                            // Recently found names are skipped and then added to that list, so the
                            // reader skips files that are about to be deleted.
                            if (!last_find.Contains(files_oldest_first[current_file_to_delete].Name) && !VideoBufferPathsCache.GetLastFind().Contains(files_oldest_first[current_file_to_delete].Name)) //only delete if it is definitely not the same one as what the service applicaiton is trying to find...
                            {
                                VideoBufferPathsCache.SetLastFind(files_oldest_first[current_file_to_delete].Name);
                                cancelled = message_callback.Invoke("Deleting overlimit file : " + files_oldest_first[current_file_to_delete].FullName);
                                bytes_to_delete -= files_oldest_first[current_file_to_delete].Length;
                                fsio.DeleteFile(files_oldest_first[current_file_to_delete].FullName);
                                overLimitFilesDeleted++;
                            }
                            current_file_to_delete++;
                        }
                        else
                            bytes_to_delete = 0; //break loop (if error) in order not to delete recently buffered files that may not have had enough time to be processed by video database service...
                    }
                }
            }

            result_message = ("total invalid files :" + totalInvalidFilenames
                            + ", invalid files deleted :" + invalidFilenamesDeleted
                            + ", over limit files deleted :" + overLimitFilesDeleted
                            + ", cancelled :" + cancelled);

            return result_message;
        }

        
    }
}
