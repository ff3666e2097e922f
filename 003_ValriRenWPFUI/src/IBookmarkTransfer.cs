using System.ServiceModel;

using ValriRen.WCF;
using VideoClipBuilder.Common;

namespace ValriRen.WPFClient
{
    /// <summary>
    /// The older client's downloader ("WPFCLIENT"), which builds the clip of a bookmark.
    /// </summary>
    [ServiceContract]
    public interface IBookmarkTransfer : IServiceContractBase
    {
        /// <summary>
        /// True when the downloader took the bookmark.
        /// </summary>
        [OperationContract]
        bool StartProcessing(BookmarkDetails bookmark);
    }
}
