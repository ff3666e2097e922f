/*
 * Finds an ffmpeg executable for the encoders. It copies the first manifest resource whose name
 * contains RESOURCE_NAME into a folder of its own under the extract folder, named after the
 * current process id. It searches the PATH folders only when no such resource exists.
 * ExtractFFMPEG orders calls made on the same instance and returns the path through an out
 * parameter, and a copy already present for this process id is reused without reading the
 * assembly. The two DeleteFFMPEG overloads remove one extracted copy or every per-process folder,
 * and TerminateProcess kills running processes whose names match RESOURCE_NAME.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGResource : LoggingBase
    {
        #region Constructor
        public FFMPEGResource()
        {
        }
        #endregion



        #region Public Methods
        public bool ExtractFFMPEG(out string path_to_exe)
        {
            bool result = false;
            // _sync belongs to this instance, so the lock only orders calls made on the same
            // FFMPEGResource; callers that each create their own instance are not ordered against
            // each other.
            lock (_sync)
            {
                result = _ExtractFFMPEG(out path_to_exe);
            }

            return result;
        }
        #endregion



        #region Private Methods
        private bool _ExtractFFMPEG(out string path_to_exe)
        {
            path_to_exe = String.Empty;

            bool result = false;
            // Example: with no extractto setting and a process id of 4120, the path becomes the
            // temp folder, then TEMP_SUBFOLDER, then 4120, then RESOURCE_NAME, so each running
            // process gets its own copy.
            string dest_path_to_file = Path.Combine(_GetExtractToFolder(), TEMP_SUBFOLDER);
            dest_path_to_file = Path.Combine(dest_path_to_file, System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            dest_path_to_file = Path.Combine(dest_path_to_file, RESOURCE_NAME);
            // An existing copy skips everything below: result is true and the else branch at the
            // end returns this path unchanged.
            result = File.Exists(dest_path_to_file);

            _WriteToLog(LogActivityType.Information, "Request for ffmpeg path, " + dest_path_to_file);
            _WriteToLog(LogActivityType.Information, "Path exists : " + result.ToString());
            if (!result)
            {
                Assembly current_assembly = Assembly.GetExecutingAssembly();
                string[] ResourceList = current_assembly.GetManifestResourceNames();
                bool resource_found = false;
                foreach (string resource_name in ResourceList)
                {
                    // The resource name is lowercased and searched for the file name as a
                    // substring, so any prefix on the resource name, such as a namespace, does not
                    // matter; RESOURCE_NAME is already lowercase.
                    if (resource_name.ToLower().Contains(Path.GetFileName(dest_path_to_file)))
                    {
                        resource_found = true;
                        try
                        {
                            // If the folder can't be created, result stays false, both steps below
                            // are skipped, and the method ends with false after the break.
                            Directory.CreateDirectory(Path.GetDirectoryName(dest_path_to_file));
                            result = true;
                        }
                        catch (Exception)
                        {

                        }

                        FileInfo fi = null;
                        if (result)
                        {
                            fi = new FileInfo(dest_path_to_file);
                            // The file was absent at the check above, so this only removes one
                            // that appeared since; if the delete throws, result is false and the
                            // copy is skipped.
                            if (fi.Exists)
                            {
                                result = false;
                                try
                                {
                                    fi.Delete();
                                    result = true;
                                }
                                catch (Exception e)
                                {
                                    _WriteToLog(LogActivityType.Error, "Failed to delete existing file : " + dest_path_to_file);
                                    _WriteToLog(LogActivityType.Error, e.Message);
                                }
                            }
                        }


                        if (result)
                        {
                            try
                            {
                                result = false;
                                // fi is non-null here because this block only runs when the block
                                // above ran with result true.
                                using (FileStream fstream_write = fi.OpenWrite())
                                {
                                    using (Stream fstream_read = current_assembly.GetManifestResourceStream(resource_name))
                                    {
                                        Byte[] fileBuffer = new byte[4096];

                                        //Loop through the stream, saving to the file
                                        int intBytesRead;
                                        // Copies in 4096-byte chunks until Read returns 0 at the
                                        // end of the resource; path_to_exe is set only after the
                                        // whole copy, so a failed copy leaves it empty.
                                        while ((intBytesRead = fstream_read.Read(fileBuffer, 0, 4096)) > 0)
                                        {
                                            fstream_write.Write(fileBuffer, 0, intBytesRead);
                                        }

                                        fstream_write.Close();
                                        fstream_read.Close();
                                        result = true;
                                        path_to_exe = dest_path_to_file;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                _WriteToLog(LogActivityType.Error, "Resource extraction failed : " + e.Message);
                            }
                        }

                        // Only the first matching resource is used, whether or not its extraction
                        // worked.
                        break;
                    }
                }

                if (result)
                {
                    // Success is reported only if the written file is actually present.
                    result = File.Exists(path_to_exe);
                    _WriteToLog(LogActivityType.DebugData, "Resource extraction successful.");
                }

                // No resource holds the encoder: the ffmpeg found in the PATH folders does the work.
                if (!resource_found)
                {
                    // A matching resource whose extraction failed does not reach this fallback; in
                    // that case the method returns false.
                    result = _FindFFMPEGOnPath(out path_to_exe);
                    _WriteToLog(LogActivityType.Information, "No embedded encoder, ffmpeg on PATH : " + (result ? path_to_exe : "not found"));
                }
            }
            else
            {
                path_to_exe = dest_path_to_file;
            }
            return result;
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Deletes one copy and then its folder; Directory.Delete without the recursive flag throws
        /// if anything else is left in the folder, and any failure is logged, not thrown.
        /// </summary>
        public void DeleteFFMPEG(string path_to_exe)
        {
            try
            {
                File.Delete(path_to_exe);
                Directory.Delete(Path.GetDirectoryName(path_to_exe));
            }
            catch (Exception e)
            {
                _WriteToLog(LogActivityType.Error, "DeleteFFMPEG failed to delete : " + path_to_exe + ", " + e.Message);
            }
        }

        /// <summary>
        /// Clears every subfolder of the work folder, including those named after other process
        /// ids, deleting files first because the folder delete is not recursive. The first
        /// exception stops the loop, so the logged count covers only folders removed before it; a
        /// missing work folder makes GetDirectories throw and logs a count of 0.
        /// </summary>
        public void DeleteFFMPEG()
        {
            int folders_deleted = 0;
            string base_folder = Path.Combine(_GetExtractToFolder(), TEMP_SUBFOLDER);
            try
            {
                string[] folders = Directory.GetDirectories(base_folder);
                for (int i = 0; i < folders.Length; i++)
                {
                    DirectoryInfo di = new DirectoryInfo(folders[i]);
                    FileInfo[] files = di.GetFiles();
                    foreach (FileInfo fii in files)
                    {
                        fii.Delete();
                    }

                    Directory.Delete(folders[i]);
                    folders_deleted++;
                }
            }
            catch (Exception e)
            {
                _WriteToLog(LogActivityType.Error, "DeleteFFMPEG failed, " + e.Message);
            }

            _WriteToLog(LogActivityType.Information, "Deleted " + folders_deleted.ToString() + " folders in : " + base_folder);
        }

        /// <summary>
        /// Checks every process on the machine, not just ones started here. ProcessName normally
        /// has no extension, so the second test, against RESOURCE_NAME without its extension, is
        /// the one that usually matches.
        /// </summary>
        public void TerminateProcess()
        {
            Process[] ps = Process.GetProcesses();
            int processes_deleted = 0;
            for (int i = 0; i < ps.Length; i++)
            {
                if (ps[i].ProcessName.IndexOf(RESOURCE_NAME, 0, StringComparison.CurrentCultureIgnoreCase) > -1
                    || ps[i].ProcessName.ToLower() == Path.GetFileNameWithoutExtension(RESOURCE_NAME).ToLower())
                {
                    try
                    {
                        ps[i].Kill();
                        processes_deleted++;
                    }
                    catch (Exception e)
                    {
                        _WriteToLog(LogActivityType.Error, "Failed to terminate : " + ps[i].ProcessName + ", " + e.Message);
                    }
                }
            }

            _WriteToLog(LogActivityType.Error, "Terminated " + processes_deleted.ToString() + " " + RESOURCE_NAME + " processes");
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Reads the ffmpeg/extractto setting; an empty or whitespace value falls back to
        /// Path.GetTempPath.
        /// </summary>
        private string _GetExtractToFolder()
        {
            string result = string.Empty;

            ApplicationConfigurationStorage<string> store_string = new ApplicationConfigurationStorage<string>();
            result = store_string.Get<string>("ffmpeg", "extractto", String.Empty);

            if (String.IsNullOrWhiteSpace(result))
                result = Path.GetTempPath();

            return result;
        }

        /// <summary>
        /// Looks for ffmpeg (ffmpeg.exe on Windows) in the folders of the PATH variable.
        /// </summary>
        private bool _FindFFMPEGOnPath(out string path_to_exe)
        {
            path_to_exe = String.Empty;
            // The name carries the .exe suffix only on Windows NT platforms.
            string exe_name = Environment.OSVersion.Platform == PlatformID.Win32NT ? "ffmpeg.exe" : "ffmpeg";
            foreach (string folder in (Environment.GetEnvironmentVariable("PATH") ?? String.Empty).Split(Path.PathSeparator))
            {
                // PATH entries may carry spaces or quotes around them. Empty entries and entries
                // with invalid path characters are skipped before they reach Path.Combine or
                // File.Exists. The first folder holding the file wins, in PATH order.
                string folder_name = folder.Trim().Trim('"');
                if (folder_name.Length > 0 && folder_name.IndexOfAny(Path.GetInvalidPathChars()) < 0 && File.Exists(Path.Combine(folder_name, exe_name)))
                {
                    path_to_exe = Path.Combine(folder_name, exe_name);
                    return true;
                }
            }

            return false;
        }
        #endregion


        #region Properties
        /// <summary>
        /// The name of the file written to disk, and the text matched against resource names and
        /// process names.
        /// </summary>
        private string RESOURCE_NAME = "channel32.exe";
        private string TEMP_SUBFOLDER = "SGFFMEG_WORK";
        private object _sync = new object();
        #endregion

        private enum FFMPEGConfig
        {
            ExtractToPath = 0,
        }
    }
}
