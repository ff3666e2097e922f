/*
 * Event arguments that carry one VideoBookmark to event handlers; the bookmark stays null until a
 * caller assigns it.
 */
using System;

namespace ValriRen.NVR.VideoDatabase
{
    public class BookmarkEventArgs : EventArgs
    {
        #region Constructor
        public BookmarkEventArgs() { }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the bookmark.
        /// </summary>
        public VideoBookmark Bookmark { get; set; }
        #endregion
    }
}
