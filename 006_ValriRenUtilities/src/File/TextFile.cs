using System;
using System.IO;

namespace ValriRen.Utilities.File
{
    /// <summary>
    /// Provides text file reading facilities
    /// </summary>
    public class TextFile
    {
        private string _ErrorMessage; // variable container for class property

        /// <summary>
        /// contains the last reported error message
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
            }
        }

        /// <summary>
        /// Read all text from the file
        /// </summary>
        /// <param name="filename">Name of the file to read from</param>
        /// <param name="contents">Reference to a variable to contain the file contents</param>
        /// <returns>True if successful otherwise false</returns>
        public bool ReadAll(string filename, out string contents)
        {
            // Starts empty, so a file that cannot be opened yields "", while a failure part way
            // through leaves the lines read so far.
            contents = string.Empty;
            bool result = true;
            try
            {

                // StreamReader picks the encoding from a byte order mark and otherwise reads
                // UTF-8.
                using (StreamReader sr = new StreamReader(filename))
                {
                    String line;
                    // Read lines from the file until the end of 
                    // the file is reached.
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Every line, the last included, ends with Environment.NewLine, so "\n"
                        // endings become "\r\n" on Windows and a file without a final newline
                        // gains one.
                        contents += line + Environment.NewLine;
                    }

                }

            }
            catch (Exception e)
            {
                // Keep the reason of the failure.
                _ErrorMessage = e.Message;
                // The message is only set on failure and never cleared, so the return value, not
                // ErrorMessage, tells whether this call worked.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Write all of the "contents" to the "filename"
        /// </summary>
        /// <param name="filename">Name of the file to write to</param>
        /// <param name="contents">The file contents</param>
        /// <returns>True if successful otherwise false</returns>
        public bool WriteAll(string filename, string contents)
        {
            bool result = true;
            // StreamWriter with a path replaces any existing file and writes UTF-8 without a byte
            // order mark.
            try
            {
                // Create an instance of StreamWriter to write text to a file.
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    // Write all of the contents to the file
                    sw.Write(contents);
                }
            }
            catch (Exception e)
            {
                _ErrorMessage = e.Message;
                result = false;
            }
            return result;
        }
    }
}
