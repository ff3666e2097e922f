/*
 * Holds a site name, camera name, camera number and snapshot image, with no logic of its own.
 */
using System.Windows.Media;

namespace ValriRen.RemoteAccess.MultiSite
{
    class MultiSiteDataSource
    {
        public string SiteName { get; set; }
        public string CameraName { get; set; }
        public string CameraNumber { get; set; }
        public ImageSource SnapShot { get; set; }
    }
}
