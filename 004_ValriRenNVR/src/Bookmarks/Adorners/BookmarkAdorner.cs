/*
 * Base settings for a kind of bookmark: which actions and views it permits, the shortest and
 * longest span it accepts, and where output goes by default. Subclasses override single properties
 * with fixed getters. SetAdorment applies the settings to a bookmark, and here it does so only by
 * clearing the bookmark's custom image layout when layout changes are not allowed.
 */
using ValriRen.NVR.VideoDatabase;
using System;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class BookmarkAdorner
    {
        public virtual string HandlerType { get; set; }
        public virtual bool AllowMultipleCameras { get; set; }
        public virtual bool AllowImageLayoutChange { get; set; }
        public virtual bool IsDefault { get; set; }
        public virtual bool ExportsMultipleFiles { get; set; }
        public virtual string Description { get; set; }
        public virtual bool AllowViewWithGarvoDor { get; set; }
        public virtual bool AllowViewWithDefaultPlayer { get; set; }
        public virtual bool AllowViewContainingFolder { get; set; }
        public virtual TimeSpan MinimumAllowableTime { get; set; }
        public virtual TimeSpan MaximumAllowableTime { get; set; }
        public virtual string DefaultOutputFolder { get; set; }

        public BookmarkAdorner()
        {
            HandlerType = "<not set>";
            AllowMultipleCameras = false;
            AllowImageLayoutChange = true;
            IsDefault = false;
            ExportsMultipleFiles = false;
            AllowViewWithGarvoDor = true;
            AllowViewWithDefaultPlayer = true;
            AllowViewContainingFolder = true;
            
            // The defaults run from one second up to 3650 days (10 × 365). Subclasses raise the
            // minimum by overriding the getter.
            MinimumAllowableTime = new TimeSpan(0, 0, 1);
            MaximumAllowableTime = new TimeSpan(10 * 365, 0, 0, 0);

            DefaultOutputFolder = Utilities.General.GetServerMyDocumentsFolder();
        }

        public virtual void SetAdorment(VideoBookmark bookmark)
        {
            if (!AllowImageLayoutChange)
                bookmark.UseCustomImageLayout = false;
        }
    }

}
