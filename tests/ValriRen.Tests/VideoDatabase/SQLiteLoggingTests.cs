using System;
using System.Collections.Generic;
using ValriRen.NVR;
using ValriRen.NVR.Database;
using Xunit;

namespace ValriRen.Tests.VideoDatabase
{
    public class SQLiteLoggingTests
    {
        [Fact]
        public void ALogRowAddedIsFoundInItsTimeRange()
        {
            TestStorage.Init();
            SQLiteLoggingDataAccess store = new SQLiteLoggingDataAccess();
            string key = "sqlite-" + Guid.NewGuid().ToString("N");
            DateTime time = new DateTime(2021, 3, 5, 10, 0, 0);
            var filter = new Dictionary<bool, List<string>> { { true, new List<string> { key } } };

            store.AddNew(new LoggingBase.LogActivity("SQLiteLoggingTests", time, "Error", key, "disk full"));

            var found = store.Find(time.AddMinutes(-1), time.AddMinutes(1), "ASC", "all", filter, string.Empty, 0, 10);
            Assert.Single(found);
            Assert.Equal("disk full", found[0].ActivityMessage);
            Assert.Empty(store.Find(time.AddMinutes(1), time.AddMinutes(2), "ASC", "all", filter, string.Empty, 0, 10));
        }
    }
}
