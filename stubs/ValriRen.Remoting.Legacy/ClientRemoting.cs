// Stand-in for ValriRen.Remoting.Legacy's ClientRemoting, the client of the service that turns a DVR's
// serial number into its address and ports. It answers from a local table instead: the text file named by
// the appSettings key "SerialTable" (relative to the program's folder; without the key, SerialTable.txt there),
// one DVR a line, "serial;key=value;key=value", e.g. "SG1234;remote ip=127.0.0.1;dvrports=3000,3001".
using System;
using System.Collections;
using System.Configuration;
using System.IO;

namespace ValriRen.Remoting.Legacy
{
    /// <summary>
    /// Looks a serial number up; Information holds what was found.
    /// </summary>
    public class ClientRemoting
    {
        #region Constants

        public const string TABLE_SETTING = "SerialTable";

        #endregion

        #region Properties

        /// <summary>
        /// The log mode the lookup is made in; the table answers the same in every mode.
        /// </summary>
        public string LogMode { get; set; }

        /// <summary>
        /// The values of the last lookup ("remote ip", "dvrports" = "general,tools", ...); empty when it
        /// found nothing.
        /// </summary>
        public Hashtable Information { get; private set; }

        #endregion

        #region Constructor

        public ClientRemoting()
        {
            LogMode = string.Empty;
            Information = new Hashtable();
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the table knows the serial number (compared without case).
        /// </summary>
        public bool GetInformation(string serial)
        {
            Information = new Hashtable();
            string table = ConfigurationManager.AppSettings[TABLE_SETTING];
            table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(table) ? "SerialTable.txt" : table);
            if (string.IsNullOrEmpty(serial) || !File.Exists(table))
            {
                return false;
            }
            foreach (string line in File.ReadAllLines(table))
            {
                string[] parts = line.Split(';');
                if (string.Equals(parts[0].Trim(), serial.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 1; i < parts.Length; i++)
                    {
                        int equals = parts[i].IndexOf('=');
                        if (equals > 0)
                        {
                            Information[parts[i].Substring(0, equals).Trim()] = parts[i].Substring(equals + 1).Trim();
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
