/*
 * Serializable record of one site's connection: name, host, credentials and two ports, cloned and
 * edited by the add/edit dialog.
 */
using System;

namespace SiteManager
{
    [Serializable]
    public class UniversalConnectionInformation
    {
        public String Sitename { get; set; }
        public String Host { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public Int32 Port1 { get; set; }
        public Int32 Port2 { get; set; }
    }
}
