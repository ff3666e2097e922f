/*
 * Settings for the customizable clip kind, which keeps the base rules. Image layout changes
 * therefore stay allowed and the minimum span stays one second.
 */
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class VideoClipBookmarkAdorner : BookmarkAdorner
    {
        public override string HandlerType
        {
            get
            {
                return "customizable clip";
            }
            set
            {
                base.HandlerType = value;
            }
        }

        public override void SetAdorment(VideoBookmark bookmark)
        {
            // The base call keeps a custom image layout unless AllowImageLayoutChange was set to
            // false. The bag entries that follow are the same as the fast clip's.
            base.SetAdorment(bookmark);
            Constants constants = new Constants();
            
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE,constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_GETCLIP);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_CANCELMESSAGE,constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_CANCEL);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_MULTIPLE_CAMERAS, false);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED, true);
        }
    }
}
