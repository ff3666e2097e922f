/*
 * A serializable data-contract settings object. Its Category, DisplayName and Description
 * attributes group and describe the four properties in a property grid. The numeric prefixes make
 * the grid's alphabetical sort match the intended order. The constructor gives Address 1, and
 * Vendor and Protocol empty strings rather than null. ControlPort stays at 0.
 * DataContractSerializer does not run constructors, so a deserialized instance gets these defaults
 * only from the data it reads.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// The settings ACTiIPControl sends to the ACTi OCX wrapper when it starts a session.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ACTiIPConfig : ApplicationConfigurationObject
    {
        [Category("ACTi PTZ Configuration")]
        [DisplayName("1.Control Port")]
        [Description("The port the camera takes PTZ commands on; not necessarily the port of the stream URL.")]
        [DataMember]
        public int ControlPort { get; set; }

        [Category("ACTi PTZ Configuration")]
        [DisplayName("2.PTZ Address")]
        [Description("The PTZ address of the camera.")]
        [DataMember]
        public int Address { get; set; }

        [Category("ACTi PTZ Configuration")]
        [DisplayName("3.Vendor")]
        [Description("The PTZ vendor, written as \"Group | Name\"; only the name is sent.")]
        [DataMember]
        public string Vendor { get; set; }

        [Category("ACTi PTZ Configuration")]
        [DisplayName("4.Protocol")]
        [Description("The PTZ protocol of the vendor.")]
        [DataMember]
        public string Protocol { get; set; }

        public ACTiIPConfig()
            : base()
        {
            Address = 1;
            Vendor = string.Empty;
            Protocol = string.Empty;
        }
    }
}
