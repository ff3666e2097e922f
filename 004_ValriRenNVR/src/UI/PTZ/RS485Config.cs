/*
 * Holds the serial-line settings for a PTZ camera reached through an RS232-to-RS485 adapter,
 * edited in a property grid and serialized as a data contract. Camera address, port number, speed
 * and framing are plain properties, several of them with drop-down sources. The constructor fills
 * in a common starting setup so that a new device opens with usable values.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.IO.Ports;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace ValriRen.NVR.UI.PTZ
{
    [Serializable]
    [DataContract]
    public class RS485Config : ApplicationConfigurationObject
    {
        [Category("Serial Port Configuration")]
        [DisplayName("1.PTZ Camera Address")]
        [Description("The PTZ Camera ID or Address.")]
        [ItemsSource(typeof(PTZCameraAddressItemsSource))]
        [DataMember]
        public int Address { get; set; }

        [Category("Serial Port Configuration")]
        [DisplayName("2.COM Port Number")]
        [Description("The Port The RS232 to RS485 Adapter Is Using.")]
        [ItemsSource(typeof(CommPortItemsSource))]
        [DataMember]
        public int ComPort { get; set; }

        [Category("Serial Port Configuration")]
        [DisplayName("3.Baud Rate")]
        [Description("The Comm Port Baud Rate. Must Match The Cameras Baud Rate.")]
        [ItemsSource(typeof(BaudRateItemsSource))]
        [DataMember]
        public int BaudRate { get; set; }

        /// <summary>
        /// Parity and StopBits use the System.IO.Ports enums, so the grid offers their named
        /// members rather than a custom list.
        /// </summary>
        [Category("Serial Port Configuration")]
        [DisplayName("4.Parity")]
        [Description("Comm. Port Parity")]
        [DataMember]
        public Parity Parity { get; set; }

        [Category("Serial Port Configuration")]
        [DisplayName("5.Data Bits")]
        [Description("Comm. Port Data Bits.")]
        [ItemsSource(typeof(DataBitsItemsSource))]
        [DataMember]
        public int DataBits { get; set; }

        [Category("Serial Port Configuration")]
        [DisplayName("6.Stop Bits")]
        [Description("Comm. Port Stop Bits.")]
        [DataMember]
        public StopBits StopBits { get; set; }


        /// <summary>
        /// A new config starts at address 1 on COM1 with 2400 baud, 8 data bits, no parity and one
        /// stop bit (8N1).
        /// </summary>
        public RS485Config()
            : base()
        {
            Address = 1;
            ComPort = 1;
            BaudRate = 2400;
            Parity = System.IO.Ports.Parity.None;
            DataBits = 8;
            StopBits = System.IO.Ports.StopBits.One;
        }
    }

}
