/*
 * Wraps two remote sources of device data. One is a remoting lookup that turns a serial number
 * into a remote IP and a set of ports. The other is a set of WCF calls to a video clip server.
 * Callers build a client with BuildClient and pass it to the query methods. Each query checks
 * IsConnected and swallows exceptions, returning a fixed fallback (0.0, an empty table or array,
 * false or -1) instead of throwing. CalcVCSPort derives the clip-server port from a general port.
 */
using System;
using System.Collections;
using System.Globalization;
using ValriRen.Remoting.Legacy;
using ValriRen.Utilities.XML.Binary;
using ValriRen.WCF.Utilities;
using VideoClipBuilder.Common;

namespace SiteManager.Legacy
{
    public class RPC
    {
        #region LIBERATOR_RPC
        /// <summary>
        /// Returns true only when the lookup succeeds and reports a "remote ip" entry; otherwise
        /// the out table is a new, empty Hashtable.
        /// </summary>
        public static bool GetIPAddress(int log_mode, string serial_number, out Hashtable information)
        {
            bool found_desired_information = false;
            Serialize ser = new Serialize();
            information = new Hashtable();
            ClientRemoting remoting = new ClientRemoting();

            remoting.LogMode = log_mode.ToString();
            if (remoting.GetInformation(serial_number) && remoting.Information.ContainsKey("remote ip"))
            {
                found_desired_information = true;
                // Keys are added to the table that CloneObject returns, and remoting.Information
                // is only read.
                information = (Hashtable)ser.CloneObject(remoting.Information);                
                // Stores the address under the key "remoteip", which RPCHelpers.GetHostInfo reads.
                information["remoteip"] = (string) remoting.Information["remote ip"];
                if (remoting.Information.ContainsKey("dvrports"))
                {
                    string ports = (string)remoting.Information["dvrports"];
                    // dvrports is a comma list: the first entry sets generalport and vcsport, and
                    // the second sets toolsport. Example: "3000,3001" gives generalport 3000,
                    // vcsport 3010 and toolsport 3001. An entry that is not an integer is skipped.
                    string[] ports_components = ports.Split(new char[] {','});
                    int port;
                    if ((ports_components.Length > 0)  && (int.TryParse(ports_components[0], out port)))
                    {
                        information["generalport"] = port;
                        information["vcsport"] = CalcVCSPort(port);
                    }
                    if ((ports_components.Length > 1) && (int.TryParse(ports_components[1], out port)))
                    {
                        information["toolsport"] = port;
                    }
                }
            }
            return found_desired_information;
        }


        //--port number is the general port number
        public static int CalcVCSPort(int general_port)
        {
            int vcs_port = 0;
            if (general_port > 0)
            {
                // Holds floor(log10), one less than the digit count: 3 for 3000. Only the leading
                // digit is kept, then 10 is added, so 3000 and 3456 both give 3010 and 8123 gives
                // 8010.
                int number_of_digits = Convert.ToInt32(Math.Floor(Math.Log10(general_port)));
                int msd = (general_port / (int) (Math.Pow(10, number_of_digits)));
                vcs_port = (msd * (int)Math.Pow(10, number_of_digits)) + 10;
            }
            else
            {
                // Input of zero or less falls back to 3010.
                vcs_port = 3010; //-- Default if none is passed
            }

            return vcs_port;
        }
        #endregion LIBERATOR_RPC
        #region VIDEO_CLIP_SERVER
        public static WCFClientHelper<IClipStatus> BuildClient(string host, int port)
        {
            string service_name = "WCFCLIPSERVER";                               
            // Every client built here has ConnectionRetries set to 0.
            return new WCFClientHelper<IClipStatus>
            {
                IPAddress = host,
                Port = port,
                ServiceName = service_name,
                ConnectionRetries = 0,
                ServiceType = WCFServiceType.CLIP
            };
        }

        /// <summary>
        /// Returns the Server Version or 0.0 if the communication failed
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public static float GetServerVersion(WCFClientHelper<IClipStatus> client)
        {
            int major = 0;
            int minor = 0;
            if (client.IsConnected())
            {
                try
                {
                    major = client.TheService.GetServerVersion();
                    minor = client.TheService.GetServerVersionMinor();
                }
                catch (Exception)
                {
                    //ignore
                }
            }

            // InvariantCulture makes '.' the decimal separator whatever the locale. Major 2 and
            // minor 5 give 2.5; a failed or skipped call leaves 0.0.
            float version = float.Parse(major.ToString() + "." + minor.ToString(), CultureInfo.InvariantCulture);
            return version;
        }

        public static Hashtable GetSystemInformation(WCFClientHelper<IClipStatus> client)
        {
            Hashtable information = new Hashtable();
            if (client.IsConnected())
            {
                try
                {
                    byte[] rawdata = client.TheService.GetSystemInformation();
                    // An empty byte array leaves the empty table in place instead of being
                    // deserialized.
                    if (rawdata.Length > 0)
                    {
                        Serialize ser = new Serialize();
                        information = (Hashtable)ser.FromArray(rawdata);
                    }
                }
                catch (Exception)
                {
                    //ignore
                }
            }
            return information;
        }

        public static int[] GetCamerasInVideoLoss(WCFClientHelper<IClipStatus> client)
        {
            int[] cameras_in_loss = new int[0];
            if (client.IsConnected())
            {
                try
                {
                    int version_major = client.TheService.GetServerVersion();
                    int version_minor = client.TheService.GetServerVersionMinor();
                    // A server reporting above 2.8 uses CamerasWithVideoLossEx; 2.8 itself and
                    // lower use CamerasWithVideoLoss. Any failure leaves the empty array.
                    float real_version = float.Parse(version_major.ToString() + "." + version_minor.ToString(), CultureInfo.InvariantCulture);

                    //-- Get Video Loss from Camera
                    if (real_version > 2.8f)
                    {
                        cameras_in_loss = client.TheService.CamerasWithVideoLossEx(24);
                    }
                    else
                    {
                        cameras_in_loss = client.TheService.CamerasWithVideoLoss();
                    }
                }
                catch (Exception)
                {
                    //ignore
                }
            }
            return cameras_in_loss;
        }

        public static bool RecordingExists(WCFClientHelper<IClipStatus> client, int hour_offset)
        {
            bool recording_exists = false;
            if (client.IsConnected())
            {
                try
                {
                    // Returns false when the client is not connected or the call throws.
                    recording_exists = client.TheService.RecordingExistsFromOffset(hour_offset);
                }
                catch (Exception)
                {
                    //ignore
                }
            }
            return recording_exists;
        }

        public static int GetVNCPort(WCFClientHelper<IClipStatus> client, int default_port)
        {
            // Returns -1 when the client is not connected or the call throws.
            int port = -1;
            if (client.IsConnected())
            {
                try
                {
                    port = client.TheService.GetVNCPort();
                }
                catch (Exception)
                {
                    //--force the port to be invalid
                    port = -1;
                }
            }

            return port;
        }
 
        #endregion VIDEO_CLIP_SERVER
    }
}
