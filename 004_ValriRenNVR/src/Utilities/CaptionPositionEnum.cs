namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// The side bits of a caption position, the same values as ImageCaptioning.CaptionPosition's
    /// Top, Bottom, Left and Right.
    /// </summary>
    public enum CaptionPositionEnum
    {
        TOP = 1,
        BOTTOM = 2,
        LEFT = 4,
        RIGHT = 8
    }
}
