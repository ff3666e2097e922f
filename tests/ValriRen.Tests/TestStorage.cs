using System.IO;
using ValriRen.NVR;

namespace ValriRen.Tests
{
    /// <summary>
    /// Points the library's application-wide storage at one temporary folder for the whole test run. Call Init()
    /// before a test touches Constants, Log or SystemStorage: they keep the folders of their first use.
    /// </summary>
    public static class TestStorage
    {
        public static readonly string Root;

        static TestStorage()
        {
            Root = Path.Combine(Path.GetTempPath(), "ValriRen.Tests." + Path.GetRandomFileName());
            Directory.CreateDirectory(Root);
            Constants.ApplicationWideStorageFolderRoot = Root;
        }

        public static void Init()
        {
        }
    }
}
