/*
 * Adapts a video bookmark for display in the transfer manager. When the bookmark's "transfer"
 * property equals "file", it swaps the camera-name label, the column span, a visibility value and
 * the thumbnail. Each getter re-reads the bookmark properties on every access, so the displayed
 * values follow the bookmark's current contents. A design-time collection supplies one sample
 * entry for layout previews.
 */
using System;
using System.Collections.ObjectModel;

using System.Windows;

using AlraNia;
using ValriRen.NVR.VideoDatabase;

using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace GarleZa
{
  public class TransferBookmarkDisplay : BookmarkDisplay
  {
    public TransferBookmarkDisplay ( VideoBookmark bookmark )
      : base(bookmark)
    {
      IsTransferManagerApp = true;
    }
    
    Visibility _IsFileDownload;
    private string KEY_TRANSFERTYPE = "transfer";
    private string VALUE_TRANSFERTYPE_FILE = "file";
    private string KEY_TRANSFERDIRECTION = "transferdirection";
    private string VALUE_TRANSFERDIRECTION_UP = "upload";
    private string VALUE_TRANSFERDIRECTION_DOWN = "download";

    public Visibility IsFileDownload
    {
      get
      {
        // Collapsed only for file transfers; a missing "transfer" property reads as an empty
        // string, so ordinary camera clips stay visible.
        Visibility result = Visibility.Visible;
        if ( Bookmark.Properties.Get < string > ( KEY_TRANSFERTYPE, string.Empty ) == VALUE_TRANSFERTYPE_FILE )
          result = Visibility.Collapsed;

        return result;
      }
      set
      {
        _IsFileDownload = value;
      }
    }

		string _CameraNameTitle;
		public string CameraNameTitle
		{
			get
			{
        // A bookmark with transfer set to "file" shows "Filename : " here and spans two columns
        // through CameraNameColSpan.
        string result = "Camera Name : ";
        if ( Bookmark.Properties.Get < string > ( KEY_TRANSFERTYPE, string.Empty ) == VALUE_TRANSFERTYPE_FILE )
          result = "Filename : ";

				return result;
			}
			set
			{
				_CameraNameTitle = value;
			}
		}


    ImageSource _SnapShotTransfer;
    public ImageSource SnapShotTransfer
    {
      get
      {
        // Starts from the base snapshot on each read and replaces it with a generated tile for
        // file transfers. The direction defaults to download, so only an explicit "upload" value
        // yields the upload tile.
        _SnapShotTransfer = Snapshot;
        if ( Bookmark.Properties.Get<string> ( KEY_TRANSFERTYPE, string.Empty ) == VALUE_TRANSFERTYPE_FILE )
          _SnapShotTransfer = _CreateFileTransferImage( Bookmark.Properties.Get<string> ( KEY_TRANSFERDIRECTION, VALUE_TRANSFERDIRECTION_DOWN ) == VALUE_TRANSFERDIRECTION_DOWN );
          
        return _SnapShotTransfer;
      }
      set { _SnapShotTransfer = value; }
    }
    
    /// <summary>
    /// Builds a 160x120 solid tile, green for download and purple for upload, with a white 20-point
    /// Arial caption drawn at offset (5,5).
    /// </summary>
    private BitmapSource _CreateFileTransferImage ( bool download )
    {
      ValriRen.WPF.Utilities.GraphicsHelper gh = new ValriRen.WPF.Utilities.GraphicsHelper ( );
      BitmapSource bms = gh.CreateImageSource ( new Size ( 160, 120 ), 
        download ? Brushes.Green : Brushes.Purple );
      FormattedText t = new FormattedText ( 
        download ? "File Download" : "File Upload", 
        System.Globalization.CultureInfo.CurrentCulture, 
        FlowDirection.LeftToRight, 
        new Typeface ( new FontFamily ( "Arial" ), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal ), 20, Brushes.White );
      
      bms = gh.WriteOnBitmapSource ( bms, new Point ( 5, 5 ), t );

      return bms;
    }

		int _CameraNameColSpan;
    public int CameraNameColSpan
    {
			get
			{
				// One column for camera clips and two for file transfers, matching the label
				// switch in CameraNameTitle.
				int result = 1;
				if ( Bookmark.Properties.Get<string> ( KEY_TRANSFERTYPE, string.Empty ) == VALUE_TRANSFERTYPE_FILE )
					result = 2;

				return result;
			}
			set
			{
				_CameraNameColSpan = value;
			}
    }
  }


  /// <summary>
  /// Holds a single sample bookmark with a 320x240 placeholder snapshot, a status text and progress
  /// of 40 for binding previews.
  /// </summary>
  public class TransferBookMarkDesignTimeData : ObservableCollection<TransferBookmarkDisplay>
  {
    public TransferBookMarkDesignTimeData ( )
    {
      // create the object
      TransferBookmarkDisplay bd = new TransferBookmarkDisplay ( new ValriRen.NVR.VideoDatabase.VideoBookmark ( )
      {
        CameraName = "Front Door",
        CameraNumber = 1,
        StartDate = DateTime.Now,
        EndDate = DateTime.Now.AddHours ( 1 ),
        ID = "123456",
        SiteName = "My House",
        Notes = "Sample notes for this clip.",
      } );
      ValriRen.WPF.Utilities.GraphicsHelper gh = new ValriRen.WPF.Utilities.GraphicsHelper ( );
      bd.Snapshot = gh.CreateImageSource ( new System.Windows.Size ( 320, 240 ), System.Windows.Media.Brushes.IndianRed );
      bd.CreateStatus = "Status Message";
      bd.CreateProgress = 40;

      
      this.Add ( bd );
    }
  }
}
