/*
 * Lets callers query a device by either a serial number or a plain host, without knowing how the
 * address and port are found. Each query calls GetHostInfo, which resolves a serial number to an
 * IP through RPC.GetIPAddress and fills in a default port. The query then builds a fresh
 * clip-server client and hands it to the matching RPC method. ConvertTo maps the same connection
 * record onto Divis connection parameters. The Window overloads run their lookup inside an
 * AsyncProgressDialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.Server.Divis;
using ValriRen.Server.Divis.Utilities;
using ValriRen.Utilities.XML.Binary;
using ValriRen.WCF.Utilities;
using VideoClipBuilder.Common;

namespace SiteManager.Legacy
{
    public class RPCHelpers
    {
        public static bool IsSerialNumber(string host)
        {
            ConnectionInformation cinfo = new ValriRen.NVR.Networking.ConnectionInformation { Host = host };
            return cinfo.IsSerialNumber();
        }

        public static float GetServerVersion(string host, int port = 0)
        {
            HostInfo hi = GetHostInfo(host, port);            
            // A new client is built for each call, so nothing is shared between queries.
            return RPC.GetServerVersion(_ClientBuilder(hi));
        }

        public static List<int> GetCamerasInVideoLoss(string host, int port = 0)
        {
            HostInfo hi = GetHostInfo(host, port);
            int[] cams_in_loss = RPC.GetCamerasInVideoLoss(_ClientBuilder(hi));
            return new List<int>(cams_in_loss);
        }

        public static Hashtable GetSystemInformation(string host, int port = 0)
        {
            HostInfo hi = GetHostInfo(host, port);
            Hashtable information = RPC.GetSystemInformation(_ClientBuilder(hi));          
            return information;
        }

        public static bool RecordingExists(int hour_offset, string host, int port = 0)
        {
            HostInfo hi = GetHostInfo(host, port);
            return RPC.RecordingExists(_ClientBuilder(hi), hour_offset);
        }

        public static int GetVNCPort(ref string host, int port = 0)
        {
            HostInfo hi = GetHostInfo(host, port);
            // host is passed by ref and replaced with the resolved address, so a caller that
            // passed a serial number gets back the IP that was contacted.
            host = hi.Host;
            // 3016 is forwarded to RPC.GetVNCPort; the result is -1 when the server cannot be
            // reached or the call throws.
            int vnc_port = RPC.GetVNCPort(_ClientBuilder(hi), 3016);
            return vnc_port;
        }
        #region HOST_INFO
        /// <summary>
        /// This private class holds the host and port number
        /// </summary>
        private class HostInfo
        {
            //................................................................
            public string Host { get; set; }
            public int Port { get; set; }
            //................................................................
            public HostInfo(string host, int port)
            {
                Host = host;
                Port = port;
            }
        }
        /// <summary>
        /// A non-zero port is always kept. When the port is 0 and the host is a serial number, the
        /// clip-server path takes the looked-up vcsport or else 3010, and the view path
        /// (return_view_port true) takes generalport or else 3000. Any other host with port 0 gets
        /// 3010 or 3000 directly.
        /// </summary>
        private static HostInfo GetHostInfo(string host, int port = 0, bool return_view_port = false)
        {
            HostInfo hi = new HostInfo(host, port);

            //-- Get the Host Information if this is a serial number
            if (IsSerialNumber(host))
            {
                Hashtable ht;
                // Uses log mode 0. If the lookup fails, Host stays the serial number and Port
                // stays as passed, which may be 0.
                if (RPC.GetIPAddress(0, host, out ht))
                {
                    hi.Host = (string)ht["remoteip"];
                    if (!return_view_port)
                    {
                        // Example: a serial number with dvrports "4000,4001" and port 0 resolves
                        // to port 4010 here.
                        if ((hi.Port == 0) && (ht.ContainsKey("vcsport")))
                        {
                            hi.Port = (int)ht["vcsport"];
                        }
                        else
                        {
                            if (hi.Port == 0)
                            {
                                hi.Port = 3010;
                            }
                        }
                    }
                    else
                    {
                        if ((hi.Port == 0) && (ht.ContainsKey("generalport")))
                        {
                            hi.Port = (int)ht["generalport"];
                        }
                        else
                        {
                            if (hi.Port == 0)
                            {
                                hi.Port = 3000;
                            }
                        }
                    }
                }
            }
            else
            {
                if (hi.Port == 0)
                {
                    if (return_view_port)   //-- for view connect
                    {
                        hi.Port = 3000;                               
                    }
                    else
                    {
                        hi.Port = 3010;   //-- Port for WCF Clip Server
                    }
                }
            }

            //-- Return the Host Information
            return hi;
        }
        #endregion HOST_INFO
        #region IS_VIEW_PORT_OPEN
        public static bool IsViewPortOpen(UniversalConnectionInformation connection)
        {
            // return_view_port is true, so a Port1 of 0 becomes the looked-up generalport or 3000.
            // The 5000 is the timeout argument for the connect test.
            HostInfo hi = GetHostInfo(connection.Host, connection.Port1, true);
            bool connectable = TcpClientWithConnectTimeout.RemoteEndpointConnectable(hi.Host, hi.Port, 5000);
            return connectable;
        }
        #endregion IS_VIEW_PORT_OPEN
        #region UTILITY_METHODS
        private static WCFClientHelper<IClipStatus> _ClientBuilder(HostInfo hi)
        {
            return RPC.BuildClient(hi.Host, hi.Port); 
        }
        #endregion UTILITY_METHODS
        #region CFG_FROM_CONNECTION_INFO
        /// <summary>
        /// Take the Universal Connection Information and Convert it into a list of parameters
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static DivisHighLevelAPI.ConnectionParameters ConvertTo(UniversalConnectionInformation connection)
        {
            //-- Create the Configuration or Parameter File
            DivisHighLevelAPI.ConnectionParameters cfg = new DivisHighLevelAPI.ConnectionParameters();
  
            //-- Setup the Connection Information
            if (connection.Port1 != 0)
            {
                // When Port1 is 0, GeneralPort is not assigned here.
                cfg.GeneralPort = connection.Port1;
            }
            // Exactly one of SerialNumber and IPAddress is filled, depending on the form of the
            // host.
            if (ConnectionInformation.IsSerialNumber(connection.Host))
            {
                cfg.SerialNumber = connection.Host;
            }
            else
            {
                cfg.IPAddress = connection.Host;
            }

            cfg.Password = connection.Password;
            cfg.SiteName = connection.Sitename;
            cfg.Username = connection.Username;
            cfg.VideoClipServer = new DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo();
            // The clip-server details are filled only for a plain host. For a serial number, the
            // new VideoClipServerInfo is left unset.
            if (!ConnectionInformation.IsSerialNumber(connection.Host))
            {
                cfg.VideoClipServer.IPAddress = cfg.IPAddress;                
                // A Port2 of 0 derives the port from GeneralPort, so Port1 4000 gives 4010.
                cfg.VideoClipServer.Port = (connection.Port2 == 0) ? RPC.CalcVCSPort(cfg.GeneralPort) : connection.Port2;
                cfg.VideoClipServer.ServiceName = "WCFCLIPSERVER";
            }

            //-- Return the connection            
            return cfg;
        }
        #endregion CFG_FROM_CONNECTION_INFO
        #region INFORMATION_FROM_LIBERATOR
        public static Hashtable GetSystemInformation(Window owner, string host, int port = 0)
        {
            Hashtable ht = new Hashtable();            
            // The delegate captures ht, so the table it assigns is the one returned.
            AsyncProgressDialog.ShowDialog(owner, delegate(Object state, ProgressUIUpdateCallbackDelegate async_cb)
            {
                async_cb.Invoke("Getting Information,\r\nDirect Connection...");

                HostInfo hi = GetHostInfo(host, port);
                ht = RPC.GetSystemInformation(_ClientBuilder(hi));
                // The delegate reports success only when the table has entries.
                return ht == null || ht.Count > 0;
            }, null);
            return ht;
        }

        public static Hashtable GetMonitorSystemInformation(Window owner, string host)
        {            
            Hashtable ht = new Hashtable();            
            AsyncProgressDialog.ShowDialog(owner, delegate(Object state, ProgressUIUpdateCallbackDelegate async_cb)
            {
                async_cb.Invoke("Getting Information,\r\nFrom Cloud...");
                // Only a serial number is looked up, with log mode 1. Any other host leaves ht
                // empty, and the delegate returns false.
                if (IsSerialNumber(host))
                {            
                    RPC.GetIPAddress(1, host, out ht);                    
                }

                // Keeps the returned table non-null for callers.
                if (ht == null)
                {
                    ht = new Hashtable();
                }
                return ht == null || ht.Count > 0;
            }, null);
            return ht;
        }
        #endregion INFORMATION_FROM_LIBERATOR
    }
}
