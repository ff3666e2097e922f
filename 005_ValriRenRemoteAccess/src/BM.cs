namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Constants of the device search.
    /// </summary>
    public static class BM
    {
        public static class Find
        {
            /// <summary>
            /// Values of WindowFindDevice.FindDevicesOfType.
            /// </summary>
            public static class DeviceType
            {
                public const int NETWORK_VIDEO_RECORDER = 3;
            }
        }
    }
}
