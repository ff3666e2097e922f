/*
 * Path helpers for the local application data folder, expanding a fixed set of lowercase %token%
 * names into real folders, and checking that a path is a directory.
 */
using System;
using System.IO;

namespace ValriRen.Utilities {
    public class Folder
    {
        #region STATIC
        /// <summary>
        /// Route information to store files
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationSettingsFolder()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
        #endregion

        #region SHARED
        public static string ReplaceSystemVariables(string system_var)
        {
            if ( !string.IsNullOrEmpty(system_var) )
            {
                // Only strings with a %, \ or / are expanded and made absolute. A bare name such
                // as "config" comes back unchanged.
                if ( ( system_var.Contains("%") | system_var.Contains(@"\") ) | ( system_var.Contains(@"/") ) )
                {
                    // String.Replace is case-sensitive, so only these exact lowercase tokens
                    // match; "%Windows%" stays in the string.
                    system_var = system_var.Replace("%windows%",
                        Environment.GetEnvironmentVariable("systemroot"));

                    if ( system_var.Contains("%programfiles%") )
                    {
                        // Uses the 32-bit Program Files folder when that variable is set, and
                        // otherwise falls back to the platform's Program Files folder.
                        var foldername = Environment.GetEnvironmentVariable("ProgramFiles(x86)");

                        if ( string.IsNullOrEmpty(foldername) )
                            foldername = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                        system_var = system_var.Replace("%programfiles%", foldername);
                    }

                    system_var = system_var.Replace("%appdata%",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

                    system_var = system_var.Replace("%system32%",
                        Environment.GetFolderPath(Environment.SpecialFolder.System));

                    system_var = system_var.Replace("%mydocuments%",
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal));

                    // Relative results are resolved against the current working directory, and
                    // invalid path characters throw here.
                    system_var = Path.GetFullPath(system_var);
                }

            }

            return system_var;
        }


        public static Boolean IsFolder(string path)
        {
            var success = false;
            if ( Directory.Exists(path) )
            {
                // The attribute test repeats the directory check on the result of
                // Directory.Exists.
                var attr = System.IO.File.GetAttributes(path);
                if ( ( attr & FileAttributes.Directory ) == FileAttributes.Directory )
                {
                    success = true;
                }
            }

            return success;
        }
        #endregion
    }

}
