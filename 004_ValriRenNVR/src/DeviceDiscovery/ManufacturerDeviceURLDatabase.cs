/*
 * Builds camera stream addresses from manufacturer URL templates loaded from an XML file.
 * LoadManufacturerCameraData turns each url element under a Manufacturer element into one
 * ManufacturerDevice, filling in defaults for missing attributes. Callers then pass an address and
 * credentials through UpdateConnectionInfo and read URLFull, which fills the template's
 * placeholders and assembles the full address. The Contains...Tag methods report which other
 * placeholders are still left in the template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ValriRen.Utilities;
using ValriRen.Utilities.XML;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class ManufacturerDeviceURLDatabase
    {
        /// <summary>
        /// One URL template for one manufacturer, plus the connection details that URLFull fills
        /// into it.
        /// </summary>
        [Serializable]
        public class ManufacturerDevice
        {
            /// <summary>
            /// Placeholder text looked for in URL; the Tag properties below can replace these per
            /// instance.
            /// </summary>
            string TAG_USERNAME = "[USERNAME]";
            string TAG_PASSWORD = "[PASSWORD]";
            string TAG_HEIGHT = "[HEIGHT]";
            string TAG_WIDTH = "[WIDTH]";
            string TAG_CHANNEL = "[CHANNEL]";

            /// <summary>
            /// Values that SourceType can return besides the default "VIDEO".
            /// </summary>
            string SOURCETYPE_SNAPSHOT = "SNAPSHOT";
            string SOURCETYPE_ENCODED = "ENCODED STREAM";
            string SOURCETYPE_MJPEG = "MJPEG STREAM";

            /// <summary>
            /// Set only by UpdateConnectionInfo; URLFull falls back to placeholders or skips
            /// credentials while these are blank.
            /// </summary>
            String _ipaddress = String.Empty;
            String _user = String.Empty;
            String _pass = String.Empty;
            String _SourceType = String.Empty;

            String _URLFull = String.Empty;

            public ManufacturerDevice()
            {

            }

            public void UpdateConnectionInfo(String ipaddress, String user, String pass)
            {
                _ipaddress = ipaddress;
                _user = user;
                _pass = pass;
            }

            public String Manufacturer { get; set; }

            public String URL { get; set; }

            public String Source { get; set; }

            /// <summary>
            /// The getter derives the type from Source alone, case-insensitively; for example
            /// "FFMPEG" gives "ENCODED STREAM", "Jpg" gives "SNAPSHOT", and a blank or unknown
            /// Source gives "VIDEO".
            /// </summary>
            public String SourceType
            {
                get
                {
                    string ret = "VIDEO";

                    if (!String.IsNullOrWhiteSpace(Source))
                    {
                        // A substring test, so any Source that mentions ffmpeg or vlc counts as
                        // encoded; the snapshot and MJPEG tests below need an exact match.
                        if (Source.ToLower().Contains("ffmpeg") || Source.ToLower().Contains("vlc"))
                            ret = SOURCETYPE_ENCODED;

                        if (Source.ToLower() == "jpeg" || Source.ToLower() == "jpg")
                            ret = SOURCETYPE_SNAPSHOT;

                        if (Source.ToLower() == "mjpeg")
                            ret = SOURCETYPE_MJPEG;
                    }
                    return ret;
                }
                set
                {
                    _SourceType = value;
                }
            }

            public String Prefix { get; set; }

            public String Version { get; set; }

            public String URLFull
            {
                get
                {
                    UriBuilder b = new UriBuilder();
                    // Without an address the host stays as the literal "[IPADDRESS]" placeholder,
                    // so a template can be shown before connection details are known.
                    b.Host = String.IsNullOrWhiteSpace(_ipaddress) ? "[IPADDRESS]" : _ipaddress;

                    // For snapshot sources, reading this property also overwrites Prefix with
                    // "SNAPSHOT" as a side effect.
                    b.Scheme = SourceType == SOURCETYPE_SNAPSHOT ? (Prefix = SOURCETYPE_SNAPSHOT) : (Prefix);



                    if (!String.IsNullOrWhiteSpace(URL))
                    {
                        // The tags are filled into a copy, so a later login still finds them in URL.
                        string url = URL;
                        // Templates that carry credential tags get them substituted in place; for
                        // example "/[USERNAME]/[PASSWORD]/video" with user "admin" and pass "123"
                        // becomes "/admin/123/video".
                        if (URL.Contains(TAG_USERNAME) || URL.Contains(TAG_PASSWORD))
                        {
                            
                            url = URL.Replace(TAG_USERNAME, _user).Replace(TAG_PASSWORD, _pass).Trim();
                        }
                        else
                        {
                            // Without tags, credentials go into the address's user-info part, and
                            // only when both user and password are non-blank.
                            if (!String.IsNullOrWhiteSpace(_user) && !(String.IsNullOrWhiteSpace(_pass)))
                            {
                                b.UserName = _user;
                                b.Password = _pass;
                            }
                        }


                        b.Path = url.Trim();
                    }

                    // 554 is the standard RTSP port, so RTSP addresses always carry it explicitly.
                    if (b.Scheme.ToLower() == "rtsp")
                        b.Port = 554;

                    // UriBuilder escapes '?' in Path as %3F, so a query string in the template
                    // would otherwise reach the device encoded.
                    return b.ToString().Replace("%3F", "?");
                }
                set
                {
                    _URLFull = value;
                }
            }

            /// <summary>
            /// Changing a tag string changes both the substitution in URLFull and the checks in the
            /// Contains methods.
            /// </summary>
            public String TagUsername
            {
                get
                {
                    return TAG_USERNAME;
                }
                set
                {
                    TAG_USERNAME = value;
                }
            }

            public String TagPassword
            {
                get
                {
                    return TAG_PASSWORD;
                }
                set
                {
                    TAG_PASSWORD = value;
                }
            }

            public String TagHeight
            {
                get
                {
                    return TAG_HEIGHT;
                }
                set
                {
                    TAG_HEIGHT = value;
                }
            }

            public String TagWidth
            {
                get
                {
                    return TAG_WIDTH;
                }
                set
                {
                    TAG_WIDTH = value;
                }
            }

            public String TagChannel
            {
                get
                {
                    return TAG_CHANNEL;
                }
                set
                {
                    TAG_CHANNEL = value;
                }
            }

            /// <summary>
            /// True when the template still needs width, height or channel values, none of which
            /// URLFull fills in.
            /// </summary>
            public bool ContainsAdditionalTag()
            {
                bool ret = false;
                if (!String.IsNullOrWhiteSpace(URL))
                {
                    ret = (URL.Contains(TAG_WIDTH) || URL.Contains(TAG_HEIGHT) || URL.Contains(TAG_CHANNEL));
                }
                return ret;
            }

            public bool ContainsWidthTag()
            {
                if (!String.IsNullOrEmpty(URL))
                    return URL.Contains(TAG_WIDTH);
                else
                    return false;
            }

            public bool ContainsHeightTag()
            {
                if (!String.IsNullOrEmpty(URL))
                    return URL.Contains(TAG_HEIGHT);
                else
                    return false;
            }

            public bool ContainsChannelTag()
            {
                if (!String.IsNullOrEmpty(URL))
                    return URL.Contains(TAG_CHANNEL);
                else
                    return false;
            }
        }

        /// <summary>
        /// Throws if the file cannot be read or is not valid XML; Descendants matches Manufacturer
        /// and url elements at any depth.
        /// </summary>
        public static List<ManufacturerDevice> LoadManufacturerCameraData(String xml_data_filename)
        {
            List<ManufacturerDevice> ret = new List<ManufacturerDevice>();

            var xmlDoc = XDocument.Load(xml_data_filename);
            var manufactureNodes = xmlDoc?.Descendants("Manufacturer").ToList();

            if (manufactureNodes != null)
            {
                foreach (var node in manufactureNodes)
                {
                    // A Manufacturer element without a name attribute makes Value throw here and
                    // aborts the whole load.
                    String manufacturer = node?.Attribute("name").Value;
                    var urlNodes = node?.Descendants("url").ToList();

                    if (urlNodes != null && urlNodes.Count > 0)
                    {
                        foreach (var url in urlNodes)
                        {
                            ManufacturerDevice md = new ManufacturerDevice();
                            md.Manufacturer = manufacturer;
                            md.Version = url.Attribute("version")?.Value ?? "Other";
                            md.Prefix = url.Attribute("prefix")?.Value ?? "rtsp://";
                            md.Source = url.Attribute("Source")?.Value ?? "FFMPEG";

                            // A url element without a url attribute produces no device at all.
                            if (url.Attribute("url") != null)
                            {
                                md.URL = url.Attribute("url").Value;

                                ret.Add(md);
                            }

                        }
                    }

                }
            }

            return ret;
        }


    }

}
