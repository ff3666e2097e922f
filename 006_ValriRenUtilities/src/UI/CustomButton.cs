using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// Receives the picture box of the button that was clicked.
    /// </summary>
    public delegate void CustomButtonClicked(PictureBox sender);

    public class CustomButton
    {
        private PictureBox _picturebox; // conatins refernce to the picture box administered
        private Image _b_down_image; // custom "mouse down" image
        private Image _b_up_image; // custom "mouse up" image
        public event CustomButtonClicked Clicked; // button clicked event

        public CustomButton(PictureBox picturebox, string down_image, string up_image)
        {
            // Path.GetFullPath throws on an empty string, so a placeholder name is used; it
            // resolves against the current directory and, unless such a file exists, LoadImage
            // returns the error image.
            if (string.IsNullOrEmpty(down_image))
                down_image = "not supplied";
            if (string.IsNullOrEmpty(up_image))
                up_image = "not supplied";
            string d_image = Path.GetFullPath(down_image);
            string u_image = Path.GetFullPath(up_image);


            // initialise
            InitButtons(picturebox, LoadImage(d_image), LoadImage(u_image));
        }

        private void InitButtons(PictureBox picturebox, Image down_image, Image up_image)
        {
            // set refernces
            _b_down_image = down_image;
            _b_up_image = up_image;
            _picturebox = picturebox;

            // The handlers are attached once and never removed, so the picture box keeps this
            // object alive.
            _picturebox.MouseDown += new MouseEventHandler(pictureBox1_MouseDown);
            _picturebox.MouseUp += new MouseEventHandler(pictureBox1_MouseUp);
            _picturebox.MouseLeave += new EventHandler(pictureBox1_MouseLeave);
            // Images are drawn as the background, stretched to the box size.
            _picturebox.BackgroundImageLayout = ImageLayout.Stretch;
            _picturebox.BackgroundImage = _b_up_image;
            _picturebox.Cursor = Cursors.Hand;


        }

        /// <summary>
        /// Initialise the PictureBox with "Down" and "Up" images
        /// </summary>
        /// <param name="picturebox">The picturebox control being administered</param>
        /// <param name="down_image">Image to display when button is pressed</param>
        /// <param name="up_image">Image to display when button is released</param>
        public CustomButton(PictureBox picturebox, Image down_image, Image up_image)
        {
            InitButtons(picturebox, down_image, up_image);
        }

        /// <summary>
        /// Method to return a generic error image if problem loading corrct file
        /// </summary>
        /// <param name="image_file"></param>
        /// <returns></returns>
        private Image LoadImage(string image_file)
        {
            Image result;
            // A missing file gets the stock error image of a new PictureBox instead of an
            // exception.
            if (!System.IO.File.Exists(image_file))
            {
                PictureBox pb = new PictureBox();
                result = pb.ErrorImage;
            }
            else
            {
                // Image.FromFile keeps the file locked while the image is in use.
                result = Image.FromFile(image_file);
            }
            return result;
        }

        #region event handling

        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            // Restores the up image if the pointer leaves while the button is pressed.
            this._picturebox.BackgroundImage = _b_up_image;
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            this._picturebox.BackgroundImage = _b_up_image;
            // raise a click event if the mouse is within the confines of the object
            Rectangle boundary = new Rectangle(new Point(0, 0), this._picturebox.Size);
            // e.Location is in client coordinates, so a rectangle at 0,0 of the box size tests
            // whether the release happened over the box; releasing outside gives no click.
            if (boundary.Contains(e.Location))
            {
                if (this.Clicked != null)
                    this.Clicked(this._picturebox);
            }
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            this._picturebox.BackgroundImage = _b_down_image;
        }
        #endregion
    }
}
