using System.IO;
using System.ServiceModel;
using ClipServer;
using ValriRen.Tests.WCF;
using ValriRen.WPF.UI;
using VideoClipBuilder.Common;
using Xunit;
using VideoClipServerInfo = ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo;

namespace ValriRen.Tests.WPFUI
{
    /// <summary>
    /// ExistingServerBookmarks calls the clip server over REST (WCFClientHelper's default binding), which Mono's WCF
    /// serves for IClipStatus. Reload is not run: GetBookmark returns a BookmarkDetails, whose WPF-typed Snapshot
    /// stops DataContractSerializer under Mono.
    /// </summary>
    // Mono's WCF keeps its HTTP listeners in a table that is not safe for hosts opened at once: the classes that
    // open WCF hosts over HTTP share one collection, so they run one after another.
    [Collection("WCF HTTP hosts")]
    public class ClipServerTests
    {
        [Fact]
        public void DeletingAServerBookmarkRemovesItFromTheServer()
        {
            TestStorage.Init();
            int port = WCFHelperTests.FreePort();
            string folder = Path.Combine(TestStorage.Root, "ClipServer." + Path.GetRandomFileName());
            ClipStatusService service = new ClipStatusService(folder, 5900, 3, 0, string.Empty);
            BookmarkDetails kept = new BookmarkDetails(), deleted = new BookmarkDetails();
            service.AddBookmark(kept, true);
            service.AddBookmark(deleted, false);
            ServiceHost host = ClipServer.Program.Open(service, port, true);
            try
            {
                ExistingServerBookmarks bookmarks = new ExistingServerBookmarks();
                bookmarks.Delete(deleted.ID, new VideoClipServerInfo { IPAddress = "127.0.0.1", Port = port });

                Assert.Null(bookmarks.ErrorMessage);
                Assert.Equal(new[] { kept.ID }, service.GetStatusList());
            }
            finally
            {
                host.Close();
            }
        }
    }
}
