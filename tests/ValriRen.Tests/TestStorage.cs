using System;
using System.IO;
using ValriRen.NVR;

namespace ValriRen.Tests
{
    /// <summary>
    /// Points the library's application-wide storage, and the per-user data folder (under Mono LocalApplicationData
    /// follows XDG_DATA_HOME) that ConfigurationStorage uses by default, at one temporary folder for the whole test
    /// run. Call Init() before a test touches Constants, Log or SystemStorage: they keep the folders of their first use.
    /// </summary>
    public static class TestStorage
    {
        public static readonly string Root;

        static TestStorage()
        {
            Root = Path.Combine(Path.GetTempPath(), "ValriRen.Tests." + Path.GetRandomFileName());
            Directory.CreateDirectory(Root);
            Constants.ApplicationWideStorageFolderRoot = Root;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "UserData"));
        }

        public static void Init()
        {
        }
    }
}
