namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Configuration sections
    /// </summary>
    public enum ConfigurationSections
    {
        /// <summary>
        /// Explicit values keep each section's number fixed if members are reordered. New sections
        /// take the next free number.
        /// </summary>
        LastLoginInfo = 0,
        RememberLastLoginInfo = 1,
        ScreenSplit = 2,
        StillImageLayoutDefault = 3,
        ImageLayoutDefault = 4,
        LiveViewResolution = 5,
        ApplicationGeneral = 6,
        BorderAttributeTabVisibility = 7,
        BorderAttributeToolbarVisibility = 8,
        BorderAttributeBorderVisibility = 9,
        FullScreen = 10,
        WindowLocation = 11,
        WindowState = 12,
        CameraPositions = 13,
        LiveViewCaptionLayout = 14,
        LiveViewCaptionLayoutNote = 15,
        PreviousConnectionList = 16,
        RoutedNVRConnectionOptions = 17,
        V2BookmarksLocalFiles = 18,
    }
}
