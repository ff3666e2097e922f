/*
 * Carries one frame through the capture filters: the key of its source, its encoded bytes, when it
 * arrived, and a property bag through which filters hand sizes, rates and flags to later steps.
 * The helper methods only read that bag, so a frame's kind depends on which properties an earlier
 * step set.
 */
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using unsafe_flags = System.Int64;



namespace ValriRen.NVR.VideoCapture
{
    public class ImageData : EventArgs
    {
        public int ImageKey { get; set; }
        public System.IO.MemoryStream Data { get; set; }
        public DateTime TimeReceived { get; set; }
        public BasicPropertyBag Properties { get; set; }

        private Constants _constants = new Constants();

        public ImageData()
        {
            // The key stays -1 until a caller assigns one; every frame also gets its own empty
            // property bag here.
            ImageKey = -1;
            Properties = new BasicPropertyBag();
        }
       

        /// <summary>
        /// Returns true only when none of these markers is present: a VIDEOLOSS flag, a
        /// "connectionstate" of VIDEOLOSS or "disconnected", or a "connecting", "disconnected" or
        /// "highlightedmotion" key. Status and highlighted-motion frames therefore report false,
        /// and a frame with none of these properties reports true.
        /// </summary>
        public bool IsCapturedImage()
        {
            bool captured_image = false;
            captured_image= Properties.Get<bool>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS, false);
            if(!captured_image)
                captured_image = Properties.Get<string>("connectionstate", string.Empty) == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS;
            if(!captured_image)
                captured_image = Properties.Get<string>("connectionstate", string.Empty) ==  "disconnected";
            if(!captured_image)
                captured_image = Properties.Exists("connecting");;
            if (!captured_image)
                captured_image = Properties.Exists("disconnected");
            if (!captured_image)
                captured_image = Properties.Exists("highlightedmotion");

            return !captured_image;
        }

        public bool IsVideoLoss()
        {
            return (Properties.Get<bool>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS, false)
                || Properties.Get<string>("connectionstate", string.Empty) == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS);
        }

        public bool IsHighlightedMotionImage()
        {
            return (Properties.Exists("highlightedmotion"));
        }

        public bool IsVirtualChannel()
        {
            return Properties.Exists("virtual");
        }

        public int? GetVirtualSourceID()
        {
            int? source_id = null;
            if (IsVirtualChannel())
            {
                // For a "virtual" dictionary such as {"id": "7"} the method returns 7; a missing,
                // empty or non-numeric id gives null.
                Dictionary<string, string> virtual_fields = Properties.Get<Dictionary<string, string>>("virtual", new Dictionary<string, string>());
                if (virtual_fields.ContainsKey("id") && !string.IsNullOrEmpty(virtual_fields["id"]))
                {
                    int id = 0;
                    if (int.TryParse(virtual_fields["id"], out id))
                        source_id = id;
                }
            }

            return source_id;
        }

        public Size GetResolution()
        {
            // Prefers the decoded size and falls back to the source size; the parsed value is
            // returned whatever TryParseResolution reports.
            string resolution = Properties.Get<string>("resolution_decoded", string.Empty);
            if (string.IsNullOrWhiteSpace(resolution))
                resolution = Properties.Get<string>("resolution_source", string.Empty);
            Size resolution_size = new Size();
            General.TryParseResolution(resolution, out resolution_size);
            return resolution_size;

        }

        public bool ProcessImage()
        {
            // A missing "execute" property means the frame is processed.
            return Properties.Get<bool>("execute", true);
        }
    }
}
