namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Settings of the motion sensing stage.
    /// </summary>
    public class MotionFilter
    {
        /// <summary>
        /// Which captured frames are marked for saving: those with motion, all of them, or none.
        /// </summary>
        public enum ImageSaveType
        {
            SaveOnMotion,
            SaveContinously,
            SaveNever
        }
    }
}
