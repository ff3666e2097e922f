/*
 * A modal window previews a bookmark's snapshot with caption text and lets the user choose caption
 * position, shown fields, colours, mode, resolution and JPEG quality, then either saves the
 * rendered image to a JPEG file or writes the chosen layout back to the bookmark. The caller sets
 * Bookmark and the option flags before showing it, because the Loaded handler reads them. Loaded
 * copies the bookmark's stored layout into the controls and only then subscribes the change
 * handlers. Each later change rebuilds layout parameters from the controls through GetLayoutFromUI
 * and rerenders through RedrawImage. The preview image that Save and Copy use is the one
 * RedrawImage produces.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using ValriRen.NVR.VideoDatabase;
using ImageCaptioning = ValriRen.Utilities.UI.Graphics.ImageCaptioning;


namespace ValriRen.NVR.Utilities.UI
{
    /// <summary>
    /// Interaction logic for ImageLayoutConfiguration.xaml
    /// </summary>
    public partial class ImageLayoutConfiguration : Window
    {
        /// <summary>
        /// Must be set before the window is shown; the Loaded handler and Save use it without a
        /// null check, and RedrawImage writes notes and layout into it on every redraw.
        /// </summary>
        public VideoBookmark Bookmark { get; set; }
        /// <summary>
        /// When true, Save writes the preview to a chosen JPEG file; when false, Save stores the
        /// layout and skip-frame setting on the bookmark and closes.
        /// </summary>
        public bool ShowSaveAsDialog { get; set; }
        /// <summary>
        /// These four flags are read only once, in the Loaded handler, to enable or disable the
        /// matching controls, so changing them after the window loads has no effect.
        /// </summary>
        public bool AllowHeaderFooter { get; set; }
        public bool AllowOverlay { get; set; }
        public bool AllowResolution { get; set; }
        public bool AllowQuality { get; set; }
        /// <summary>
        /// Controls whether the skip-frames tab is visible; GetBookmarkSpecialFromUI writes
        /// SkippedFrames back only when it is visible.
        /// </summary>
        public bool ShowSpecialTab { get; set; }
        public bool ShowCopyToClipboard { get; set; }
        /// <summary>
        /// When true, the five caption checkboxes are cleared after the stored layout is loaded, so
        /// the first preview shows no caption fields.
        /// </summary>
        public bool StartWithCaptionItemsUnchecked { get; set; }

        public ImageLayoutConfiguration()
        {
            this.InitializeComponent();

            Bookmark = null;
            ShowSaveAsDialog = true;
            AllowHeaderFooter = true;          
            AllowOverlay = true;
            AllowResolution = true;
            AllowQuality = true;
            ShowSpecialTab = true;
            ShowCopyToClipboard = false;


            checkBoxShowDate.IsChecked = true;
            checkBoxShowCameraName.IsChecked = true;
            rbOverlay.IsChecked = true;
            rbTopLeft.IsChecked = true;
            StartWithCaptionItemsUnchecked = false;

            // These ranges (quality 1–100, background alpha 1–255, skip frames 0–30) are the
            // values the SetUI helpers test with Contains; a stored value outside them falls back
            // to a default.
            General.GetSupportedResolutions(true).ForEach(r => comboBoxResolution.Items.Add(r));
            for (int i = 1; i < 101; i++)
            {
                this.comboBoxQuality.Items.Add(i);
            }
            for (int i = 1; i < 256; i++)
            {
                this.comboBoxTextBackShade.Items.Add(i);
            }
            for (int i = 0; i <= 30; i++)
            {
                comboBoxSkipFrames.Items.Add(i);
            }

            // Only the dialog buttons are wired here; the handlers that trigger redraws are
            // attached in Loaded, after the controls hold the stored layout.
            this.btnClose.Click += new RoutedEventHandler(btnClose_Click);
            this.btnSave.Click += new RoutedEventHandler(btnSave_Click);
            this.btnCopy.Click += new RoutedEventHandler(btnCopy_Click);
            this.Loaded += WindowStillImage_Loaded;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            string msg = "The image has been copied to the clipboard.";

            try
            {
                // The cast relies on Source having been replaced by the BitmapImage that
                // RedrawImage builds, not on the raw snapshot shown first during Loaded.
                Clipboard.SetImage((BitmapImage)imageStill.Source);
            }
            catch (Exception)
            {
                msg = "Failed to copy image to the clipboard.";
            }

            System.Windows.Forms.MessageBox.Show(msg);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (ShowSaveAsDialog==true)
            {
                SaveFileDialog dlg = new SaveFileDialog();

                dlg.Filter = "JPEG Images (.jpg)|*.jpg";
                dlg.DefaultExt = ".jpg";
                // The suggested name keeps the bookmark's default video file name but swaps its
                // extension, so "clip.avi" becomes "clip.jpg".
                dlg.FileName = System.IO.Path.GetFileNameWithoutExtension(Bookmark.GetDefaulVideoFileName()) + ".jpg";

                // ShowDialog returns a nullable bool that is false on cancel, so cancelling leaves
                // the window open with nothing written.
                if ((bool)dlg.ShowDialog(this))
                {                  
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    // The preview is already JPEG-decoded pixels at the chosen quality; this
                    // encodes that bitmap once more for the file.
                    encoder.Frames.Add(BitmapFrame.Create((BitmapImage)imageStill.Source));
                    try
                    {
                        // FileMode.Create truncates an existing file of the same name, which the
                        // save dialog has already confirmed.
                        using (System.IO.FileStream stream =
                          new System.IO.FileStream(dlg.FileName, System.IO.FileMode.Create))
                        {
                            encoder.Save(stream);
                        }
                        // Setting DialogResult closes the window; on a write error it stays open
                        // so the user can choose another path.
                        DialogResult = true;
                    }
                    catch (Exception excp)
                    {
                        System.Windows.Forms.MessageBox.Show("Error: " + excp.Message);
                    }                    
                }
            }
            else
            {
                // Layout is read from the controls, not the last redraw, so the bookmark gets
                // exactly what the controls show.
                ImageLayoutParameters ilp = GetLayoutFromUI();
                GetBookmarkSpecialFromUI();
                Bookmark.SetImageLayoutParameters(ilp);
                DialogResult = true;
            }		
            
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            this.RedrawImage(GetLayoutFromUI());

        }
       
        private void SetUIResolution(System.Drawing.Size size)
        {

            // A zero size means "native resolution"; index 0 is selected for it, and any entry
            // without an "x" is read back as 0x0 by GetLayoutFromUI.
            if (size.Width == 0 || size.Height == 0)
            {
                this.comboBoxResolution.SelectedIndex = 0;
            }
            else
            { 
                // The string must match the combo's item format exactly, e.g. Size(1280,720) gives
                // "1280x720"; a size not in the supported list also falls back to index 0.
                var res = size.Width.ToString() + "x" + size.Height.ToString();
                if (comboBoxResolution.Items.Contains(res))
                {
                    comboBoxResolution.SelectedItem = res;
                }
                else 
                    comboBoxResolution.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Items are boxed ints, so Contains compares by value; 0 or anything over 100 falls back
        /// to 100.
        /// </summary>
        private void SetUIQuality(int quality)
        {
            if (comboBoxQuality.Items.Contains(quality))
            {
                comboBoxQuality.SelectedItem = quality;
            }
            else
                comboBoxQuality.SelectedItem = 100;
        }

        /// <summary>
        /// Alpha 0 is not in the 1–255 list, so a stored 0 shows as 128.
        /// </summary>
        private void SetUIShading(int alpha)
        {
            if (comboBoxTextBackShade.Items.Contains(alpha))
            {
                comboBoxTextBackShade.SelectedItem = alpha;
            }
            else
                comboBoxTextBackShade.SelectedItem = 128;
        }

        private ImageLayoutParameters GetImageLayoutParameters()
        {
            // Returns the layout stored on the bookmark if any, otherwise fresh defaults;
            // GetLayoutFromUI starts from this so fields with no control, such as TextPadding, are
            // preserved.
            var ilp = Bookmark.GetImageLayoutParameters();

            if (ilp == null)
            {
                ilp = GetDefaults();
                ilp.FrameResolution = new System.Drawing.Size(0, 0);
                ilp.ImageQuality = 100;
                ilp.Caption.TextPadding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            }
            return ilp;
        }


        /// <summary>
        /// A 0x0 resolution makes ConvertFromBMI keep the snapshot's own size; padding is 3 on the
        /// left only.
        /// </summary>
        private ImageLayoutParameters GetDefaults()
        {
            var ilp = new ImageLayoutParameters();
            ilp.FrameResolution = new System.Drawing.Size(0, 0);
            ilp.ImageQuality = 100;
            ilp.Caption.TextPadding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            return ilp;
        }


        private void buttonSelectColour_Click(object sender, RoutedEventArgs e)
        {
            GetColor(sender);
            this.RedrawImage(GetLayoutFromUI());
        }

        private void GetColor(object sender)
        {

            System.Windows.Forms.ColorDialog colourDialog = new System.Windows.Forms.ColorDialog();

            // On cancel the button's Tag keeps its previous colour, but the caller still redraws.
            var ret = colourDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;

            if (ret == true)
            { 
                System.Drawing.Color sel = colourDialog.Color;

                var b = (Button)sender;
                // The colour is stored as a System.Drawing.Color in the button's Tag;
                // GetLayoutFromUI unboxes it, so every colour button's Tag must hold a Color
                // before that runs.
                b.Tag = sel;  
            }
        }


        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            RedrawImage(GetLayoutFromUI());
        }

        private void SetLayoutToUI(ImageLayoutParameters ilp)
        {
            // Each radio button is set by its own comparison, so a stored position outside these
            // four leaves all unchecked and GetPositioning then yields TopLeft.
            rbBottomLeft.IsChecked = ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.BottomLeft;

            rbBottomRight.IsChecked = ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.BottomRight;

            rbTopLeft.IsChecked = ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.TopLeft;

            rbTopRight.IsChecked = ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.TopRight;

            checkBoxShowCameraName.IsChecked = ilp.ShowCameraName;

            checkBoxCameraNumber.IsChecked=ilp.ShowCameraNumber;

            checkBoxShowDate.IsChecked = ilp.ShowDateTime;

            checkBoxNotes.IsChecked = ilp.ShowNotes;

            checkBoxSiteName.IsChecked = ilp.ShowSiteName;

            rbOverlay.IsChecked = ilp.Overlay;

            rbHeaderFooter.IsChecked = !ilp.Overlay;

            checkBoxEnableTextBackground.IsChecked = ilp.Caption.EnableTextBackgroud;
                                        
            SetUIResolution(ilp.FrameResolution);

            SetUIQuality(ilp.ImageQuality);

            SetUIShading(ilp.Caption.TextBackgroundAlphaBlend);

            textBoxNotes.Text = Bookmark.Notes;

            // These Tag assignments are what make the casts in GetLayoutFromUI valid, which is why
            // SetLayoutToUI must run before any redraw.
            buttonFontColour.Tag = ilp.Caption.TextColour;

            buttonTextBackground.Tag = ilp.Caption.TextBackgroundColour;

            buttonSidebarColour.Tag = ilp.Caption.SideBarColour;

            buttonHeaderFooterColour.Tag = ilp.Caption.CaptionBoxColour;
        }
        private void SetBookmarkSpecialToUI(VideoBookmark bookmark)
        {
            // Falls back to 0 when there is no bookmark or its SkippedFrames value lies outside
            // 0–30.
            comboBoxSkipFrames.SelectedItem=0;
            if (bookmark != null)
            {
                int SkipFrames = bookmark.SkippedFrames;
                if (comboBoxSkipFrames.Items.Contains(SkipFrames))
                    comboBoxSkipFrames.SelectedItem = SkipFrames;
            }
            else
            {
                comboBoxSkipFrames.SelectedItem = 0;
            }

        }
        private void GetBookmarkSpecialFromUI()
        {

            // The value is written back only when the tab is visible, so a hidden tab never
            // changes SkippedFrames.
            if (tabItemSpecial.Visibility==Visibility.Visible)
            {
                if (comboBoxSkipFrames.SelectedItem != null)
                { 
                    Bookmark.SkippedFrames = (int)comboBoxSkipFrames.SelectedItem;
                }
            }
        }
        private ImageLayoutParameters GetLayoutFromUI()
        {            
            ImageLayoutParameters ilp = GetImageLayoutParameters();
            ilp.Caption.CaptionAndTextPositioning = GetPositioning();
            ilp.ShowCameraName = checkBoxShowCameraName.IsChecked.Value;
            ilp.ShowCameraNumber = checkBoxCameraNumber.IsChecked.Value;
            ilp.ShowDateTime = checkBoxShowDate.IsChecked.Value;
            ilp.ShowNotes = checkBoxNotes.IsChecked.Value;
            ilp.ShowSiteName = checkBoxSiteName.IsChecked.Value;
            ilp.Overlay = rbOverlay.IsChecked.Value;
            // The direct cast throws if the Tag does not hold a System.Drawing.Color.
            ilp.Caption.TextColour = (System.Drawing.Color)buttonFontColour.Tag;

            // The text background applies only in overlay mode: its checkbox is enabled only then,
            // and the colour group only when overlay is on and the checkbox is checked.
            checkBoxEnableTextBackground.IsEnabled = rbOverlay.IsChecked.Value;
            groupBoxTextBackground.IsEnabled = checkBoxEnableTextBackground.IsEnabled;


            ilp.Caption.EnableTextBackgroud = checkBoxEnableTextBackground.IsChecked.Value;
            if (groupBoxTextBackground.IsEnabled)
                groupBoxTextBackground.IsEnabled = checkBoxEnableTextBackground.IsChecked.Value;


            // Header/footer colours matter only when the caption is appended, so that group is
            // disabled in overlay mode.
            groupBoxHeaderFooter.IsEnabled = !rbOverlay.IsChecked.Value;


            ilp.Caption.TextBackgroundColour = (System.Drawing.Color)buttonTextBackground.Tag;
            ilp.Caption.SideBarColour = (System.Drawing.Color)buttonSidebarColour.Tag;
            ilp.Caption.CaptionBoxColour = (System.Drawing.Color)buttonHeaderFooterColour.Tag;
        


            if (comboBoxResolution.SelectedItem != null)
            {
                string res = (string)comboBoxResolution.SelectedItem;
                if ( res.Contains("x")== true)
                { 
                    // "1280x720" splits into "1280" and "720"; if either fails to parse,
                    // FrameResolution keeps its previous value.
                    string[] ss = ((string)comboBoxResolution.SelectedItem).Split('x');
                    int width = 0;
                    int height = 0;
                    bool parsed = int.TryParse(ss[0], out width);
                    if (parsed)
                    {
                        parsed = int.TryParse(ss[1], out height);                        
                    }
                    if (parsed)
                    {
                        System.Drawing.Size sz = new System.Drawing.Size(width, height);

                        ilp.FrameResolution = sz;
                    }
                }
                else
                {
                    // An entry without "x" becomes 0x0, which ConvertFromBMI treats as the
                    // snapshot's native size.
                    ilp.FrameResolution = new System.Drawing.Size(0,0);
                }
            }

            if (comboBoxResolution.SelectedItem != null)
            {
                // The quality items are boxed ints, so the unboxing cast matches them.
                ilp.ImageQuality = (int)comboBoxQuality.SelectedItem;
            }

            if (comboBoxTextBackShade.SelectedItem != null)
            {
                ilp.Caption.TextBackgroundAlphaBlend = (int)comboBoxTextBackShade.SelectedItem;
            
            }

            return ilp;
        }


        /// <summary>
        /// Renders the snapshot at the chosen size, captions it and shows the JPEG-encoded result;
        /// it also stores notes and layout on the bookmark, so every preview change updates the
        /// bookmark even if the window is later closed with Close.
        /// </summary>
        private void RedrawImage(ImageLayoutParameters ilp)
        {
            if (Bookmark != null)
            {
                ImageCaptioning ic = new ImageCaptioning();
                // Only the caption fields are copied into the captioning object; resolution,
                // quality and the Show flags are used separately below.
                ic.CaptionParameters.TextPadding = ilp.Caption.TextPadding;

                ic.CaptionParameters.CaptionAndTextPositioning = ilp.Caption.CaptionAndTextPositioning;
                ic.CaptionParameters.TextBackgroundAlphaBlend = ilp.Caption.TextBackgroundAlphaBlend;
                ic.CaptionParameters.CaptionBoxColour = ilp.Caption.CaptionBoxColour;
                ic.CaptionParameters.EnableTextBackgroud = ilp.Caption.EnableTextBackgroud;
                ic.CaptionParameters.SideBarColour = ilp.Caption.SideBarColour;
                ic.CaptionParameters.TextBackgroundColour = ilp.Caption.TextBackgroundColour;
                ic.CaptionParameters.TextColour = ilp.Caption.TextColour;

                // Notes and layout are written to the bookmark before its caption text is
                // requested.
                Bookmark.Notes = textBoxNotes.Text;

                var image = ConvertFromBMI(Bookmark.Snapshot, ilp.FrameResolution);

                Bookmark.SetImageLayoutParameters(ilp);

                string[] captions = Bookmark.GetCaptionText();

                if (ilp.Overlay == true)
                {

                    // Overlay draws into the bitmap in place, while append returns a new, larger
                    // bitmap that replaces it.
                    ic.CaptionOverlay(image, captions);
                }
                else
                {
                    image = ic.CaptionAppend(image, captions);
                }

                var g = new ValriRen.Utilities.UI.Graphics();
                // The preview goes through a real JPEG encode at the chosen quality, so it shows
                // the compression the saved file will have.
                this.imageStill.Source = ImageFromBuffer(g.BitmapToJpegToBuffer(image, ilp.ImageQuality));
            }
        }

        private ImageCaptioning.CaptionPosition GetPositioning()
        {
            // TopLeft is the default and needs no branch, so an empty TopLeft block still yields
            // it.
            ImageCaptioning.CaptionPosition position = ImageCaptioning.CaptionPosition.TopLeft;

            if (rbBottomLeft.IsChecked.Value)
            {
                position = ImageCaptioning.CaptionPosition.BottomLeft;
            }
            else if (rbBottomRight.IsChecked.Value)
            {
                position = ImageCaptioning.CaptionPosition.BottomRight;
            }
            else if (rbTopLeft.IsChecked.Value)
            {
            }
            else if (rbTopRight.IsChecked.Value)
            {
                position = ImageCaptioning.CaptionPosition.TopRight;
                
            }
            return position;
        }


        /// <summary>
        /// Converts a WPF image to a GDI+ bitmap and resizes it to the requested width while
        /// keeping the source's aspect ratio.
        /// </summary>
        private System.Drawing.Bitmap ConvertFromBMI(System.Windows.Media.ImageSource bmi, System.Drawing.Size new_size)
        {
            // The stream is left open because a GDI+ Bitmap built from a stream needs that stream
            // for its whole lifetime.
            MemoryStream ms = new MemoryStream();
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)bmi));
            encoder.Save(ms);

            double height_width_ratio = 0.0;

            // Width and Height are WPF device-independent sizes; a zero width leaves the ratio 0,
            // which later gives a height of 0.
            if (bmi.Width > 0)
                height_width_ratio=((double)bmi.Height / (double)bmi.Width);


            System.Drawing.Bitmap tmp_bmp = new System.Drawing.Bitmap(ms);

            // A requested side under 10, including the 0x0 "native" value, means keep the source
            // size.
            if (new_size.Width < 10 || new_size.Height < 10)
            {
                new_size = new System.Drawing.Size(Convert.ToInt32(bmi.Width), Convert.ToInt32(bmi.Height));
            }

            // Only the requested width is used; height is derived from it, e.g. a 1920x1080 source
            // (ratio 0.5625) asked for 1280x1024 becomes 1280x720.
            new_size = new System.Drawing.Size(new_size.Width, Convert.ToInt32(new_size.Width * height_width_ratio));
            

            // Resizing is skipped when the decoded bitmap already has the target pixel size.
            if (new_size.Height != tmp_bmp.Height || new_size.Width != tmp_bmp.Width)
            {
                var g = new ValriRen.Utilities.UI.Graphics();
                tmp_bmp = g.ResizeImage(tmp_bmp, new_size);
            }

            return tmp_bmp;

        }

        private BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            BitmapImage bitmap = null;
            // An empty buffer yields null, which leaves the preview blank.
            if (bytes.Length > 0)
            { 
                MemoryStream stream = new MemoryStream(bytes);
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }

            return bitmap;
        }

        private void WindowStillImage_Loaded(object sender, RoutedEventArgs e)
        {
            // With no snapshot there is nothing to preview, so the window closes at once with a
            // false result.
            if (Bookmark.Snapshot == null)
            {
                System.Windows.Forms.MessageBox.Show("ERROR:No Image Selected", "Still Image Error");

                this.DialogResult = false;

            }
            else
            {
                this.imageStill.Source = Bookmark.Snapshot;           
                               
                // The stored layout is loaded into the controls before any handlers are attached,
                // so populating them triggers no redraws.
                SetLayoutToUI(GetImageLayoutParameters());
                SetBookmarkSpecialToUI(Bookmark);

                // Called for its side effect of enabling or disabling the text background and
                // header/footer controls to match the loaded mode; its result is discarded.
                GetLayoutFromUI();
                var ilp = GetImageLayoutParameters();
                ilp.FrameResolution = new System.Drawing.Size(0, 0);

                // From here on, any control change rebuilds the layout and rerenders the preview.
                this.comboBoxResolution.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
                comboBoxQuality.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
                comboBoxTextBackShade.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
              
                checkBoxShowDate.Click += new RoutedEventHandler(checkBox_Checked);
                checkBoxShowCameraName.Click += new RoutedEventHandler(checkBox_Checked);
                checkBoxCameraNumber.Click += new RoutedEventHandler(checkBox_Checked);
                checkBoxSiteName.Click += new RoutedEventHandler(checkBox_Checked);
                rbOverlay.Click += new RoutedEventHandler(checkBox_Checked);   
                rbBottomLeft.Click += new RoutedEventHandler(checkBox_Checked);
                rbBottomRight.Click += new RoutedEventHandler(checkBox_Checked);
                rbTopLeft.Click += new RoutedEventHandler(checkBox_Checked);
                rbTopRight.Click += new RoutedEventHandler(checkBox_Checked);
                rbHeaderFooter.Click +=new RoutedEventHandler(checkBox_Checked);
                textBoxNotes.TextChanged += new TextChangedEventHandler(checkBox_Checked);
                
                checkBoxEnableTextBackground.Click += new RoutedEventHandler(checkBox_Checked);
                checkBoxNotes.Click +=new RoutedEventHandler(checkBox_Checked);

                buttonResetToDefaults.Click += new RoutedEventHandler(buttonResetToDefaults_Click);
                buttonFontColour.Click += this.buttonSelectColour_Click;
                buttonTextBackground.Click += this.buttonSelectColour_Click;

                buttonHeaderFooterColour.Click += this.buttonSelectColour_Click;
                buttonSidebarColour.Click += this.buttonSelectColour_Click;

                // The Allow flags only disable controls; the values loaded from the stored layout
                // stay selected.
                rbOverlay.IsEnabled=AllowOverlay;
                rbHeaderFooter.IsEnabled=AllowHeaderFooter;
                comboBoxResolution.IsEnabled=AllowResolution;
                comboBoxQuality.IsEnabled=AllowQuality;
                tabItemSpecial.Visibility = ShowSpecialTab ? Visibility.Visible : Visibility.Collapsed;
                if (ShowCopyToClipboard == false)
                    this.btnCopy.Visibility = System.Windows.Visibility.Collapsed;

                if (StartWithCaptionItemsUnchecked == true)
                {
                    checkBoxCameraNumber.IsChecked = false;
                    checkBoxNotes.IsChecked = false;
                    checkBoxShowCameraName.IsChecked=false;
                    checkBoxShowDate.IsChecked = false;
                    checkBoxSiteName.IsChecked = false;
                }

                // First real render; it replaces the raw snapshot with the captioned BitmapImage
                // that Save and Copy cast.
                this.RedrawImage(GetLayoutFromUI());

                
            }
        }

        private void buttonResetToDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Redrawing with the defaults writes them to the bookmark; SetLayoutToUI then changes
            // control values, which fires the now-attached handlers and can trigger further
            // redraws from the controls.
            ImageLayoutParameters ilp = GetDefaults();
            RedrawImage(ilp);
            SetLayoutToUI(ilp);
            SetBookmarkSpecialToUI(null);
        }
    }

}
