using System.Reflection;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// The version the programs show in their window titles.
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// The assembly version of the running program, e.g. "1.0.0.0"; the library's own when no
        /// program assembly is known.
        /// </summary>
        public static string GetVersion()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(Version).Assembly).GetName().Version.ToString();
        }
    }
}
