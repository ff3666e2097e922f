using System.IO;
using System.Linq;
using ValriRen.NVR.UI.FileFolderBrowser;
using Xunit;

namespace ValriRen.Tests.UI
{
    public class FileBrowserTests
    {
        [Fact]
        public void LocalBrowserCreatesListsRenamesAndDeletes()
        {
            string root = Path.Combine(Path.GetTempPath(), "ValriRen.FileBrowser." + Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                System.IO.File.WriteAllText(Path.Combine(root, "clip.avi"), "x");
                LocalFileBrowserUIHelper browser = new LocalFileBrowserUIHelper();
                string message;

                Assert.True(browser.CreateFolder(root, "exports", out message), message);
                Assert.False(browser.CreateFolder(root, "exports", out message));
                Assert.Equal("Folder Name Already Exists.", message);

                var items = browser.GetItems((int)(FileBrowserDisplayItemType.Folder | FileBrowserDisplayItemType.Files), root);
                Assert.Contains(items, i => i.ItemType == (int)FileBrowserDisplayItemType.Folder && i.Path == Path.Combine(root, "exports"));
                Assert.Contains(items, i => i.IsFile && i.Path == Path.Combine(root, "clip.avi") && i.FileSize == 1);
                Assert.All(items, i => Assert.Equal(root, i.CurrentDirectory));

                Assert.True(browser.Rename(Path.Combine(root, "exports"), "archive", out message), message);
                Assert.True(browser.Rename(Path.Combine(root, "clip.avi"), "clip.mp4", out message), message);
                Assert.True(Directory.Exists(Path.Combine(root, "archive")) && System.IO.File.Exists(Path.Combine(root, "clip.mp4")));

                Assert.True(browser.Delete(Path.Combine(root, "archive"), out message), message);
                Assert.False(Directory.Exists(Path.Combine(root, "archive")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void PatternAndFixedDrivesFilterTheItems()
        {
            string root = Path.Combine(Path.GetTempPath(), "ValriRen.FileBrowser." + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            try
            {
                System.IO.File.WriteAllText(Path.Combine(root, "aux1.mp4"), "x");
                System.IO.File.WriteAllText(Path.Combine(root, "aux1.wav"), "x");
                LocalFileBrowserUIHelper browser = new LocalFileBrowserUIHelper { Pattern = "*.mp4" };

                var items = browser.GetItems((int)FileBrowserDisplayItemType.FilesWithExetensionPattern, root);
                Assert.Equal(new[] { Path.Combine(root, "aux1.mp4") }, items.Where(i => i.IsFile).Select(i => i.Path));

                var drives = browser.GetItems((int)(FileBrowserDisplayItemType.Folder | FileBrowserDisplayItemType.Fixed), string.Empty);
                Assert.Equal(DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).Select(d => d.Name), drives.Select(i => i.Path));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
