using System;
using System.Threading;
using ValriRen.Utilities.CustomCollections;
using Xunit;

namespace ValriRen.Tests.Utilities
{
    public class TimedHashTableTests
    {
        [Fact]
        public void AnExpiredEntryRaisesTimeExpiredAndIsRemoved()
        {
            // Entries expire after 50 ms and the table checks every 20, so expiry should come well
            // inside the 5-second wait.
            TimedHashTable table = new TimedHashTable { CheckInterval = 20, ExpirationTime = TimeSpan.FromMilliseconds(50) };
            ManualResetEventSlim removed = new ManualResetEventSlim();
            object expired_key = null;
            table.TimeExpired += (sender, e) => expired_key = e.Key;
            // The test waits on AfterTimeExpired rather than TimeExpired, so ContainsKey is only
            // checked once removal has had its turn.
            table.AfterTimeExpired += (sender, e) => removed.Set();

            table.Add("session", 1);

            Assert.True(removed.Wait(5000));
            Assert.Equal("session", expired_key);
            Assert.False(table.ContainsKey("session"));
        }

        [Fact]
        public void CancelRemovalKeepsTheEntry()
        {
            TimedHashTable table = new TimedHashTable { CheckInterval = 20, ExpirationTime = TimeSpan.FromMilliseconds(50) };
            // Two expirations are needed: a second report for the same key shows the entry
            // outlived the first. The IsSet guard is there because Signal throws once the count
            // reaches zero, and the event keeps firing.
            CountdownEvent expirations = new CountdownEvent(2);
            table.TimeExpired += (sender, e) =>
            {
                e.CancelRemoval = true;
                if (!expirations.IsSet)
                    expirations.Signal();
            };

            table.Add("session", 1);

            Assert.True(expirations.Wait(5000));
            Assert.True(table.ContainsKey("session"));
        }
    }
}
