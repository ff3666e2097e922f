/*
 * Tests SubstitutionHandler, which replaces $-delimited tags in a clip file-name template with
 * values from a bookmark.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using ValriRen.WPF.UI.ClipOutput;
using VideoClipBuilder.Common;
using Xunit;

namespace ValriRen.Tests.WPFUI
{
    public class ClipFileNameTests
    {
        [Fact]
        public void TimeFormatsAreOfferedAndMonthNamesOutsideMay()
        {
            // Only attribute arrays with a third element carry tag text.
            string[] tags = new SubstitutionHandler().GetAtrributes().Where(a => a.Length > 2).Select(a => a[2]).ToArray();
            Assert.Contains("$ST$HH-mm$", tags);
            Assert.Contains("$ED$MMM dd yyyy$", tags);
            // The expected result depends on the current month, so this assertion changes in May.
            Assert.Equal(DateTime.Now.Month != 5, tags.Contains("$SD$MMMM dd yyyy$"));
        }

        [Fact]
        public void TagsAreReplacedByTheBookmarksValues()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the month name as "March". The old culture is restored
            // in finally because the setting stays on the thread for later tests.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                BookmarkDetails bookmark = new BookmarkDetails { CameraName = "Lobby", StartDate = new DateTime(2023, 3, 14, 9, 5, 0) };
                // $cname gives Lobby, $SD$MMMM dd yyyy$ gives March 14 2023, and $ST$HH-mm$ gives
                // 09-05.
                Assert.Equal("Lobby March 14 2023 09-05", new SubstitutionHandler().DoSubstitutions("$cname $SD$MMMM dd yyyy$ $ST$HH-mm$", bookmark));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
