namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Context menu entries
    /// </summary>
    public enum ContextMenuEnums
    {
        /// <summary>
        /// Explicit values keep each entry's number fixed when members are reordered or added.
        /// </summary>
        MotionDetection = 0,
        MaskAreas = 1,
        ZoomImage = 2,
        CameraSettings = 3,
        Snapshot = 4,
        Search = 5,
        QuickSearch = 6,
        Menu = 7,
        Exit = 8,
        ResetPositions = 9,
        PTZ = 10,
        LiveAudio = 11,
        ManualAuxRecord = 12,
        AddToMultiSite = 13,
        ImageSettings = 14,
        FindCamera = 15,
    }
}
