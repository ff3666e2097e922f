/*
 * Supplies design-time sample data: a collection holding one bookmark display built from a
 * front-door bookmark that spans one hour from now. It carries a 320x240 red placeholder snapshot,
 * a status message and a progress value of 40, so a designer shows a populated item.
 */
using System;
using System.Collections.ObjectModel;
using ValriRen.NVR.VideoDatabase;
using System.Windows.Media;

namespace CysaDex
{
    public class BookMarkDesignTimeData : ObservableCollection<AlraNia.BookmarkDisplay>
    {
        public BookMarkDesignTimeData() : base()
        {
            AlraNia.BookmarkDisplay item = new AlraNia.BookmarkDisplay(new VideoBookmark() { CameraName = "Front Door", CameraNumber = 1, StartDate = DateTime.Now, EndDate = DateTime.Now.AddHours(1), ID = "123456", SiteName = "My House", Notes = "Sample notes for this clip." });
            ValriRen.WPF.Utilities.GraphicsHelper g = new ValriRen.WPF.Utilities.GraphicsHelper();
            item.Snapshot = g.CreateImageSource(new System.Windows.Size(320, 240), Brushes.IndianRed);
            item.CreateStatus = "Status Message";
            item.CreateProgress = 40;
            this.Add(item);
        }
    }
}
