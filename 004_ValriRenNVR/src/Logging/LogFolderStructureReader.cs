using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ValriRen.NVR.LogReader;

namespace ValriRen.NVR.Logging
{
    /// <summary>
    /// Reads the log folders that LogFolderStructureWriter fills: folder/year/month/day/hour/"Minute mm.txt",
    /// one entry a line as LogActivity.ToString writes it.
    /// </summary>
    public class LogFolderStructureReader : ILogFolderStructureReader
    {
        #region Folder Trees
        public List<FolderInfo> GetDebugLogFolderInfo()
        {
            return _GetFolderInfo(new Constants().APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER);
        }

        public List<FolderInfo> GetApplicationLogFolderInfo()
        {
            return _GetFolderInfo(new Constants().APPLICATION.FOLDERS.APPLICATION_LOGS_FOLDER);
        }

        /// <summary>
        /// The year folders of the log folder, each holding its months, days, hours and minute files.
        /// A log folder not written yet gives an empty list.
        /// </summary>
        private static List<FolderInfo> _GetFolderInfo(string log_folder)
        {
            List<FolderInfo> years = new List<FolderInfo>();
            if (Directory.Exists(log_folder))
                _AddFolders(log_folder, DatePart.Year, years);
            return years;
        }

        /// <summary>
        /// Adds the numbered sub folders of folder as date_part; other folders and files are not
        /// part of the layout and are passed over.
        /// </summary>
        private static void _AddFolders(string folder, DatePart date_part, List<FolderInfo> folders)
        {
            foreach (string sub_folder in Directory.GetDirectories(folder))
            {
                int number;
                if (!int.TryParse(Path.GetFileName(sub_folder), out number))
                    continue;

                FolderInfo folder_info = new FolderInfo(date_part, number);
                if (date_part == DatePart.Hour)
                {
                    foreach (string file in Directory.GetFiles(sub_folder, "Minute *.txt"))
                    {
                        // The writer pads the minute with a space: "Minute  5.txt".
                        int minute;
                        if (!int.TryParse(Path.GetFileNameWithoutExtension(file).Substring("Minute ".Length), out minute))
                            minute = -1;
                        folder_info.GetFiles().Add(new FileItem(minute, file));
                    }
                    folder_info.GetFiles().Sort((a, b) => a.DateTimeNumber.CompareTo(b.DateTimeNumber));
                }
                else
                {
                    _AddFolders(sub_folder, date_part + 1, folder_info.GetFolders());
                }
                folders.Add(folder_info);
            }
            folders.Sort((a, b) => a.DateTimeNumber.CompareTo(b.DateTimeNumber));
        }
        #endregion

        #region Log Files
        /// <summary>
        /// Each line "type|time|class|key|message" becomes one activity; the message keeps any "|"
        /// it holds. A line that does not start an entry continues the message of the entry before.
        /// </summary>
        public List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename)
        {
            List<LoggingBase.LogActivity> activities = new List<LoggingBase.LogActivity>();
            // The writer may be appending to the file of the current minute.
            using (FileStream fs = new FileStream(full_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] fields = line.Split(new char[] { '|' }, 5);
                    DateTime time;
                    if (fields.Length == 5 && DateTime.TryParseExact(fields[1], "yyyy/MM/dd HH:mm:ss.ffff", CultureInfo.CurrentCulture, DateTimeStyles.None, out time))
                        activities.Add(new LoggingBase.LogActivity(fields[2], time, fields[0], fields[3], fields[4]));
                    else if (activities.Count > 0)
                        activities[activities.Count - 1].ActivityMessage += Environment.NewLine + line;
                }
            }
            return activities;
        }

        public List<LoggingBase.LogActivity> ReadParseLogFile(List<FileItem> file_items)
        {
            List<LoggingBase.LogActivity> activities = new List<LoggingBase.LogActivity>();
            foreach (FileItem file_item in file_items)
                activities.AddRange(ReadParseLogFile(file_item.FullPath));
            return activities;
        }
        #endregion
    }
}
