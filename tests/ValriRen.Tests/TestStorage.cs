using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using ValriRen.NVR;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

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

        /// <summary>
        /// Runs when the test assembly loads: the storage root is set before any test runs, and the thread pool
        /// starts with enough threads that tests blocking on servers in parallel do not starve each other.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            ThreadPool.SetMinThreads(32, 32);
            Init();
        }
    }
}
