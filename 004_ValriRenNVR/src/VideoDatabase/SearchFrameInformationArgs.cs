/*
 * Bundles a camera number, a search image, a frame position, minute position data and a data file
 * name so they can be passed together as one argument.
 */
using ValriRen.NVR.Networking;

namespace ValriRen.NVR.VideoDatabase
{
    public class SearchFrameInformationArgs
    {
        #region Public Properties
        public int CameraNumber { get; set; }

        public SearchImage ImageData { get; set; }

        public int CurrentFramePosition { get; set; }

        public MinutePositionInformation MinutePositionInfo { get; set; }

        public string DataFilename { get; set; }
        #endregion
        #region Constructor
        public SearchFrameInformationArgs()
        {
            // Both constructors start CameraNumber at -1, and it stays -1 until a caller sets a
            // camera.
            CameraNumber = -1;
        }
        public SearchFrameInformationArgs(SearchImage image_data)
        {
            CameraNumber = -1;
            ImageData = image_data;
        }
        #endregion
    }
}
