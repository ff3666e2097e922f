/*
 * Reads and writes the brightness, colour saturation, contrast and sharpness of each video source
 * on an ONVIF device. The device-level methods first get the device's media channel from
 * ONVIFTools. They list its video sources, then read or write settings through an imaging channel
 * for each source. The i-th entry of every list belongs to the i-th source. ONVIFImageSettings
 * converts between the service types and dictionaries keyed by four display labels. A set is a
 * read-modify-write: current values are fetched, the specified fields are replaced, and all values
 * are sent back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.ONVIF
{
    public class Imaging
    {
        /// <summary>
        /// The same four label strings are used in both directions, so a dictionary from
        /// ConvertSettingsTo can be edited and passed back to ConvertSettingsFrom.
        /// </summary>
        public class ONVIFImageSettings
        {
            private string _brightness = "Brightness";
            private string _coloursaturation = "Colour Saturation";
            private string _contrast = "Contrast";
            private string _sharpness = "Sharpness";
         
            /// <summary>
            /// Each range that is present becomes every integer from Min to Max inclusive, after
            /// truncation to int. Example: Min 0 and Max 100 give 101 values, 0 to 100. Max below
            /// Min gives an empty list through Math.Max. A missing range leaves its key out.
            /// </summary>
            public Dictionary<string, List<int>> ConvertOptionsTo(WebServices.ImagingOptions20 image_options)
            {
                Dictionary<string,List<int>> to_p = new Dictionary<string,List<int>>();

                if (image_options.Brightness != null)
                {
                    to_p[_brightness] = Enumerable.Range((int)image_options.Brightness.Min, Math.Max(0, (int)image_options.Brightness.Max - (int)image_options.Brightness.Min + 1)).ToList<int>();
                }
                if (image_options.ColorSaturation != null)
                {
                    to_p[_coloursaturation] = Enumerable.Range((int)image_options.ColorSaturation.Min, Math.Max(0, (int)image_options.ColorSaturation.Max - (int)image_options.ColorSaturation.Min + 1)).ToList<int>();
                }
                if (image_options.Contrast != null)
                {
                    to_p[_contrast] = Enumerable.Range((int)image_options.Contrast.Min, Math.Max(0, (int)image_options.Contrast.Max - (int)image_options.Contrast.Min + 1)).ToList<int>();
                }
                if (image_options.Sharpness != null)
                {
                    to_p[_sharpness] = Enumerable.Range((int)image_options.Sharpness.Min, Math.Max(0, (int)image_options.Sharpness.Max - (int)image_options.Sharpness.Min + 1)).ToList<int>();
                }

                return to_p;
            }
            /// <summary>
            /// Writes all four keys, truncating each value to an int.
            /// </summary>
            public Dictionary<string, int> ConvertSettingsTo(WebServices.ImagingSettings20 image_settings)
            {
                Dictionary<string, int> to_p = new Dictionary<string, int>();
                to_p[_brightness] = (int)image_settings.Brightness;
                to_p[_coloursaturation] = (int)image_settings.ColorSaturation;
                to_p[_contrast] = (int)image_settings.Contrast;
                to_p[_sharpness] = (int)image_settings.Sharpness;

                return to_p;
            }
            /// <summary>
            /// Copies only the keys present into the existing object and leaves its Specified flags
            /// as they are.
            /// </summary>
            public void ConvertSettingsFrom(Dictionary<string, int> from_p, WebServices.ImagingSettings20 to_current_image_settings)
            {
                if (from_p.ContainsKey(_brightness)) to_current_image_settings.Brightness = (float)from_p[_brightness];
                if (from_p.ContainsKey(_coloursaturation)) to_current_image_settings.ColorSaturation = (float)from_p[_coloursaturation];
                if (from_p.ContainsKey(_contrast)) to_current_image_settings.Contrast = (float)from_p[_contrast];
                if (from_p.ContainsKey(_sharpness)) to_current_image_settings.Sharpness = (float)from_p[_sharpness];
            }
            /// <summary>
            /// Sets both the value and its Specified flag for each key present. Fields left
            /// unspecified are the ones the list overload of SetImagingSettings keeps at the
            /// device's current value.
            /// </summary>
            public WebServices.ImagingSettings20 ConvertSettingsFrom(Dictionary<string, int> from_p)
            {
                WebServices.ImagingSettings20 to_current_image_settings = new WebServices.ImagingSettings20();
                if (from_p.ContainsKey(_brightness))
                {
                    to_current_image_settings.Brightness = (float)from_p[_brightness];
                    to_current_image_settings.BrightnessSpecified = true;
                }
                if (from_p.ContainsKey(_coloursaturation))
                {
                    to_current_image_settings.ColorSaturation = (float)from_p[_coloursaturation];
                    to_current_image_settings.ColorSaturationSpecified = true;
                }
                if (from_p.ContainsKey(_contrast))
                {
                    to_current_image_settings.Contrast = (float)from_p[_contrast];
                    to_current_image_settings.ContrastSpecified = true;
                }
                if (from_p.ContainsKey(_sharpness))
                {
                    to_current_image_settings.Sharpness = (float)from_p[_sharpness];
                    to_current_image_settings.SharpnessSpecified = true;
                }

                return to_current_image_settings;
            }
        }

        private ONVIFTools _onvif = new ONVIFTools(); 

        /// <summary>
        /// Returns false without contacting the device when the list is empty.
        /// </summary>
        public bool SetImagingSettings(DeviceDiscovery.CaptureDevice device, List<Dictionary<string, int>> image_settings)
        {
            bool result = false;

            List<WebServices.ImagingSettings20> converted_settings = new List<WebServices.ImagingSettings20>();

            ONVIFImageSettings onvif = new ONVIFImageSettings();
            foreach (var image_setting in image_settings)
            {
                converted_settings.Add(onvif.ConvertSettingsFrom(image_setting));
            }
            if (converted_settings.Count > 0)
            {
                result = SetImagingSettings(device, converted_settings);
            }

            return result;
        }

        /// <summary>
        /// Entry i changes only its specified fields on source i's current settings; entries beyond
        /// the sources read are ignored. Every current setting is then written back, including
        /// those of sources that had no entry. The result is false if getting the channel, reading
        /// or any write fails.
        /// </summary>
        public bool SetImagingSettings(DeviceDiscovery.CaptureDevice device, List<WebServices.ImagingSettings20> image_settings)
        {
            bool result = false;
            WebServices.Device dev;
            WebServices.Media media_channel;
            WebServices.Profile[] profiles;
            result = _onvif.GetDeviceChannel(device, out dev, out media_channel, out profiles);
            if (result)
            {
                List<WebServices.ImagingOptions20> image_options = new List<WebServices.ImagingOptions20>();
                List<WebServices.ImagingSettings20> cur_image_settings = new List<WebServices.ImagingSettings20>();

                result = GetImagingSettings(device, media_channel, out image_options, out cur_image_settings);
                if (result)
                {
                    for (int i = 0; i < image_settings.Count;i++)
                    {
                        if (cur_image_settings.Count > i)
                        {
                            if (image_settings[i].BrightnessSpecified) cur_image_settings[i].Brightness = image_settings[i].Brightness;
                            if (image_settings[i].ColorSaturationSpecified) cur_image_settings[i].ColorSaturation = image_settings[i].ColorSaturation;
                            if (image_settings[i].ContrastSpecified) cur_image_settings[i].Contrast = image_settings[i].Contrast;
                            if (image_settings[i].SharpnessSpecified) cur_image_settings[i].Sharpness = image_settings[i].Sharpness;
                        }
                    }
                    result = SetImagingSettings(device, media_channel, cur_image_settings);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns one options dictionary and one settings dictionary per source, at the same
        /// index.
        /// </summary>
        public bool GetImagingSettings(DeviceDiscovery.CaptureDevice device, out List<Dictionary<string, List<int>>> image_options, out List<Dictionary<string, int>> image_settings)
        {
            image_options = new List<Dictionary<string, List<int>>>();
            image_settings = new List<Dictionary<string, int>>();

            WebServices.Device dev;
            WebServices.Media media_channel;
            WebServices.Profile[] profiles;
            bool result = _onvif.GetDeviceChannel(device, out dev, out media_channel, out profiles);
            if (result)
            {
                List<WebServices.ImagingOptions20> onvif_options;
                List<WebServices.ImagingSettings20> onvif_settings;
                result = GetImagingSettings(device, media_channel, out onvif_options, out onvif_settings);

                if (result)
                {
                    ONVIFImageSettings converter = new ONVIFImageSettings();
                    // Runs only when every source was read, so both service lists have one entry
                    // per source and the same length.
                    for (int i = 0; i < onvif_settings.Count; i++)
                    {
                        image_options.Add(converter.ConvertOptionsTo(onvif_options[i]));
                        image_settings.Add(converter.ConvertSettingsTo(onvif_settings[i]));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For each source, fetches settings and then options. An exception is swallowed and counts
        /// that source as failed, so the result is true only when every source succeeded. The lists
        /// are meant to be used only when it is true.
        /// </summary>
        public bool GetImagingSettings(DeviceDiscovery.CaptureDevice device, WebServices.Media media_channel, out List<WebServices.ImagingOptions20> image_options, out List<WebServices.ImagingSettings20> image_settings)
        {
            bool result = false;
            image_options = new List<WebServices.ImagingOptions20>();
            image_settings = new List<WebServices.ImagingSettings20>();

            var imaging = _onvif._CreateImagingChannel(device, true);

            var sources_request = new WebServices.GetVideoSourcesRequest1();
            // A null reply leaves the result false with empty lists.
            var sources_returned = media_channel.GetVideoSources(sources_request);
            if (sources_returned != null)
            {
                int number_settings_got = 0;
                for (int loop = 0; loop < sources_returned.VideoSources.Length; loop++)
                {
                    string source_token = sources_returned.VideoSources[loop].token;
                    try
                    {
                        image_settings.Add(imaging.GetImagingSettings(source_token));
                        image_options.Add(imaging.GetOptions(source_token));
                        number_settings_got++;
                     }
                    catch (Exception)
                    {
                        // camera error over http/websvc
                    }
                }

                result = (number_settings_got == sources_returned.VideoSources.Length);
            }

            return result;
        }

        /// <summary>
        /// Sends settings i to source i. An entry without a matching source is not sent but still
        /// counts against success. Example: 3 settings and 2 sources set at most 2, so the result
        /// is false.
        /// </summary>
        public bool SetImagingSettings(DeviceDiscovery.CaptureDevice device, WebServices.Media media_channel, List<WebServices.ImagingSettings20> image_settings)
        {
            bool result = false;

            var imaging = _onvif._CreateImagingChannel(device, true);

            var sources_request = new WebServices.GetVideoSourcesRequest1();
            var sources_returned = media_channel.GetVideoSources(sources_request);
            if (sources_returned != null)
            {
                int number_settings_set = 0;
                for (int loop = 0; loop < image_settings.Count; loop++)
                {
                    if (sources_returned.VideoSources.Length > loop)
                    {
                        string source_token = sources_returned.VideoSources[loop].token;
                        try
                        {
                            // The third argument, ForcePersistence in the ONVIF imaging call, asks
                            // the device to keep the values.
                            imaging.SetImagingSettings(source_token, image_settings[loop], true);
                            number_settings_set++;
                        }
                        catch (Exception)
                        {
                            // camera error over http/websvc
                        }
                    }
                }
                result = (number_settings_set == image_settings.Count);
            }

            return result;
        }
    }
}
