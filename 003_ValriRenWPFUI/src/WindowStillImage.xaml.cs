/*
 * Shows a bookmark's snapshot as a still image whose caption, resolution and JPEG quality the user
 * edits. The preview is redrawn after each change, and the window then either saves that preview
 * to a JPEG file or stores the chosen layout back on the bookmark. The caller sets Bookmark and
 * the option flags before the window loads; the Loaded handler reads the bookmark's layout into
 * the controls, draws the first preview and only then attaches the change handlers. Each change
 * runs GetLayoutFromUI, which turns the controls into an ImageLayoutParameters, and RedrawImage,
 * which captions a resized copy of the snapshot, JPEG-encodes it and shows it. The colour buttons
 * keep their System.Drawing.Color in Tag, and the preview's JPEG bytes stay in its StreamSource
 * for saving.
 */
namespace ValriRen.WPF.UI
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;
    using ValriRen.NVR.Utilities;
    using VideoClipBuilder.Common;
    using Size = System.Drawing.Size;
    using Color = System.Drawing.Color;
    using GraphicsCaptioning = ValriRen.Utilities.UI.Graphics.ImageCaptioning;

    /// <summary>
    /// Interaction logic for WindowStillImage.xaml
    /// </summary>

    public partial class WindowStillImage : System.Windows.Window
    {
	    /// <summary>
	    /// Resolution choices shown in comboBoxResolution; GetLayoutFromUI splits any non-Auto
	    /// entry on 'x' into width and height, and SetUIResolution builds the same "WxH" form to
	    /// find a match.
	    /// </summary>
	    private const string RESOLUTIONS_320x240 = "320x240" ;
	    private const string RESOLUTIONS_640x480 = "640x480" ;
	    private const string RESOLUTIONS_AUTO = "Auto" ;

	    /// <summary>
	    /// Bookmark whose Snapshot is previewed and which receives notes, layout and skip frames;
	    /// it must be set before the window loads, since Loaded reads Bookmark.Snapshot without a
	    /// null check.
	    /// </summary>
	    private BookmarkDetails _bookmark;
	
	    public BookmarkDetails Bookmark
        {
            get { return this._bookmark; }
            set { this._bookmark = value; }
        }
	    /// <summary>
	    /// The flags below are read only in Loaded and btnSave_Click, so after the window has
	    /// loaded only a change to ShowSaveAsDialog still has an effect.
	    /// </summary>
	    public bool ShowSaveAsDialog
	    {
		    get ; set ;
	    }
	    public bool AllowHeaderFooter
	    {
		    get ; set ;
	    }
	    public bool AllowOverlay
	    {
		    get ; set ;
	    }
	    public bool AllowResolution
	    {
		    get ; set ;
	    }
	    public bool AllowQuality
	    {
		    get ; set ;
	    }
	    public bool ShowSpecialTab
	    {
		    get ; set ;
	    }
	    public bool ShowCopyToClipboard
	    {
		    get ; set ;
	    }

        public WindowStillImage()
        {
            this.InitializeComponent();

		    // Insert code required on object creation below this point.
		
		    Bookmark = null ; // This is the bookmark we will be working on
		    ShowSaveAsDialog = true ;        // should we show the save as dialog or just accept and return changes ?
		    AllowHeaderFooter = true ;       // Should we allow selecting Header/Footers (editor = true, displayer = false)
		    AllowOverlay = true ;            // Should we allow selecting Overlays (editor = true, displayer = false)
		    AllowResolution = true ;         // Should we allow changing the resolution of the saved image ?
		    AllowQuality = true ;            // Should we allow changing the quality of the saved image ?
		    ShowSpecialTab = true ;          // Should we show the special tab on the image
		    ShowCopyToClipboard = false ;    // Should we show the copy to clipboard option (false in the editor, true in the displayer)

		    // Setup some initial items on the screen
		
		    checkBoxShowDate.IsChecked = true ;
		    // These starting states are replaced in Loaded by SetLayoutToUI, which sets each of
		    // these four controls from the bookmark's layout.
		    checkBoxShowCameraName.IsChecked = true ;
		    rbOverlay.IsChecked = true ;
		    rbTopLeft.IsChecked = true ;

		    comboBoxResolution.Items.Add( RESOLUTIONS_AUTO ) ;
		    comboBoxResolution.Items.Add( RESOLUTIONS_320x240 ) ;
		    comboBoxResolution.Items.Add( RESOLUTIONS_640x480 ) ;
		    // Quality items are boxed ints 1 to 100, so SetUIQuality's Contains and
		    // GetLayoutFromUI's (int) cast both work on them; a stored quality outside this range
		    // selects 100.
		    for( int i = 1; i < 101; i++)
		    {
			    comboBoxQuality.Items.Add( i ) ;
		    }
		    // Background shade runs 1 to 255 and is stored as the caption's
		    // TextBackgroundAlphaBlend; a value outside it, such as 0, selects 128.
		    for( int i = 1 ; i < 256 ; i++ )
		    {
			    comboBoxTextBackShade.Items.Add( i ) ;
		    }
		    // Skip-frame choices 0 to 30 for the special tab.
		    for( int i = 0 ; i < 31 ; i++ )
		    {
			    comboBoxSkipFrames.Items.Add( i ) ;
		    }

            // Only the three dialog buttons are wired here; the handlers that redraw the preview
            // are attached at the end of Loaded, after the controls hold the bookmark's values.
            this.btnClose.Click += new System.Windows.RoutedEventHandler(this.btnClose_Click);
            this.btnSave.Click += new System.Windows.RoutedEventHandler(this.btnSave_Click);
            this.btnCopy.Click += new System.Windows.RoutedEventHandler(this.btnCopy_Click);
		    this.Loaded += new RoutedEventHandler(this.WindowStillImage_Loaded);
	    } // WindowStillImage constructor

        /// <summary>
        /// Puts the current preview on the clipboard and reports the result in a message box owned
        /// by this window's owner; any exception, including a failed cast when the preview is not a
        /// BitmapImage, switches the message to the failure text.
        /// </summary>
        private void btnCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string message = "The image has been copied to the clipboard.";
		    try
		    {
                System.Windows.Clipboard.SetImage((BitmapImage)imageStill.Source);
		    } catch ( System.Exception )
		    {
			    message = "Failed to copy image to the clipboard." ;
		    }
            MessageBoxValriren.Show(this.Owner, message);
	    }
		
	    /// <summary>
	    /// Event Handler for the Save As button on the dialog
	    /// </summary>
	    private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e) 
	    {
		    // With the dialog, the preview is written to a chosen JPEG file; without it, the
		    // form's settings are stored on the bookmark instead. Each success path sets
		    // DialogResult to true, which ends a window shown with ShowDialog.
		    if( this.ShowSaveAsDialog ) 
		    {
			    Microsoft.Win32.SaveFileDialog fileDlg = new Microsoft.Win32.SaveFileDialog();
			    fileDlg.Filter = "JPEG Images (.jpg)|*.jpg" ;
			    fileDlg.DefaultExt = ".jpg" ;
			    // The suggested name is the bookmark's default video file name with its extension
			    // dropped, so the .jpg DefaultExt is added to it.
			    fileDlg.FileName = System.IO.Path.GetFileNameWithoutExtension(Bookmark.GetDefaulVideoFileName());

                if (fileDlg.ShowDialog(this) == true)
			    {
				    JpegBitmapEncoder jpgen = new JpegBitmapEncoder() ;
				    // The file is written from the preview's JPEG bytes, which are already compressed
				    // at the chosen quality. The encoder is used only when those bytes are not
				    // available.
				    jpgen.Frames.Add(BitmapFrame.Create( (BitmapImage)imageStill.Source )) ;
				    try
				    {
					    using( System.IO.FileStream fileStream = new System.IO.FileStream(fileDlg.FileName, FileMode.Create) )
					    {
						    // MemoryStream.WriteTo copies the whole buffer whatever the stream's
						    // position, so the bytes made by RedrawImage reach the file unchanged.
						    MemoryStream jpegStream = ((BitmapImage)imageStill.Source).StreamSource as MemoryStream ;
						    if( jpegStream != null ) jpegStream.WriteTo( fileStream ) ;
						    else jpgen.Save( fileStream ) ;
					    }
					    // Reached only after the file stream has been written and closed; on any
					    // exception the message box shows and the window stays open.
					    this.DialogResult = true ;
				    } 
				    catch( System.Exception ex ) 
				    {
					    MessageBoxValriren.Show(this, "Error: " + ex.Message ) ;
				    }
			    }
		    }
		    else
		    {
			    // We won't show the dialog, so just accept everything on the form
			    ImageLayoutParameters ilp = GetLayoutFromUI() ;
			    // Skip frames are written only when the special tab is visible; see
			    // GetBookmarkSpecialFromUI.
			    GetBookmarkSpecialFromUI();
			    Bookmark.SetImageLayoutParameters( ilp ) ;	    
			    DialogResult = true ;
		    }
	    }

	    private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
	    {
		    DialogResult = false ;
	    }

	    /// <summary>
	    /// Shared by all three combo boxes once Loaded attaches it: rebuilds the layout from every
	    /// control and redraws.
	    /// </summary>
	    private void comboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) 
	    {
		    RedrawImage( GetLayoutFromUI() ) ;
	    }

	    private void SetUIResolution( System.Drawing.Size size )
	    {
		    // A zero width or height means Auto, as GetLayoutFromUI stores Auto as 0x0. Any size
		    // that is not an item falls back to 640x480, so 800x600 becomes "800x600", is not
		    // found and selects 640x480.
		    if( size.Width == 0 || size.Height == 0) 
		    {
			    comboBoxResolution.SelectedItem = RESOLUTIONS_AUTO ;
		    } 
		    else 
		    {
			    String tmpSetting = size.Width.ToString()  + "x" + size.Height.ToString() ;
			    if( comboBoxResolution.Items.Contains( tmpSetting ) )
			    {
				    comboBoxResolution.SelectedItem = tmpSetting ;
			    } 
			    else comboBoxResolution.SelectedItem = RESOLUTIONS_640x480 ;
		    }
	    }
	    private void SetUIQuality( int quality ) 
	    {
		    if( comboBoxQuality.Items.Contains( quality )) 
		    {
			    comboBoxQuality.SelectedItem = quality ;
		    }
		    else comboBoxQuality.SelectedItem = 100 ;
	    }
	    private void SetUIShading( int alpha ) 
	    {
		    if( comboBoxTextBackShade.Items.Contains( alpha )) 
		    {
			    comboBoxTextBackShade.SelectedItem = alpha ;
		    }
		    else comboBoxTextBackShade.SelectedItem = 128 ;
	    }
	    private ImageLayoutParameters GetImageLayoutParameters() 
	    {
		    // Uses the layout stored on the bookmark; a bookmark without one gets the defaults of
		    // 640x480, quality 100 and a left text padding of 3.
		    ImageLayoutParameters ilp = Bookmark.GetImageLayoutParameters() ;

		    if( ilp == null ) 
		    {
			    ilp = GetDefaults() ;
			
			    ilp.FrameResolution = new Size(640,480) ;
			    ilp.ImageQuality = 100 ;
			    ilp.Caption.TextPadding = new System.Windows.Forms.Padding(3,0,0,0) ;

		    }
		    return ilp ;
	    }

	    /// <summary>
	    /// Builds a fresh layout; Padding(3,0,0,0) gives 3 pixels on the left only. Reset to
	    /// defaults uses this result directly.
	    /// </summary>
	    private ImageLayoutParameters GetDefaults() 
	    {
		    ImageLayoutParameters ilp = new ImageLayoutParameters() ;

            ilp.FrameResolution = new System.Drawing.Size(640, 480);
		    ilp.ImageQuality = 100 ;
            ilp.Caption.TextPadding = new System.Windows.Forms.Padding(3, 0, 0, 0);
		    return ilp ;
	    }

	    private void buttonSelectColour_Click(object sender, System.Windows.RoutedEventArgs e) 
	    {
		    GetColor(sender);

		    RedrawImage( GetLayoutFromUI() ) ;
	    }

	    /// <summary>
	    /// Cancelling leaves Tag unchanged, so the redraw that follows in buttonSelectColour_Click
	    /// keeps the old colour.
	    /// </summary>
	    private void GetColor(object sender) 
	    {
            System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
		    if( colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
		    {
			    System.Drawing.Color newColor = colorDlg.Color ;
			    ((Button)sender).Tag = newColor ;
		    }
	    }

	    /// <summary>
	    /// Handler for the check boxes, radio buttons and the notes text box; TextChangedEventArgs
	    /// derives from RoutedEventArgs, which lets this signature serve as the text box's
	    /// TextChangedEventHandler.
	    /// </summary>
	    private void checkBox_Checked(object sender, System.Windows.RoutedEventArgs e) 
	    {
		    RedrawImage( GetLayoutFromUI() ) ;
	    }

	    /// <summary>
	    /// Setting IsChecked in code raises no Click, so among these updates only the combo box
	    /// selections can trigger a redraw once Loaded has attached its handlers.
	    /// </summary>
	    private void SetLayoutToUI( ImageLayoutParameters ilp ) 
	    {
		    rbBottomLeft.IsChecked = ilp.Caption.CaptionAndTextPositioning == GraphicsCaptioning.CaptionPosition.BottomLeft ;
		    rbBottomRight.IsChecked = ilp.Caption.CaptionAndTextPositioning == GraphicsCaptioning.CaptionPosition.BottomRight ;
		    rbTopLeft.IsChecked = ilp.Caption.CaptionAndTextPositioning == GraphicsCaptioning.CaptionPosition.TopLeft ;
		    rbTopRight.IsChecked = ilp.Caption.CaptionAndTextPositioning == GraphicsCaptioning.CaptionPosition.TopRight ;
		    checkBoxShowCameraName.IsChecked = ilp.ShowCameraName ;
		    checkBoxCameraNumber.IsChecked = ilp.ShowCameraNumber ;
		    checkBoxShowDate.IsChecked = ilp.ShowDateTime ;
		    checkBoxNotes.IsChecked = ilp.ShowNotes ;
		    checkBoxSiteName.IsChecked = ilp.ShowSiteName ;
		    rbOverlay.IsChecked = ilp.Overlay ;
		    // Overlay and header/footer are exclusive choices, so one is set to the inverse of the
		    // other.
		    rbHeaderFooter.IsChecked = !ilp.Overlay ;
		    checkBoxEnableTextBackground.IsChecked = ilp.Caption.EnableTextBackgroud ;

		    SetUIResolution( ilp.FrameResolution ) ;
		    SetUIQuality( ilp.ImageQuality ) ;
		    SetUIShading( ilp.Caption.TextBackgroundAlphaBlend ) ;

		    textBoxNotes.Text = Bookmark.Notes ;
		    // Tags receive System.Drawing.Color values; GetLayoutFromUI unboxes them with (Color)
		    // casts, so these must be set before it runs.
		    buttonFontColour.Tag = ilp.Caption.TextColour ;
		    buttonTextBackground.Tag = ilp.Caption.TextBackgroundColour ;
		    buttonSidebarColour.Tag = ilp.Caption.SideBarColour ;
		    buttonHeaderFooterColour.Tag = ilp.Caption.CaptionBoxColour ;
	    }
	    private void SetBookmarkSpecialToUI( BookmarkDetails bookmark )
	    {
		    // Starts at 0 and keeps it when the bookmark's skip-frame count is outside 0 to 30; a
		    // null bookmark, as passed by reset, also gives 0.
		    comboBoxSkipFrames.SelectedItem = 0 ;
		    if( bookmark != null )
		    {
			    int skipFrames = bookmark.GetSkipFrames() ;
			    if( comboBoxSkipFrames.Items.Contains( skipFrames ))
				    comboBoxSkipFrames.SelectedItem = skipFrames ;
		    } 
		    else 
		    {
			    comboBoxSkipFrames.SelectedItem = 0 ;
		    }
	    }
	    private void GetBookmarkSpecialFromUI()
	    {
		    // Only a visible special tab counts, and OtherData is created as an empty Hashtable if
		    // missing before SetSkipFrames runs.
		    if( tabItemSpecial.Visibility == System.Windows.Visibility.Visible )
		    {
			    if( Bookmark.OtherData == null ) Bookmark.OtherData = new System.Collections.Hashtable() ;
			    if( comboBoxSkipFrames.SelectedItem != null )
			    {
				    Bookmark.SetSkipFrames( (int) comboBoxSkipFrames.SelectedItem ) ;
			    }
		    }
	    }
	
	    /// <summary>
	    /// Starts from GetImageLayoutParameters and overwrites it with each control's value. It
	    /// also updates which groups are enabled: the text-background check box only in overlay
	    /// mode, its group only when that box is also checked, and the header/footer group only in
	    /// header/footer mode.
	    /// </summary>
	    private ImageLayoutParameters GetLayoutFromUI() 
	    {
		    ImageLayoutParameters ilp = GetImageLayoutParameters() ;

		    ilp.Caption.CaptionAndTextPositioning = GetPositioning() ;
            ilp.ShowCameraName = (bool)checkBoxShowCameraName.IsChecked;
            ilp.ShowCameraNumber = (bool)checkBoxCameraNumber.IsChecked;
            ilp.ShowDateTime = (bool)checkBoxShowDate.IsChecked;
            ilp.ShowNotes = (bool)checkBoxNotes.IsChecked;
            ilp.ShowSiteName = (bool)checkBoxSiteName.IsChecked;
            ilp.Overlay = (bool)rbOverlay.IsChecked;
		    ilp.Caption.TextColour = (Color) buttonFontColour.Tag ;
		    checkBoxEnableTextBackground.IsEnabled = ilp.Overlay ;
		    groupBoxTextBackground.IsEnabled = checkBoxEnableTextBackground.IsEnabled ;
		    ilp.Caption.EnableTextBackgroud = (bool)checkBoxEnableTextBackground.IsChecked ;
		    if( groupBoxTextBackground.IsEnabled ) 
		    {
			    groupBoxTextBackground.IsEnabled = (bool)checkBoxEnableTextBackground.IsChecked ;
		    } 
		    groupBoxHeaderFooter.IsEnabled = !ilp.Overlay ;
		    ilp.Caption.TextBackgroundColour = (Color) buttonTextBackground.Tag ;
		    ilp.Caption.SideBarColour = (Color) buttonSidebarColour.Tag ;
		    ilp.Caption.CaptionBoxColour = (Color) buttonHeaderFooterColour.Tag ;

		    if( comboBoxResolution.SelectedItem != null) 
		    {
			    String tmpSetting = (String) comboBoxResolution.SelectedItem ;
			    if( tmpSetting != RESOLUTIONS_AUTO) 
			    {
				    // For example "320x240" splits into "320" and "240" and gives Size(320,240);
				    // if either part fails to parse, the previous FrameResolution is kept.
				    String[] resize = ((String) comboBoxResolution.SelectedItem).Split('x') ;
				    int width = 640, height = 480 ;
				    if( int.TryParse( resize[0], out width )) 
				    {
					    if( int.TryParse( resize[1], out height ))
					    {
						    Size newSize = new Size( width, height ) ;
						    ilp.FrameResolution = newSize ;
					    }
				    }
			    } 
			    else
			    {
				    // Auto is stored as 0x0, which ConvertFromBMI raises to 320x240 and
				    // SetUIResolution maps back to Auto.
				    ilp.FrameResolution = new Size(0,0) ;
			    }
		    }
		    if( comboBoxResolution.SelectedItem != null )
		    {
			    ilp.ImageQuality = (int) comboBoxQuality.SelectedItem ;
		    }
		    if( comboBoxTextBackShade.SelectedItem != null )
		    {
			    ilp.Caption.TextBackgroundAlphaBlend = (int) comboBoxTextBackShade.SelectedItem ;
		    }
		    return ilp ;
	    }
	
	    /// <summary>
	    /// Does nothing without a bookmark. Otherwise it copies the caption settings into a new
	    /// captioning object, writes the notes and the layout to the bookmark, resizes the
	    /// snapshot, captions it and replaces the preview with a JPEG of the result at the chosen
	    /// quality.
	    /// </summary>
	    private void RedrawImage( ImageLayoutParameters ilp )
	    {
		    if( Bookmark != null ) 
		    {
			    GraphicsCaptioning imc = new GraphicsCaptioning();
			    imc.CaptionParameters.TextPadding = ilp.Caption.TextPadding;
			    imc.CaptionParameters.CaptionAndTextPositioning = ilp.Caption.CaptionAndTextPositioning;
			    imc.CaptionParameters.TextBackgroundAlphaBlend = ilp.Caption.TextBackgroundAlphaBlend;
			    imc.CaptionParameters.CaptionBoxColour = ilp.Caption.CaptionBoxColour;
			    imc.CaptionParameters.EnableTextBackgroud = ilp.Caption.EnableTextBackgroud;
			    imc.CaptionParameters.SideBarColour = ilp.Caption.SideBarColour;
			    imc.CaptionParameters.TextBackgroundColour = ilp.Caption.TextBackgroundColour;
			    imc.CaptionParameters.TextColour = ilp.Caption.TextColour;
			
			    Bookmark.Notes = textBoxNotes.Text;
			    System.Drawing.Bitmap bmp = ConvertFromBMI( Bookmark.Snapshot, ilp.FrameResolution );
			    // Make sure the bookmark has the current image layout set so it is ready for printing/saving
			    Bookmark.SetImageLayoutParameters( ilp ) ;

                String[] cap = Bookmark.GetCaptionText();
                // In overlay mode bmp is passed to CaptionOverlay and kept as the result; in
                // header/footer mode the bitmap returned by CaptionAppend replaces it.
                if (ilp.Overlay)
                {
                    imc.CaptionOverlay(bmp, cap);
                }
                else
                {
                    bmp = imc.CaptionAppend(bmp, cap);
                }
                ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();
                // The preview becomes a BitmapImage over these JPEG bytes; btnSave_Click writes
                // them straight to the file and btnCopy_Click copies this image.
                imageStill.Source = ImageFromBuffer(g.BitmapToJpegToBuffer(bmp, ilp.ImageQuality));
		    }
	    }

	    /// <summary>
	    /// Radios are tested in the order bottom-left, bottom-right, top-left, top-right, and the
	    /// first checked one wins; with none checked the result is TopLeft.
	    /// </summary>
	    private GraphicsCaptioning.CaptionPosition GetPositioning() 
	    {
		    GraphicsCaptioning.CaptionPosition pos = GraphicsCaptioning.CaptionPosition.TopLeft ;
		    if( rbBottomLeft.IsChecked == true ) 
		    {
			    pos = GraphicsCaptioning.CaptionPosition.BottomLeft ;
		    }
		    else if( rbBottomRight.IsChecked == true ) 
		    {
			    pos = GraphicsCaptioning.CaptionPosition.BottomRight ;
		    }
		    else if( rbTopLeft.IsChecked == true ) { } 
		    else if( rbTopRight.IsChecked == true ) 
		    {
			    pos = GraphicsCaptioning.CaptionPosition.TopRight ;
		    }
		    return pos ;
	    }

	    /// <summary>
	    /// The snapshot goes through an in-memory BMP so GDI+ can open it as a Bitmap; memStream
	    /// has to stay open while bmp is used, since GDI+ reads a stream-based Bitmap from its
	    /// stream.
	    /// </summary>
	    private Bitmap ConvertFromBMI( System.Windows.Media.ImageSource bmi, System.Drawing.Size new_size ) 
	    {
		    MemoryStream memStream = new MemoryStream();
		    BmpBitmapEncoder bmpEnc = new BmpBitmapEncoder();
		    bmpEnc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create((BitmapSource)bmi));
		    bmpEnc.Save(memStream);
		    Bitmap bmp = new Bitmap(memStream);
		
		    // Sizes below 320x240 in either dimension become 320x240, so Auto (0x0) yields
		    // 320x240, while a 640x480 snapshot asked for 640x480 is not resized.
		    if( new_size.Width < 320 || new_size.Height < 240) 
		    {
			    new_size = new Size(320,240) ;
		    }

		    if( new_size.Height != bmp.Height || new_size.Width != bmp.Width ) 
		    {
			    ValriRen.Utilities.UI.Graphics gfx1 = new ValriRen.Utilities.UI.Graphics() ;
			    bmp = gfx1.ResizeImage(bmp, new_size) ;
		    }
		    return bmp ;
	    }

	    private BitmapImage ImageFromBuffer( byte[] bytes ) 
	    {
		    BitmapImage image = null ;
		    // An empty buffer returns null, leaving the preview blank; otherwise StreamSource
		    // keeps the MemoryStream, which btnSave_Click reads back.
		    if (bytes.Length > 0)
		    {
			    System.IO.MemoryStream stream = new System.IO.MemoryStream( bytes ) ;
			    image = new BitmapImage() ;
			    image.BeginInit() ;
			    image.StreamSource = stream ;
			    image.EndInit() ;
		    }
		    return image ;
	    }

	    /// <summary>
	    /// Invokes the source event handler when the WindowStillImage is being loaded
	    /// </summary>
        private void WindowStillImage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no snapshot the window reports the error and closes with a false result.
            if (Bookmark.Snapshot == null)
            {
                MessageBoxValriren.Show(this, "ERROR:No Image Selected", "Still Image Error", MessageBoxButton.OK, MessageBoxImage.Error);
                DialogResult = false;
            }
            else
            {
                imageStill.Source = Bookmark.Snapshot;
                // Controls are filled from the bookmark's layout, then GetLayoutFromUI runs once
                // so the group enablement matches them; its result is discarded, and the first
                // preview is drawn from the layout fetched again.
                SetLayoutToUI(GetImageLayoutParameters());
                SetBookmarkSpecialToUI(Bookmark);
                GetLayoutFromUI();
                RedrawImage(GetImageLayoutParameters());
                // Change handlers are attached only now, so the control updates above raise no
                // redraws.
                comboBoxResolution.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(comboBox_SelectionChanged);
                comboBoxQuality.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(comboBox_SelectionChanged);
                comboBoxTextBackShade.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(comboBox_SelectionChanged);
                checkBoxShowDate.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                checkBoxShowCameraName.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                checkBoxCameraNumber.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                checkBoxSiteName.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                rbOverlay.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                rbBottomLeft.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                rbBottomRight.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                rbTopLeft.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                rbTopRight.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                rbHeaderFooter.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                textBoxNotes.TextChanged += new TextChangedEventHandler(this.checkBox_Checked);
                checkBoxEnableTextBackground.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                checkBoxNotes.Click += new System.Windows.RoutedEventHandler(this.checkBox_Checked);
                buttonResetToDefaults.Click += new System.Windows.RoutedEventHandler(this.buttonResetToDefaults_Click);
                buttonFontColour.Click += new System.Windows.RoutedEventHandler(this.buttonSelectColour_Click);
                buttonTextBackground.Click += new System.Windows.RoutedEventHandler(this.buttonSelectColour_Click);
                buttonHeaderFooterColour.Click += new System.Windows.RoutedEventHandler(this.buttonSelectColour_Click);
                buttonSidebarColour.Click += new System.Windows.RoutedEventHandler(this.buttonSelectColour_Click);

                // Disabled controls keep the values loaded above, and GetLayoutFromUI still reads
                // them, so the saved layout carries the bookmark's overlay mode, resolution and
                // quality.
                rbOverlay.IsEnabled = this.AllowOverlay;
                rbHeaderFooter.IsEnabled = this.AllowHeaderFooter;
                comboBoxResolution.IsEnabled = this.AllowResolution;
                comboBoxQuality.IsEnabled = this.AllowQuality;
                // A collapsed special tab also stops btnSave_Click from writing skip frames.
                tabItemSpecial.Visibility = this.ShowSpecialTab ? Visibility.Visible : Visibility.Collapsed;
                if (!ShowCopyToClipboard) btnCopy.Visibility = Visibility.Collapsed;
            } // Data is ready to show
	    }

	    /// <summary>
	    /// Redraws from the defaults first, which also stores them on the bookmark, then shows them
	    /// in the controls and resets skip frames to 0. The combo box selections made by
	    /// SetLayoutToUI can raise further redraws through comboBox_SelectionChanged.
	    /// </summary>
	    private void buttonResetToDefaults_Click(object sender, System.Windows.RoutedEventArgs e) 
	    {
		    ImageLayoutParameters ilp = GetDefaults() ;
		    RedrawImage( ilp ) ;
		    SetLayoutToUI( ilp ) ;
		    SetBookmarkSpecialToUI( null ) ;
	    }
	}	
} // ValriRen.WPF.UI namespace
