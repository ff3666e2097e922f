/*
 * Holds a frame count and a current position as two plain integers, both zero until set, with no
 * logic of its own.
 */
namespace ValriRen.NVR.VideoDatabase
{
    public class MinutePositionInformation
    {
        #region Constructor
        public MinutePositionInformation()
        {
            //nothing at the moment
        }
        #endregion
        #region Public Properties
        public int TotalFrames { get; set; }
        public int CurrentPosition { get; set; }
        #endregion
    }
}
