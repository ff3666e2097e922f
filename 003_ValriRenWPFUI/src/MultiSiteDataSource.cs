/*
 * Holds the values shown for one camera of a site (site, camera name and number, snapshot). It
 * also gives the designer a one-entry sample collection whose snapshot is a 320x240 image filled
 * with a solid brush.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using ValriRen.WPF.Utilities;

namespace ValriRen.WPF.UI
{
    class MultiSiteDataSource
    {
        public string SiteName { get; set; }
        public string CameraName { get; set; }
        public string CameraNumber { get; set; }
        public ImageSource SnapShot { get; set; }
    }

    // This class creates template siteentries when window is in design mode.
    class MultiSiteDataSourceDesignTimeData : ObservableCollection<MultiSiteDataSource>
    {
        public MultiSiteDataSourceDesignTimeData()
        {
            MultiSiteDataSource se = new MultiSiteDataSource();
            se.SiteName = "Marlow Family Home";
            se.CameraName = "Front Entrance";
            se.CameraNumber = "3";
            GraphicsHelper gc = new GraphicsHelper();
            // The size and brush only fill the design-time preview, so the sample entry has a
            // visible picture without a live camera.
            se.SnapShot = gc.CreateImageSource(new System.Windows.Size(320, 240), System.Windows.Media.Brushes.IndianRed);

            this.Add(se);
        }


    }
}
