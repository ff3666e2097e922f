/*
 * Pushes a requested frame rate and resolution into an ONVIF camera's H264 encoder settings. The
 * device overload looks up the media channel and profiles, then runs the per-profile overload on
 * each. That overload snaps the request to values the encoder offers, writes them into the
 * profile's encoder configuration and saves it through the media service.
 */
using System;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.ONVIF {
    public class Video {

        private ONVIFTools _onvif = new ONVIFTools();

        public bool SetConfiguration(CaptureDevice device, int fps, string resolution) {
            WebServices.Device d;
            WebServices.Media m;
            WebServices.Profile[] p;
            bool ret = _onvif.GetDeviceChannel(device, out d, out m, out p);
            if (ret) {
                int fails = 0;
                foreach (var profile in p) {
                    if (!SetConfiguration(m, profile, fps, resolution))
                        fails++;
                }
                // True if any profile succeeded, e.g. 3 profiles with 2 failures gives true; an
                // empty profile array gives 0 != 0, so false.
                ret = fails != p.Length;
            }
            return ret;
        }

        public bool SetConfiguration(WebServices.Media media_channel, WebServices.Profile profile, int set_fps, string set_resolution) {
            WebServices.VideoEncoderConfigurationOptions vec_options;            
            bool ret = _onvif.GetVideoEncodingConfigurations(media_channel, profile, out vec_options);
            // Only H264 options are used; without them the profile counts as failed and is left
            // unchanged.
            if (ret) ret = vec_options.H264 != null;

            if (ret) {
                var available_resolutions = ParseResolutions(vec_options.H264.ResolutionsAvailable);
                var available_framerates = ParseFrameRates(vec_options.H264.FrameRateRange);

                // find closest resolution to one user requested
                int index;
                set_resolution = Utilities.General.GetClosestResolution(set_resolution, available_resolutions, out index);
                set_fps = Utilities.General.GetClosestInt(set_fps, available_framerates);
                
                // assign new fps
                profile.VideoEncoderConfiguration.RateControl.FrameRateLimit = set_fps;

                // assign new resolution
                System.Drawing.Size size;
                // If parsing fails, the old resolution stays but the new frame rate is still
                // saved.
                if (Utilities.General.TryParseResolution(set_resolution, out size)) {
                    profile.VideoEncoderConfiguration.Resolution.Height = size.Height;
                    profile.VideoEncoderConfiguration.Resolution.Width = size.Width;
                }

                // save back
                try {
                    // The second argument is ONVIF's ForcePersistence flag; any exception becomes
                    // a false result.
                    media_channel.SetVideoEncoderConfiguration(profile.VideoEncoderConfiguration, true);
                }
                catch(Exception) {
                    ret = false;
                }
            }
            return ret;
        }

        private System.Collections.Generic.List<int> ParseFrameRates(WebServices.IntRange range) {
            System.Collections.Generic.List<int> ret = new System.Collections.Generic.List<int>();
            // Expands the inclusive range, e.g. Min 1 and Max 5 give 1 through 5; Min above Max
            // gives an empty list.
            for (int i = range.Min; i <= range.Max; i++) {
                ret.Add(i);
            }
            return ret;
        }

        private System.Collections.Generic.List<string> ParseResolutions(WebServices.VideoResolution[] resolutions) {
            var ret = new System.Collections.Generic.List<string>();            
            foreach (WebServices.VideoResolution r in resolutions) {
                ret.Add(r.Width.ToString() + "x" + r.Height.ToString());
            }            
            return Utilities.General.SortResolutionsAscending(ret);
        }
    }
}
