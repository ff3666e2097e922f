using System;

namespace ValriRen.Utilities.SystemTools
{
    /// <summary>
    /// Checks of the operating system the program runs on.
    /// </summary>
    public static class OperatingSystem
    {
        /// <summary>
        /// True on Windows XP (Windows NT 5.x), false elsewhere.
        /// </summary>
        public static bool IsWindowsXP()
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 5;
        }
    }
}
