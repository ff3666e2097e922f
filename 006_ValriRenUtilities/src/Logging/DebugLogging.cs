/*
 * Writes caller-tagged messages to the debug output and, when enabled, to daily text log files
 * under a folder in the application settings folder. Each message is tagged with the calling
 * code's module, source file, method and line number. The DEBUG define at the top keeps the
 * Debug.WriteLine call compiled into this file even in builds without that symbol. The
 * TextFileLogWriter is created on the first file write and reused afterwards. Each module writes
 * into its own subfolder of the shared base folder.
 */
#define DEBUG

using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ValriRen.Utilities.Logging
{
    public class DebugLogging
    {
        /// <summary>
        /// Name of the subfolder, under the application settings folder, that holds every module's
        /// log folder.
        /// </summary>
        private const string THIS_APPLICATION_NAME = "Debug Log Files";

        #region Properties
        private bool _Enabled = true;
        /// <summary>
        /// Enabled and DebugLoggingEnabled read and write the same field. Both switch only the
        /// debug-output line in WriteToLog; text file logging has its own switch.
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public bool TextFileLoggingEnabled { get; set; }

        public bool DebugLoggingEnabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        /// <summary>
        /// Placed after the date in each daily log file name. When it is empty, the name ends in a
        /// space before the extension.
        /// </summary>
        public string LogFilePostfix { get; set; }
        #endregion

        /// <summary>
        /// Stays null while the module folder cannot be created, so each later file write tries to
        /// create it again.
        /// </summary>
        TextFileLogWriter _textLog = null;
        string _text_folder = string.Empty;
        /// <summary>
        /// Set once, from the module of the first caller that writes to file. Later callers from
        /// other modules still write into this folder.
        /// </summary>
        string _app_folder = string.Empty;
        
        public DebugLogging()
        {
            LogFilePostfix = string.Empty;
            _Enabled = true;
            TextFileLoggingEnabled = false;
            _text_folder = Path.Combine(Folder.GetApplicationSettingsFolder(), THIS_APPLICATION_NAME);
        }

        /// <summary>
        /// Deletes this application defined log folder.
        /// </summary>
        public void DeleteThisApplicationsLogs()
        {
            if (Directory.Exists(_text_folder))
            {
                CallingMethodDetails cmd = _GetMethodDetails();

                try
                {
                    // The module name is that of the code calling this method, so only that
                    // module's subfolder and its contents are removed. Failures are ignored.
                    Directory.Delete(Path.Combine(_text_folder, cmd.ApplicationName), true);
                }
                catch (Exception)
                {
                }
            }
        }

        public void DeleteAllLogs()
        {
            if (Directory.Exists(_text_folder))
            {
                try
                {
                    // One try block covers every deletion, so the first failure stops the rest.
                    // The base folder itself is kept.
                    string[] all_dirs = Directory.GetDirectories(_text_folder);
                    string[] all_files = Directory.GetFiles(_text_folder);

                    for (int x = 0; x < all_dirs.Length; x++)
                    {
                        // Each folder is deleted together with everything it contains.
                        Directory.Delete(all_dirs[x], true);
                    }

                    for (int x = 0; x < all_files.Length; x++)
                    {
                        System.IO.File.Delete(all_files[x]);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns this applications logging folder.
        /// </summary>
        /// <returns></returns>
        public string GetThisApplicationsLoggingFolder()
        {
            CallingMethodDetails cmd = _GetMethodDetails();

            // The path is returned whether or not the folder exists yet.
            return Path.Combine(_text_folder, cmd.ApplicationName);
        }

        public string GetLoggingFolder()
        {
            return _text_folder;
        }

        /// <summary>
        /// Writes a debug file with the passed message.
        /// </summary>
        /// <param name="message"></param>
        public void WriteToLog(string message)
        {
            if (string.IsNullOrEmpty(message))
                message = "this logger : Nothing To Write";

            if (_Enabled)
            {
                CallingMethodDetails cmd = _GetMethodDetails();

                // A message shorter than 50 characters is padded with dots. For example, "Started"
                // gets 43 dots before the bracketed module, file, method and line of the caller.
                Debug.WriteLine(message.PadRight(50, '.') + " [" + cmd.ApplicationName + "." + cmd.ClassFileName + "." + cmd.MethodName + "." + cmd.LineNumber.ToString() + "]");
            }
            
            if(TextFileLoggingEnabled)
            {
                if (_textLog == null)
                {
                    if (!Directory.Exists(_text_folder))
                    {
                        try
                        {
                            Directory.CreateDirectory(_text_folder);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    CallingMethodDetails cmd = _GetMethodDetails();

                    if (Directory.Exists(_text_folder))
                    {
                        if (!Directory.Exists(Path.Combine(_text_folder, cmd.ApplicationName)))
                        {
                            try
                            {
                                Directory.CreateDirectory(Path.Combine(_text_folder, cmd.ApplicationName));
                            }
                            catch (Exception)
                            {
                            }
                        }                        
                    }

                    if (Directory.Exists(Path.Combine(_text_folder, cmd.ApplicationName)))
                    {
                        // The per-application subfolder is kept separately, so _text_folder stays
                        // the shared base for GetLoggingFolder and the delete methods.
                        _app_folder = Path.Combine(_text_folder, cmd.ApplicationName);
                        _textLog = new TextFileLogWriter();
                        _textLog.AutoSaveDateTime = true;
                        _textLog.Delimiter = ",";
                    }
                }

                if (_textLog != null)
                {
                    CallingMethodDetails cmd = _GetMethodDetails();

                    // The date in the name starts a new file each day for each postfix.
                    string log_file_name = "DebugLog " + DateTime.Now.ToString("yyyy MM dd") + " " + LogFilePostfix + ".log";

                    _textLog.FileName = Path.Combine(_app_folder, log_file_name);
                    // Columns are padded to 30, 8 and 40 characters, so entries line up whenever
                    // each value is shorter than its width.
                    _textLog.AddEntry(cmd.ApplicationName, cmd.ClassFileName.PadRight(30) + cmd.LineNumber.ToString().PadRight(8) + cmd.MethodName.PadRight(40) + message);
                }
            }
        }

        private CallingMethodDetails _GetMethodDetails()
        {
            // Frame 0 is this method and frame 1 is the public logger method that called it, so
            // frame 2 is the code that called the logger. The file name and line number are
            // available only when symbols are present; otherwise they are null and 0.
            StackFrame sf = new StackFrame(2, true);
            MethodBase mb = sf.GetMethod();
            string method_name = mb != null ? mb.Name : string.Empty;
            
            string class_name = sf.GetFileName();

            if (class_name != null)
                class_name = Path.GetFileName(class_name);

            int line_num = sf.GetFileLineNumber();

            CallingMethodDetails details = new CallingMethodDetails();
            // The module name is the file name of the caller's module. It serves as the
            // application name and as the log subfolder name.
            details.ApplicationName = string.IsNullOrEmpty(mb.Module.Name) ? "N/A" : mb.Module.Name;
            details.ClassFileName = string.IsNullOrEmpty(class_name) ? "N/A" : class_name;
            details.LineNumber = line_num;
            details.MethodName = string.IsNullOrEmpty(method_name) ? "N/A" : method_name;
            return details;
        }

        private class CallingMethodDetails
        {
            public string MethodName { get; set; }

            public int LineNumber { get; set; }

            public string ApplicationName { get; set; }

            public string ClassFileName { get; set; }
        }
    }
}
