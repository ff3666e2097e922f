/*
 * A data-contract settings object holding three site strings, a screen split string and four
 * live-view and camera-setup flags, each exposed as an auto-property. The category, display name
 * and description attributes on each property label and group it for a property grid. The
 * constructor gives every string an empty value and turns the three resolution flags on, so a
 * fresh object never carries null text.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ValriRen.NVR
{
    /// <summary>
    /// General settings of an NVR server. The server stores them as "ApplicationGeneral", serves
    /// them over WCF and remote clients edit them in the property grid window.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ServerGeneralSettings : ApplicationConfigurationObject
    {
        #region Constructor
        /// <summary>
        /// A new server shows every resolution in its camera setup and keeps its own camera order.
        /// </summary>
        public ServerGeneralSettings()
            : base()
        {
            // Each string starts empty rather than null, so code reading a new object can use it
            // as text without a null check.
            SerialNumber = string.Empty;
            SiteName = string.Empty;
            Version = string.Empty;
            ScreenSplit = string.Empty;
            // UseCurrentCameraOrder is not set here and keeps bool's default of false; only the
            // three resolution flags start true.
            ShowDecodeResolution = true;
            ShowDisplayResolution = true;
            ShowRecordResolution = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The number prefixes on the category names, "1." to "3.", put Site, Live View and Camera
        /// Setup in that order when categories are sorted by name.
        /// </summary>
        [CategoryAttribute("1.Site"), DisplayName("Serial Number"), Description("The serial number of this server.")]
        [DataMember]
        public string SerialNumber { get; set; }

        [CategoryAttribute("1.Site"), DisplayName("Site Name"), Description("The name under which this server is known to its clients.")]
        [DataMember]
        public string SiteName { get; set; }

        [CategoryAttribute("1.Site"), DisplayName("Version"), Description("The software version of this server.")]
        [DataMember]
        public string Version { get; set; }

        [CategoryAttribute("2.Live View"), DisplayName("Screen Split"), Description("The screen split the server restores with its camera order, for example \"4\".")]
        [DataMember]
        public string ScreenSplit { get; set; }

        [CategoryAttribute("2.Live View"), DisplayName("Use Current Camera Order"), Description("Keep the camera order last sent by a client instead of the order of the camera numbers.")]
        [DataMember]
        public bool UseCurrentCameraOrder { get; set; }

        [CategoryAttribute("3.Camera Setup"), DisplayName("Show Decode Resolution"), Description("Show the decode resolution in the camera setup.")]
        [DataMember]
        public bool ShowDecodeResolution { get; set; }

        [CategoryAttribute("3.Camera Setup"), DisplayName("Show Display Resolution"), Description("Show the display resolution in the camera setup.")]
        [DataMember]
        public bool ShowDisplayResolution { get; set; }

        [CategoryAttribute("3.Camera Setup"), DisplayName("Show Record Resolution"), Description("Show the record resolution in the camera setup.")]
        [DataMember]
        public bool ShowRecordResolution { get; set; }
        #endregion
    }
}
