using System.Runtime.Serialization;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// Where the clip server stands with the clip of a bookmark.
    /// </summary>
    [DataContract]
    public class ProgressDetails
    {
        #region Properties

        /// <summary>
        /// The ID of the bookmark.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public bool Completed { get; set; }

        #endregion
    }
}
