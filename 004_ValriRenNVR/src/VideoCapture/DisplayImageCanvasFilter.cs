namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Canvas display of captured frames.
    /// </summary>
    public class DisplayImageCanvasFilter
    {
        /// <summary>
        /// What the canvas pane tells the display stage: the size frames are resized to.
        /// </summary>
        public class CanvasPaneInformation
        {
            public System.Drawing.Size? ImageSize { get; set; }
        }
    }
}
