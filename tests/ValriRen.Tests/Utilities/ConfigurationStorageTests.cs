/*
 * Round-trips ConfigurationStorage through files in a fresh temporary folder: one instance sets
 * values and saves, then a second instance opened on the same folder and application name loads
 * and reads them. Each test uses a random folder and a GUID application name, so files and the
 * application-named mutex are not shared between tests, and the folder is removed in finally. The
 * last test holds a mutex with the application's name on another thread and expects Save to fail
 * without writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ValriRen.Utilities;
using Xunit;

namespace ValriRen.Tests.Utilities
{
    public class ConfigurationStorageTests
    {
        private static ConfigurationStorage _Open(string folder, string application)
        {
            // With BackupOnSave on, a "[BACKUP]" copy sits next to the primary file after a save,
            // which the corruption test relies on.
            ConfigurationStorage storage = new ConfigurationStorage { ApplicationName = application, BackupOnSave = true };
            storage.SetFolderName(folder);
            return storage;
        }

        [Fact]
        public void SavedSettingsLoadInANewInstance()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string application = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                ConfigurationStorage storage = _Open(folder, application);
                storage.Set("name", "value");
                storage.SetPrivate("list", new List<string> { "a", "b" });
                Assert.True(storage.Save());

                ConfigurationStorage loaded = _Open(folder, application);
                Assert.True(loaded.Load());
                Assert.Equal("value", loaded.Get("name", "default"));
                // Private values keep their type: the list comes back as a List<string> with the
                // same items.
                Assert.Equal(new[] { "a", "b" }, loaded.GetPrivate<List<string>>("list", null));
                Assert.Equal("default", loaded.Get("missing", "default"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ACorruptedPrimaryLoadsFromTheBackupAndIsRestored()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string application = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                ConfigurationStorage storage = _Open(folder, application);
                storage.Set("name", "value");
                Assert.True(storage.Save());
                string primary = Path.Combine(storage.GetFolderName(), storage.Filename);
                // Three bytes overwrite the saved primary and corrupt it.
                File.WriteAllBytes(primary, new byte[] { 1, 2, 3 });

                ConfigurationStorage loaded = _Open(folder, application);
                Assert.True(loaded.Load());

                Assert.Equal("value", loaded.Get("name", "default"));
                // After the load, the primary is expected to be byte-equal to the backup, that is,
                // restored from it.
                Assert.Equal(File.ReadAllBytes(primary + "[BACKUP]"), File.ReadAllBytes(primary));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AKeySetAndThenDeletedIsNotSaved()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string application = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                ConfigurationStorage storage = _Open(folder, application);
                Assert.True(storage.Save());
                storage.Set("name", "value");
                storage.Delete("name");
                Assert.True(storage.Save());

                ConfigurationStorage loaded = _Open(folder, application);
                Assert.True(loaded.Load());
                Assert.Equal("default", loaded.Get("name", "default"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SaveFailsAndWritesNothingWhileAnotherHolderKeepsTheLock()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string application = "Test" + Guid.NewGuid().ToString("N");
            ManualResetEventSlim held = new ManualResetEventSlim(), release = new ManualResetEventSlim();
            // The mutex is taken and released on one dedicated thread, because a Mutex belongs to
            // the thread that acquired it and only that thread may release it.
            Thread holder = new Thread(() => { using (Mutex mutex = new Mutex(true, application)) { held.Set(); release.Wait(); mutex.ReleaseMutex(); } });
            holder.Start();
            try
            {
                Assert.True(held.Wait(5000));
                ConfigurationStorage storage = _Open(folder, application);
                storage.Set("name", "value");

                Assert.False(storage.Save());
                // Nothing may be written while the lock is held, so the primary file must not
                // exist.
                Assert.False(File.Exists(Path.Combine(storage.GetFolderName(), storage.Filename)));
            }
            finally
            {
                release.Set();
                holder.Join();
                // The folder exists only if something created it, so it is checked before it is
                // deleted.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
