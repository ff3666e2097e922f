using System;
using System.Linq;

namespace ValriRen.WPF.UI
{
    public static class Network
    {
        /// <summary>
        /// Attempt to resolve the serial number of a DVR into the proper
        /// IP address by determining whether a host name is present in the
        /// serial number field.  Depending on the environment this will produce 
        /// a resolved IP address that can then be groomed into an appropriate 
        /// IP Address for this library and the DVR
        /// </summary>
        /// <param name="connection">The appropriate connection parameters with either a 
        /// valid IP address or a null IP address set with a non-null possible host name in the serial number</param>
        /// <param name="connection_copy">A copy of the connection paramters either invalid or valid with the resolved information</param>
        /// <param name="information">The content of the request message from the DVR</param>
        /// <returns>TRUE if the IP address could be resolved.  FALSE in all other cases</returns>
        public static bool GetIPAddress(int log_mode, ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters connection, out ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters connection_copy, out System.Collections.Hashtable information)
        {
            bool ret = false;
            ValriRen.Utilities.XML.Binary.Serialize serialize = new ValriRen.Utilities.XML.Binary.Serialize();
            information = null;
            connection_copy = (ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters)serialize.CloneObject(connection);
            if (connection_copy != null)
            {
                //
                // RESOLVE A POSSIBLE NETBIOS NAME
                //
                if (Network.IsPossibleHostname(connection_copy.IPAddress))
                {
                    // possible netbios name deteted
                    if (string.IsNullOrEmpty(connection_copy.SerialNumber)) { connection_copy.SerialNumber = connection_copy.IPAddress; }
                    connection_copy.IPAddress = string.Empty;
                }

                // verify that we have an IP address or Serial Number that looks like a IP Address
                if (!Network.IsPossibleHostname(connection_copy.SerialNumber))
                {
                    ValriRen.Remoting.Legacy.ClientRemoting creator = new ValriRen.Remoting.Legacy.ClientRemoting();
                    creator.LogMode = log_mode.ToString();
                    if (creator.GetInformation(connection_copy.SerialNumber))
                    {
                        if (creator.Information.ContainsKey("remote ip"))
                        {
                            // grab the IP address out of the information sent
                            connection_copy.IPAddress = (string)creator.Information["remote ip"];

                            // grab the ports while we are in there too
                            if (creator.Information.ContainsKey("dvrports"))
                            {
                                string portlist = (string)creator.Information["dvrports"];
                                // "dvrports" holds comma-separated ports: the first is the general
                                // port and the second the tools port. Example: "80,8000" sets 80
                                // and 8000. Values that don't parse leave the port unchanged.
                                string[] values = portlist.Split(',');
                                Int32 port = 0;
                                
                                if (values.Length > 0)
                                {
                                    if(Int32.TryParse(values[0], out port)) { connection_copy.GeneralPort = port; }
                                }

                                if (values.Length > 1)
                                {
                                    if (Int32.TryParse(values[1], out port)) { connection_copy.ToolsPort = port; }
                                }
                            }

                            System.Diagnostics.Debug.WriteLine("GOT IP : " + connection_copy.IPAddress);
                        }

                        // Information is filled whenever the lookup succeeds, even when no "remote
                        // ip" was returned.
                        information = (System.Collections.Hashtable)serialize.CloneObject(creator.Information);
                    }
                }
                else
                {
                    // move this possible ip address into the preferred location
                    connection_copy.IPAddress = connection_copy.SerialNumber;
                }

                // connect to the dvr to work the app request and determine what port
                // connections are valid
                System.Net.IPAddress address;
                // Whatever ended up in IPAddress, a literal address or a host name, is turned into
                // a real address. Only this step sets the return value to true.
                if (Network.GetIPAddress(connection_copy.IPAddress, out address))
                {
                    // make the ip address look like an IP Address inside the connection
                    connection_copy.IPAddress = address.ToString();
                    if (connection_copy.VideoClipServer == null)
                    {
                        connection_copy.VideoClipServer = new ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo();
                    }
                    connection_copy.VideoClipServer.IPAddress = address.ToString();
                    // The clip server follows the same address and is reset from the general port.
                    connection_copy.VideoClipServer.ResetPorts(connection_copy.GeneralPort);

                    // everything worked as expected
                    ret = true;
                }
            }

            return ret;
        }
        /// <summary>
        /// VERIFY WHETHER THE STRING IS LIKELY TO BE A HOST NAME (MORE THAN 3 CHARACTERS,
        /// NOT AN IP ADDRESS AND CONTAINING A DOT).
        /// </summary>
        /// <param name="serial_number"></param>
        /// <returns></returns>
        public static bool IsPossibleHostname(string serial_number)
        {
            bool ret = false;

            if (!string.IsNullOrEmpty(serial_number))
            {
                if (serial_number.Length > 3)
                {
                    System.Net.IPAddress value;
                    if (!System.Net.IPAddress.TryParse(serial_number, out value))
                    {
                        ret = serial_number.Contains('.');
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Execute a name resolution on a host name or a dotted decimal ip address.  This method
        /// uses the underlying .NET IP Host Address resolution protocol to resolve a valid IP address
        /// that can then be used by the network layer.
        /// </summary>
        /// <param name="ipaddress_or_host">Either a valid IP Address or a host name</param>
        /// <param name="ipaddr">The result of the operation</param>
        /// <returns>TRUE if the IP address could be resolved.  FALSE in all other cases</returns>
        public static bool GetIPAddress(string ipaddress_or_host, out System.Net.IPAddress ipaddr)
        {
            bool ret = false;
            ipaddr = null;

            if (!string.IsNullOrEmpty(ipaddress_or_host))
            {
                if (Network.IsPossibleHostname(ipaddress_or_host))
                {
                    try
                    {
                        // A DNS failure is swallowed and gives false. When several addresses are
                        // returned, only the first is used, whatever its family.
                        System.Net.IPHostEntry entry = System.Net.Dns.GetHostEntry(ipaddress_or_host);
                        if (entry.AddressList.Length > 0)
                        {
                            ipaddr = entry.AddressList[0];
                            ret = true;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                else
                {
                    // verify that the IP address looks like an ip address in IPV4 notation
                    if (System.Net.IPAddress.TryParse(ipaddress_or_host, out ipaddr))
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }
    }
}
