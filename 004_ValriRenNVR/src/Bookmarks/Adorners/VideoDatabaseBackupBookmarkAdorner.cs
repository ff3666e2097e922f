/*
 * Fixed settings for the backup kind: it allows several cameras, exports several files, forbids
 * image layout changes and needs a span of at least fifteen minutes. As in the other adorners, the
 * overridden getters return constants, so setting these properties stores the value in the base
 * but changes nothing that is read. SetAdorment writes matching entries into the bookmark's
 * property bag after the base call.
 */
using ValriRen.NVR.VideoDatabase;
using System;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class VideoDatabaseBackupBookmarkAdorner : BookmarkAdorner
    {
        public override string HandlerType
        {
            get
            {
                return "backup";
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
        public override bool AllowMultipleCameras
        {
            get
            {
                return true;
            }
            set
            {
                base.AllowMultipleCameras = value;
            }
        }
        public override TimeSpan MinimumAllowableTime
        {
            get
            {
                return new TimeSpan(0, 15, 0);
            }
            set
            {
                base.MinimumAllowableTime = value;
            }
        }

        public VideoDatabaseBackupBookmarkAdorner()
        {
            // This property is not overridden, so unlike the fixed values above it can still be
            // changed after construction.
            ExportsMultipleFiles = true;
        }

        /// <summary>
        /// Backup shows "start" text instead of "get clip". It allows only the ValriRen player
        /// view and cannot be downloaded. The AllowView properties keep their base value of true;
        /// only these bag entries are false.
        /// </summary>
        public override void SetAdorment(VideoBookmark bookmark)
        {
            // AllowImageLayoutChange always reads false here, so this call always clears
            // UseCustomImageLayout on the bookmark.
            base.SetAdorment(bookmark);
            Constants constants = new Constants();

            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE, constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_START);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_CANCELMESSAGE, constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_CANCEL);
            // This matches the AllowMultipleCameras getter, so the bag and the property agree for
            // this kind.
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_MULTIPLE_CAMERAS, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER, false);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, false);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED, false);
        }
    }
}
