using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace ValriRen.Client
{
    /// <summary>
    /// The site list file of Site Manager v7: site names and their connections in two lists that share an index.
    /// </summary>
    [XmlInclude(typeof(ConnectionInformation))]
    public class ConfigSerialization
    {
        #region Properties

        /// <summary>
        /// The file GetConfigs reads.
        /// </summary>
        [XmlIgnore]
        public string ConfigurationFilename { get; set; }

        /// <summary>
        /// The site names (strings).
        /// </summary>
        public ArrayList Names { get; set; }

        /// <summary>
        /// The connections (ConnectionInformation), one for each name.
        /// </summary>
        public ArrayList Connections { get; set; }

        #endregion

        #region Constructor

        public ConfigSerialization()
        {
            Names = new ArrayList();
            Connections = new ArrayList();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the names and connections of ConfigurationFilename. False, with both lists empty, when the file
        /// is not a v7 site list.
        /// </summary>
        public bool GetConfigs()
        {
            Names.Clear();
            Connections.Clear();
            using (FileStream stream = File.OpenRead(ConfigurationFilename))
            {
                try
                {
                    ConfigSerialization config = (ConfigSerialization)new XmlSerializer(typeof(ConfigSerialization)).Deserialize(stream);
                    Names.AddRange(config.Names);
                    Connections.AddRange(config.Connections);
                    return true;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A v7 site's address (serial number or IP), login and ports.
    /// </summary>
    [Serializable]
    public class ConnectionInformation
    {
        public string SerialNumber { get; set; }
        public string IP { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }
        public int PortGeneral { get; set; }
        public int PortTools { get; set; }
    }
}
