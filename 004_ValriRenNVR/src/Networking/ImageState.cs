/*
 * Lists the outcomes of an image request; the later names are aliases that share earlier values,
 * so they add no new states.
 */
namespace ValriRen.NVR.Networking {
    public enum ImageState
    {
        ImageData,
        VideoLoss,
        AttemptToReadPastEndOfSearch,
        ImageRequestTimeout,
        Error,
        MessageImage,
        /// <summary>
        /// The image is still being fetched.
        /// </summary>
        IS_LOADING,
        /// <summary>
        /// Aliases compare equal to their targets, so VALID, OK and ImageData are the same value,
        /// and a switch with case labels for two aliases of one value does not compile.
        /// </summary>
        VALID = ImageData,
        OK = ImageData,
        Foreground = ImageData,
        NOIMAGE = Error,
        NODATAFOUND = AttemptToReadPastEndOfSearch,
        NoData = AttemptToReadPastEndOfSearch,
        IS_START = AttemptToReadPastEndOfSearch,
        IS_EMPTY = MessageImage
    }
}
