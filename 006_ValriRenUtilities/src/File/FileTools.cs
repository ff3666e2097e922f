using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ValriRen.Utilities.File
{
    public static class FileTools
    {
        /// <summary>
        /// remove invalid file chars from supplied file name
        /// </summary>
        /// <param name="filename">file name</param>
        public static string RemoveInvalidFileNameChars(string filename)
        {
            // Invalid characters become underscores, e.g. "a:b?c" gives "a_b_c".
            return RemoveInvalidFileNameChars(filename, '_');
        }

        /// <summary>
        /// remove invalid file chars from supplied file name and replace with supplied character
        /// </summary>
        /// <param name="filename">file name</param>
        public static string RemoveInvalidFileNameChars(string filename, char replacement)
        {
            // if supplied object is not empty
            if (!string.IsNullOrEmpty(filename))
            {
                // get invalid file name chars
                char[] invalid_chars = Path.GetInvalidFileNameChars();

                // create a generic list from the char array
                List<char> invalid_char_list = new List<char>(invalid_chars);

                // replace all invalid chars with the replacement character
                for (int i = 0; i < filename.Length; i++)
                {
                    // if invalid char found then replace with specified replace character
                    if (invalid_char_list.Contains(filename[i]))
                        filename = filename.Replace(filename[i], replacement);
                }
            }
            // Null or empty input is returned as given. Each swap replaces every copy of one
            // invalid character with one replacement character, so the length never changes while
            // the loop indexes the string.
            return filename;
        }
    }
}
