/*
 * Overlays per-camera caption text on WPF labels as frames pass through an image-processing chain.
 * Callers register layout parameters and a label for each image key. Execute then decides per
 * frame whether to caption it and runs _UpdateCaption on the label's dispatcher, which builds the
 * text from frame properties and styles the label once per parameter set. Alert swaps a label's
 * foreground or background and later restores the brushes recorded during that styling. One lock
 * object guards the dictionaries across the public methods and the caption update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageCaptioningFilter : ImageOperationBase               
    {
        /// <summary>
        /// When true, the default, only frames carrying a "displayed" property are captioned; when
        /// false, every frame for a visible label is.
        /// </summary>
        public bool CaptionDisplayedImagesOnly { get; set; }
        private Dictionary<int, NVR.Utilities.ImageLayoutParameters> _ilp = new Dictionary<int, NVR.Utilities.ImageLayoutParameters>();
        private Dictionary<int, bool> _ilp_attributes_set = new Dictionary<int, bool>();
        private Dictionary<int, Label> _caption_surface = new Dictionary<int, Label>();
        /// <summary>
        /// Token names found between dollar signs in earlier captions; shared by all image keys and
        /// emptied whenever any key's parameters are set or created.
        /// </summary>
        private List<string> _ilp_notes_substitutions = new List<string>();        

        /// <summary>
        /// Filled when a key's label is first styled; Alert ignores a key until it has an entry
        /// here.
        /// </summary>
        private Dictionary<int, DefaultAttributes> _default_attributes = new Dictionary<int, DefaultAttributes>();

        public ImageCaptioningFilter()
        {
            FilterName = "ImageCaptioningFilter";           
            CaptionDisplayedImagesOnly = true;
        }

        private object _sync_ilp = new object();
        /// <summary>
        /// Clears the key's styled flag, so the next visible non-empty caption re-applies colours
        /// and alignment and re-records the defaults.
        /// </summary>
        public void SetCaptionLayoutParameters(int id, NVR.Utilities.ImageLayoutParameters ilp)
        {
            lock (_sync_ilp)
            {
                _ilp[id] = ilp;
                _ilp_attributes_set[id] = false;
                _ilp_notes_substitutions = new List<string>();
            }
        }

        /// <summary>
        /// The first label registered for an id is kept and later calls are ignored until
        /// RemoveCaptionSurface; registration makes the label visible.
        /// </summary>
        public void AssignCaptionSurface(int id, Label caption_surface)
        {            
            lock (_sync_ilp)
            {
                if (!_caption_surface.ContainsKey(id))
                {
                    _caption_surface[id] = caption_surface;
                    caption_surface.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Hides the label before forgetting it, because after removal the filter no longer updates
        /// it; unknown ids are ignored.
        /// </summary>
        public void RemoveCaptionSurface(int id)
        {
            lock (_sync_ilp)
            {
                if (_caption_surface.ContainsKey(id))
                {
                    _caption_surface[id].Visibility = Visibility.Hidden;
                    _caption_surface.Remove(id);                    
                }
            }
        }

        /// <summary>
        /// The background argument picks which brush is swapped: enabled applies alert_colour,
        /// disabled restores the recorded default. Ids lacking a label or recorded defaults are
        /// ignored.
        /// </summary>
        public void Alert(int id, bool enabled, Brush alert_colour, bool background)
        {
            lock (_sync_ilp)
            {
                if (_caption_surface.ContainsKey(id) &&
                   _default_attributes.ContainsKey(id))
                {
                    if (background)
                    {
                        if (enabled)
                            _caption_surface[id].Background = alert_colour;
                        else
                            _caption_surface[id].Background = _default_attributes[id].BackColour;
                    }
                    else
                    {
                        if (enabled)
                            _caption_surface[id].Foreground = alert_colour;
                        else
                            _caption_surface[id].Foreground = _default_attributes[id].Forecolor;
                    }
                }
            }
        }

        protected override void Execute(ImageData image_data)
        {
            // Frames arriving while the queue holds more than BufferLimit items go to
            // AddFrameDropped uncaptioned; base.Execute runs in both cases.
            if (_GetQueueCount() <= BufferLimit)
            {
                bool should_show_caption = image_data.Properties.Exists("displayed");
                if (!should_show_caption && !CaptionDisplayedImagesOnly)
                    should_show_caption = true;

                if (_caption_surface.ContainsKey(image_data.ImageKey))
                {                    
                    Label caption_label = _caption_surface[image_data.ImageKey];
                    // Visibility is read through the dispatcher because WPF elements may only be
                    // touched on their owning thread; a hidden label suppresses the caption even
                    // for displayed frames.
                    if (caption_label.Dispatcher.Invoke(() => caption_label.Visibility) == Visibility.Hidden)
                        should_show_caption = false;

                    if (should_show_caption)
                    {
                        try
                        {
                            // Any exception from the update is caught and discarded so the frame
                            // still reaches base.Execute.
                            _caption_surface[image_data.ImageKey].Dispatcher.Invoke(() =>
                            {
                                _UpdateCaption(image_data);
                            });
                        }
                        catch (Exception) { }
                    }
                }
            }
            else
                AddFrameDropped(image_data);

            base.Execute(image_data);
        }

        private void _UpdateCaption(ImageData image_data)
        {
            lock (_sync_ilp)
            {
                StringBuilder caption = new StringBuilder();

                // A key captioned before any SetCaptionLayoutParameters call gets default
                // parameters, which also empties the shared substitution list.
                if (!_ilp.ContainsKey(image_data.ImageKey))
                {
                    _ilp[image_data.ImageKey] = new NVR.Utilities.ImageLayoutParameters();
                    _ilp_attributes_set[image_data.ImageKey] = false;
                    _ilp_notes_substitutions = new List<string>();                   
                }

                // Camera numbers print one-based: property 0 gives "Cam#1", and a missing property
                // defaults to -1 and gives "Cam#0".
                if (_ilp[image_data.ImageKey].ShowCameraNumber)
                    caption.Append("Cam#" + (image_data.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) + 1).ToString());

                // Name and site share the line with ", " (camera 2 named Gate gives "Cam#3,
                // Gate"); date and notes each start a new line when text precedes them.
                if (_ilp[image_data.ImageKey].ShowCameraName)
                    caption.Append((caption.Length > 0 ? ", " : string.Empty) + image_data.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, "n/a"));

                if (_ilp[image_data.ImageKey].ShowSiteName)
                    caption.Append((caption.Length > 0 ? ", " : string.Empty) + image_data.Properties.Get<string>("site_name", "n/a"));                

                if (_ilp[image_data.ImageKey].ShowDateTime)
                    caption.Append((caption.Length > 0 ? Environment.NewLine : string.Empty) + 
                        image_data.TimeReceived.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));

                if (_ilp[image_data.ImageKey].ShowNotes)
                {
                    StringBuilder notes = new StringBuilder(image_data.Properties.Get<string>("notes", string.Empty));
                    if (notes.Length > 0)
                    {
                        // Only tokens learned from earlier captions are replaced, and "$r$"
                        // becomes a line break only once some token is known. Example: notes "Door
                        // $door_state$" with door_state "open" show the raw token on the first
                        // frame, which records door_state, then "Door open" from the next frame.
                        // Tokens whose property is absent stay in the text.
                        if (_ilp_notes_substitutions.Count() > 0)
                        {
                            foreach (var s in _ilp_notes_substitutions)
                            {
                                if (image_data.Properties.Exists(s))
                                    notes.Replace("$" + s + "$", image_data.Properties.GetAsString(s, string.Empty));
                            }
                            notes.Replace("$r$", Environment.NewLine);
                        }
                        caption.Append((caption.Length > 0 ? Environment.NewLine : string.Empty) + notes.ToString());
                    }
                }

                if (_caption_surface.ContainsKey(image_data.ImageKey))
                {
                    // build list of notes substitutions to replace in the future
                    foreach (Match x in Regex.Matches(caption.ToString(), @"\$(.*?)\$"))
                    {
                        // The scan runs on the finished caption, so replaced tokens are gone and
                        // only unresolved ones are found; each name is stored once.
                        if (!_ilp_notes_substitutions.Contains(x.Groups[1].Value))
                            _ilp_notes_substitutions.Add(x.Groups[1].Value);
                    }

                    // Content is replaced on every update, even with an empty string, so old text
                    // never lingers.
                    _caption_surface[image_data.ImageKey].Content = caption.ToString();
                    // A visible label with text is made fully opaque, while an empty caption sets
                    // opacity 0 below, so the label vanishes whenever every caption part is empty.
                    if (_caption_surface[image_data.ImageKey].Visibility == Visibility.Visible && caption.Length > 0)
                    {
                        // Make the label visible; it is visible and has text to attract attention!                                
                        _caption_surface[image_data.ImageKey].Opacity = 1;

                        // Change the attributes of the label as they would display on screen
                        if (!_ilp_attributes_set[image_data.ImageKey])
                        {
                            // Gather default attributes so we can alert following changes to labels
                            _default_attributes[image_data.ImageKey] = new DefaultAttributes();

                            // Text colour keeps its own alpha from the parameters, unlike the
                            // background below.
                            _caption_surface[image_data.ImageKey].Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                _ilp[image_data.ImageKey].Caption.TextColour.A,
                                _ilp[image_data.ImageKey].Caption.TextColour.R,
                                _ilp[image_data.ImageKey].Caption.TextColour.G,
                                _ilp[image_data.ImageKey].Caption.TextColour.B));
                            _default_attributes[image_data.ImageKey].Forecolor = _caption_surface[image_data.ImageKey].Foreground;                            

                            // The blend value is narrowed to a byte; a disabled text background
                            // forces alpha 0, leaving the background transparent though its RGB
                            // still comes from the parameters.
                            Byte alpha_blend = (byte)_ilp[image_data.ImageKey].Caption.TextBackgroundAlphaBlend;
                            if (!_ilp[image_data.ImageKey].Caption.EnableTextBackgroud)
                            {
                                alpha_blend = 0;
                            }
                            _caption_surface[image_data.ImageKey].Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                alpha_blend,
                                _ilp[image_data.ImageKey].Caption.TextBackgroundColour.R,
                                _ilp[image_data.ImageKey].Caption.TextBackgroundColour.G,
                                _ilp[image_data.ImageKey].Caption.TextBackgroundColour.B));
                            _default_attributes[image_data.ImageKey].BackColour = _caption_surface[image_data.ImageKey].Background;

                            // Flags are tested in order, so ShiftUp with ShiftDown ends Bottom and
                            // ShiftLeft with ShiftRight ends Right; with no flag the label keeps
                            // its current alignment.
                            if ((_ilp[image_data.ImageKey].Caption.CaptionAndTextPositioning & NVR.Utilities.CaptionAndTextPositioning.ShiftUp) == NVR.Utilities.CaptionAndTextPositioning.ShiftUp)
                            {
                                _caption_surface[image_data.ImageKey].VerticalAlignment = VerticalAlignment.Top;
                            }
                            if ((_ilp[image_data.ImageKey].Caption.CaptionAndTextPositioning & NVR.Utilities.CaptionAndTextPositioning.ShiftDown) == NVR.Utilities.CaptionAndTextPositioning.ShiftDown)
                            {
                                _caption_surface[image_data.ImageKey].VerticalAlignment = VerticalAlignment.Bottom;
                            }
                            if ((_ilp[image_data.ImageKey].Caption.CaptionAndTextPositioning & NVR.Utilities.CaptionAndTextPositioning.ShiftLeft) == NVR.Utilities.CaptionAndTextPositioning.ShiftLeft)
                            {
                                _caption_surface[image_data.ImageKey].HorizontalAlignment = HorizontalAlignment.Left;
                            }
                            if ((_ilp[image_data.ImageKey].Caption.CaptionAndTextPositioning & NVR.Utilities.CaptionAndTextPositioning.ShiftRight) == NVR.Utilities.CaptionAndTextPositioning.ShiftRight)
                            {
                                _caption_surface[image_data.ImageKey].HorizontalAlignment = HorizontalAlignment.Right;
                            }

                            // Later frames skip this block until SetCaptionLayoutParameters clears
                            // the flag, so brushes set by Alert are not overwritten by ordinary
                            // updates.
                            _ilp_attributes_set[image_data.ImageKey] = true;
                        }
                    }

                    // There is no caption, initially it starts hidden
                    if (caption.Length == 0)
                        _caption_surface[image_data.ImageKey].Opacity = 0;
                }
            }
        }

        /// <summary>
        /// Brushes captured at styling time so Alert can restore them when an alert ends.
        /// </summary>
        private class DefaultAttributes
        {
            public Brush Forecolor { get; set; }
            public Brush BackColour { get; set; }
        }
    }
}
