/*
 * Appends one delimited text line per call to the file named by FileName. The file is opened and
 * closed on each call. A date and time stamp can be put before the title. A failed write returns
 * false and records the file name and exception text in ErrorMessage instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ValriRen.Utilities.Logging
{
    /// <summary>
    /// TextFileLogWriter, this clas assists in writing to text files as log files.
    /// </summary>
    public class TextFileLogWriter
    {
        private string _Delimiter = ",";
        public string Delimiter
        {
            get { return _Delimiter; }
            set { _Delimiter = value; }
        }

        private bool _AutoSaveDateTime = true;
        public bool AutoSaveDateTime
        {
            get { return _AutoSaveDateTime; }
            set { _AutoSaveDateTime = value; }
        }

        private int _MaximumLines = 2000;
        public int MaximumLines
        {
            get { return _MaximumLines; }
            set { _MaximumLines = value; }
        }

        private string _FileName = string.Empty;
        /// <summary>
        /// Returns this log manager control file name.
        /// </summary>
        public string FileName
        {
            get { return _FileName; }

            set
            {
                _FileName = value;
            }
        }        

        private string _ErrorMessage = string.Empty;
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; }
        }

        public bool AddEntry(string title, string message)
        {
            bool Result = false;

            // An empty FileName returns false without writing anything or setting ErrorMessage.
            if (!string.IsNullOrEmpty(_FileName))
            {
                try
                {                    
                    // Opening in append mode creates the file when it is missing and adds to its
                    // end. The using block closes the file after every entry.
                    using (StreamWriter writer = new StreamWriter(_FileName, true))
                    {
                        string date_time = string.Empty;

                        if (_AutoSaveDateTime)
                        {
                            // this feature will automatically add date and time prepended to the log entry.
                            date_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff") + _Delimiter + " ";
                        }

                        if (string.IsNullOrEmpty(title))
                            title = "No Title";

                        // With delimiter "," and time stamping on, title "App" and message "Ready"
                        // give the time stamp followed by ", App, Ready".
                        string entry = date_time + title + _Delimiter + " " + message;

                        writer.WriteLine(entry);
                        Result = true;
                    }
                }
                catch (Exception ex)
                {
                    Result = false;
                    // ErrorMessage keeps the last failure and is not cleared by later successful
                    // writes.
                    _ErrorMessage = "File: " + _FileName + ", " + ex.Message;
                }
            }            
            return Result;
        }

        private int CountLines(StreamReader reader)
        {
            char[] buffer = new char[1024 * 32];
            // Counting starts at 1 and adds one for each line feed. Empty text gives 1, and
            // "a\nb\n" gives 3.
            int count = 1;
            int read;

            while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] == '\n')
                    {
                        count++;
                    }
                }
            }

            return count;
        }
    }
}
