/*
 * Decides whether the installed .NET Framework meets a required version by reading the NDP setup
 * keys under the local machine registry. _DetectDotNet parses a major.minor number from one subkey
 * name. For a 4.x result, it can raise the number using the v4 Full Release value, which
 * CheckFor45DotVersion maps to a version. When the result falls short, it shows a message box.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;

namespace GarvoDor
{
    public class DetectDotNet
    {
        public static bool _DetectDotNet(double must_have_version)
        {
            var dp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
            var v = dp.GetSubKeyNames();
            // Takes the last name GetSubKeyNames returns, drops its first character and keeps at
            // most two dot-separated parts, so "v2.0.50727" gives 2.0 and "v4" gives 4.
            var parts = v[v.Length-1].Remove(0,1).Split('.');
            double version = Convert.ToDouble(parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0], System.Globalization.CultureInfo.InvariantCulture);
            int sp = Convert.ToInt32(dp.OpenSubKey(v[v.Length-1]).GetValue("SP", 0));

            // Any 4.x install is refined from the v4 Release value, so the result can become 4.5,
            // 4.51, 4.52 or 4.6, and otherwise stays as read.
            if (version >= 4.0){
                version =  Math.Max(version, Get45or451FromRegistry());
            }

            bool is_ok = (version >= must_have_version);

            // The box only informs; the caller still receives false and decides what to do.
            if (!is_ok)
            {
                var box = System.Windows.MessageBox.Show("This application requires Microsoft .Net " + must_have_version.ToString() + " or higher.\r\n"
                    , "Download and Install .Net"
                    , MessageBoxButton.OK
                    );
            }

            return is_ok;

        }


        // Checking the version using >= will enable forward compatibility.
        private static double Get45or451FromRegistry()
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                int h = 0;
                // If the key is missing or the value cannot be read, the exception is swallowed
                // and h stays 0, which maps to 0.0 and leaves the caller's version unchanged.
                try
                {
                   
                    h = Convert.ToInt32(ndpKey.GetValue("Release"));
                }
                catch (Exception) { }
                return CheckFor45DotVersion(h);
            }
        }
        private static double CheckFor45DotVersion(int releaseKey)
        {
            // Thresholds are tested from highest to lowest, so the first match wins; a value from
            // 379893 up to 393272 gives 4.52, and anything below 378389 gives 0.0.
            if (releaseKey >= 393273)
            {
                return 4.6;
            }
            if ((releaseKey >= 379893))
            {
                return 4.52;
            }
            if ((releaseKey >= 378675))
            {
                return 4.51;
            }
            if ((releaseKey >= 378389))
            {
                return 4.5;
            }
            return 0.0;
        }

    }
}
