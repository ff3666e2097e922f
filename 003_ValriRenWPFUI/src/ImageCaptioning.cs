using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValriRen.WPF.UI
{
    public class ImageCaptioning
    {
        /// <summary>
        /// Given the specified parameters this routine will  inject a caption
        /// in a image that has been converted into a BitmapImage.
        /// </summary>
        /// <param name="image">The current image</param>
        /// <param name="position">The relative position of the caption, the image 
        /// will be adjusted to accomodate the caption</param>
        /// <param name="caption_type">Overlay, will overwrite the bottom of the image,
        /// Append, will enlarge the image to append the caption to the image and keep
        /// the entire image visible</param>
        /// <param name="message"></param>
        /// <returns></returns>
        public BitmapImage CaptionImage(BitmapImage image, ValriRen.Utilities.UI.Graphics.ImageCaptioning.CaptionPosition position, CaptionType caption_type, string[] message)
        {
            ValriRen.Utilities.UI.Graphics.ImageCaptioning caption = new ValriRen.Utilities.UI.Graphics.ImageCaptioning();
            System.Drawing.Bitmap bmp = this.ConvertFromBMI(image);
            caption.CaptionParameters.TextPadding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            caption.CaptionParameters.CaptionAndTextPositioning = position;
            caption.CaptionParameters.TextBackgroundAlphaBlend = 128;

            // verify that the message does not have any null values, this 
            // just removes the fields that are null
            List<string> msgs = new List<string>();
            // A null message array throws here; null and empty entries are both dropped.
            for (int i = 0; i < message.Length; i++)
            {
                if (!string.IsNullOrEmpty(message[i])) { msgs.Add(message[i]); }
            }

            // verify that we have four message slots used
            // the caption requires to place each set of characters evenly
            // which is a two at the bottom and two at the top.
            for (int i = msgs.Count; i < message.Length; i++)
            {
                msgs.Add(string.Empty);
            }
            
            // we have an empty center which is screwing up the
            // recombinatorial logic.  Lets remove and exchange
            // the line without changing the order
            if (msgs.Count > 2)
            {
                if (string.IsNullOrEmpty(msgs[1]))
                {
                    msgs.RemoveAt(1);
                }
                else if(string.IsNullOrEmpty(msgs[2]))
                {
                    msgs.RemoveAt(2);
                }
            }

            message = new string[msgs.Count];
            msgs.CopyTo(message);

            // overlay or append caption to the image
            if (caption_type == CaptionType.Overlay)
            {
                caption.CaptionOverlay(bmp, message);
            }
            else
            {
                bmp = caption.CaptionAppend(bmp, message);
            }

            // conver the bitmap to a jpeg and place it in a memory location
            ValriRen.Utilities.UI.Graphics graph = new ValriRen.Utilities.UI.Graphics();
            // Quality 100 keeps the re-encoded JPEG as close to the captioned bitmap as the
            // encoder allows.
            return this.ImageFromBuffer(graph.BitmapToJpegToBuffer(bmp, 100));
        }

        /// <summary>
        /// Converts a CAPTIONED IMAGE into a Bitmap Image
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            System.Windows.Media.Imaging.BitmapImage bitmapimage = null;

            //Convert captioned image to a viewable source
            if (bytes.Length > 0)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapimage.BeginInit();
                // The stream is left open because the BitmapImage reads from it and the default
                // cache option may load lazily.
                bitmapimage.StreamSource = ms;
                bitmapimage.EndInit();
            }

            return bitmapimage;
        }
        /// <summary>
        /// A BitmapImage cannot be acted on directly from a graphics utility
        /// since this is a flat structure. To overcome this type cast, it was
        /// necessary to work with a specific bitmap encoder and move it into a
        /// Bitmap using drawing.
        /// </summary>
        /// <param name="bmi"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap ConvertFromBMI(BitmapImage bmi)
        {
            //convert image format
            System.IO.MemoryStream outStream = new System.IO.MemoryStream();
            // Passes through BMP so System.Drawing can read the pixels of a WPF image; the stream
            // stays open because a System.Drawing.Bitmap built from a stream needs it for its
            // lifetime.
            BmpBitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmi));
            enc.Save(outStream);
            return new System.Drawing.Bitmap(outStream);
        }
    }
}
