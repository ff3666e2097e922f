/*
 * Fixed settings for the default clip kind: it reports the handler type "fast clip", forbids image
 * layout changes and needs at least one minute. Its getters return constants, so a value assigned
 * through these properties reaches only the base storage and is never read back here. SetAdorment
 * first lets the base clear any custom image layout. That always happens here, because the layout
 * getter is false. It then fills the bookmark's property bag with the clip button texts,
 * single-camera use, the view options and download permission.
 */
using ValriRen.NVR.VideoDatabase;
using System;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class FastVideoClipBookmarkAdorner : BookmarkAdorner
    {
        public override string HandlerType
        {
            get
            {
                return "fast clip";
            }
            set
            {
                base.HandlerType = value;
            }
        }

        public override bool AllowImageLayoutChange
        {
            get
            {
                return false;
            }
            set
            {
                base.AllowImageLayoutChange = value;
            }
        }

        public override TimeSpan MinimumAllowableTime
        {
            get
            {
                return new TimeSpan(0, 1, 0);
            }
            set
            {
                base.MinimumAllowableTime = value;
            }
        }

        public FastVideoClipBookmarkAdorner()
        {
            this.Description = "Fast Video Clip";
            // Marks this kind as the default among the adorners.
            this.IsDefault = true;
        }

        public override void SetAdorment(VideoBookmark bookmark)
        {
            base.SetAdorment(bookmark);
            Constants constants = new Constants();

            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE,constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_GETCLIP);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_CANCELMESSAGE,constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_CANCEL);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_MULTIPLE_CAMERAS, false);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER,true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED, true);
        }
    }
}
