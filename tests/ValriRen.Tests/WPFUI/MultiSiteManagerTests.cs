/*
 * Checks that MultiSiteManager keeps groups, their sites with camera numbers, and camera names per
 * site, and that each change persists so a newly created manager sees it. Every test calls
 * TestStorage.Init and puts a GUID into its group and site names, so entries saved by other tests
 * or runs cannot match.
 */
using System;
using System.Collections.Generic;
using ValriRen.WPF.UI;
using Xunit;

namespace ValriRen.Tests.WPFUI
{
    public class MultiSiteManagerTests
    {
        [Fact]
        public void GroupsSitesAndCameraNamesPersistForANewManager()
        {
            TestStorage.Init();
            string group = "Group " + Guid.NewGuid().ToString("N"), renamed = group + " renamed";
            string site_a = "SiteA " + group, site_b = "SiteB " + group;
            MultiSiteManager manager = new MultiSiteManager();
            Assert.True(manager.AddGroup(group));
            // Group names are compared without regard to letter case, so the upper-case duplicate
            // is refused.
            Assert.False(manager.AddGroup(group.ToUpper()));
            Assert.True(manager.AddSite(group, site_a, 1));
            // Adding the same site again with another camera adds to that site's list, so site_a
            // ends with cameras 1 and 2.
            Assert.True(manager.AddSite(group, site_a, 2));
            Assert.True(manager.AddSite(group, site_b, 0));
            manager.SetCameraNames(site_a, new Dictionary<int, string> { { 1, "Door" }, { 2, "Yard" } });
            // The group is renamed before reopening, so the reopened manager knows only the new
            // name, with the sites and cameras under it.
            Assert.True(manager.RenameGroup(group, renamed));

            MultiSiteManager reopened = new MultiSiteManager();
            Dictionary<string, List<int>> sites;
            Assert.DoesNotContain(group, reopened.GetGroups());
            Assert.True(reopened.GetSites(renamed, out sites));
            Assert.Equal(new[] { 1, 2 }, sites[site_a]);
            Assert.Equal(new[] { 0 }, sites[site_b]);
            Assert.Equal("Yard", reopened.GetCameraNames(site_a)[2]);

            reopened.RemoveSite(renamed, site_b);
            List<int> cameras;
            // A fresh manager each time shows that RemoveSite and RemoveGroup are saved, not only
            // applied in memory.
            Assert.False(new MultiSiteManager().GetSite(renamed, site_b, out cameras));
            reopened.RemoveGroup(renamed);
            Assert.False(new MultiSiteManager().GroupExists(renamed));
        }

        [Fact]
        public void RenameSiteRenamesTheSiteInItsGroup()
        {
            TestStorage.Init();
            string group = "Group " + Guid.NewGuid().ToString("N"), site = "Site " + group;
            MultiSiteManager manager = new MultiSiteManager();
            Assert.True(manager.AddGroup(group));
            Assert.True(manager.AddSite(group, site, 3));
            // RenameSite takes no group name; the checks show the site is renamed within the group
            // it was added to.
            manager.RenameSite(site, site + " renamed");

            List<int> cameras;
            Assert.False(new MultiSiteManager().GetSite(group, site, out cameras));
            Assert.True(new MultiSiteManager().GetSite(group, site + " renamed", out cameras));
            Assert.Equal(new[] { 3 }, cameras);
        }

        [Fact]
        public void GroupNameInAnotherLetterCaseFindsTheGroup()
        {
            TestStorage.Init();
            string group = "Group " + Guid.NewGuid().ToString("N"), site = "Site " + group;
            MultiSiteManager manager = new MultiSiteManager();
            Assert.True(manager.AddGroup(group));
            // The site is added through the upper-case form of the group name and read back
            // through the original form.
            Assert.True(manager.AddSite(group.ToUpper(), site, 4));

            List<int> cameras;
            Assert.True(manager.GetSite(group, site, out cameras));
            Assert.Equal(new[] { 4 }, cameras);
        }
    }
}
