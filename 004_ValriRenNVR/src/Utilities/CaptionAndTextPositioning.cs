using CaptionPosition = ValriRen.Utilities.UI.Graphics.ImageCaptioning.CaptionPosition;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// The caption position bits under the names of the direction a caption is shifted to.
    /// </summary>
    public static class CaptionAndTextPositioning
    {
        public const CaptionPosition ShiftUp = CaptionPosition.Top;
        public const CaptionPosition ShiftDown = CaptionPosition.Bottom;
        public const CaptionPosition ShiftLeft = CaptionPosition.Left;
        public const CaptionPosition ShiftRight = CaptionPosition.Right;
    }
}
