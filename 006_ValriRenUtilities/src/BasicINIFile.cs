using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ValriRen.Utilities
{
    public static class BasicINIFile
    {
        /// <summary>
        /// Very basic .INI file writing engine
        /// Adds new entries overwrites exising entries
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static bool Write(string filename, Dictionary<string,string> dictionary, out string error_message)
        {
            // section value, always doing 'main'
            string section = "[main]";
            // return value
            bool return_value = false;
            // First get current values if any and load them into a dictionary
            Dictionary<string, string> current_dictionary = Read(filename, out error_message);
            // Merge the supplied entries into the current values, overriding any current entries
            // for those keys.  Supplied values win.
            foreach (KeyValuePair<string, string> entry in dictionary)
            {
                // Supplied values win. Keys read from the file come back lowercased and trimmed,
                // while supplied keys are used as given. Sections, comments and blank lines from
                // the existing file are not kept; all entries are written under the single [main]
                // section.
                current_dictionary[entry.Key] = entry.Value;
            }
            // Convert dictionary to string
            string entries_string = string.Empty;
            foreach(KeyValuePair<string,string> entry in current_dictionary)
            {
                entries_string = entries_string + entry.Key + "=" + entry.Value + System.Environment.NewLine;
            }
            // Add main section and entries
            entries_string = section + System.Environment.NewLine + entries_string;
            // Write the file
            try
            {
                // false overwrites the whole file.
                using ( StreamWriter outfile = new System.IO.StreamWriter(filename, false) )
                {
                    outfile.Write(entries_string);
                    return_value = true;
                }
            }
            catch (Exception e)
            {
                error_message = e.Message;
            }
            // On success, error_message can still hold Read's message, for example file not found
            // on a first write.
            return return_value;
        }

        /// <summary>
        /// Lines starting with ';', '/' or an apostrophe are skipped; '#' lines are not. A line
        /// needs an '=' that is neither its first nor its last character. The key is the text
        /// before the first '=', lowercased and trimmed; the value is the rest, trimmed, and may
        /// contain '='. For example, " Host = a=b " gives host -&gt; "a=b". Section headers have no
        /// '=', so keys from all sections merge, and a later duplicate wins.
        /// </summary>
        public static Dictionary<string,string> Read(string filename, out string error_message)
        {
            Dictionary<string, string> return_value = new Dictionary<string, string>();
            error_message = string.Empty;
            // load the file
            try
            {
                if ( System.IO.File.Exists(filename) )
                {
                    // File to array
                    string[] config_values = System.IO.File.ReadAllLines(filename);
                    // Check if the array is not empty
                    if ( config_values.Length > 0 )
                    {
                        // For entry in array string[] line
                        for ( int i = 0; i < config_values.Length; i++ )
                        {
                            // Must not be a blank entry
                            if ( !string.IsNullOrWhiteSpace(config_values[i]) )
                            {
                                // Must be a valid entry containing an equals a character, not contain a semi colon at char 0
                                // unix style file
                                // Windows style file
                                // VB style File
                                if (
                                    (config_values[i].Contains('=')) &
                                    (!config_values[i].StartsWith(";")) &
                                    (!config_values[i].StartsWith("/")) &
                                    (!config_values[i].StartsWith("//")) & // Seemingly a windows .INI file - MS Does this for some crazy reason
                                    (!config_values[i].StartsWith("'")) )// VB Comments
                                {
                                    // Find first equals char
                                    int first_equals_index = config_values[i].IndexOf('=');
                                    // If location found for equals char and the index is not equal to the end of line
                                    // the string will be invalid
                                    if ( ( first_equals_index + 1 != config_values[i].Length ) &
                                        ( first_equals_index != 0 ) ) // Don't get mislead by a --blahblah=
                                    {
                                        // Key name = all text before first index of '=' 
                                        var key_name = config_values[i].Substring(0, first_equals_index);
                                        // Key must not be empty
                                        if ( !string.IsNullOrWhiteSpace(key_name) )
                                        {
                                            // reduce string to lower case
                                            key_name = key_name.ToLower();
                                            // all text after first index of '='
                                            return_value[key_name.Trim()] = config_values[i].Substring(first_equals_index + 1);
                                            // Remove extra spaces
                                            if ( !String.IsNullOrEmpty(return_value[key_name.Trim()] ) ) return_value[key_name.Trim()] = return_value[key_name.Trim()].Trim();
                                        }
                                    } // IF INVALID ENTRY DELIMITER
                                }
                            }
                        }
                    }
                    else error_message = "No valid entries in INI file, " + filename;
                }
                else error_message= "INI File Not Found, " + filename;
            }
            catch ( Exception e )
            {
                error_message = "INI File Error, filename : " + filename + ", "+ e.Message;
            }
            // Empty on a missing file or an error; error_message says which.
            return return_value;
        }
    }
}
