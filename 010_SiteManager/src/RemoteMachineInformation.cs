/*
 * Probes a remote DVR or NVR and gathers its details. DVRs are reached through the legacy RPC
 * helpers, addressed by host and Port2. NVRs are reached through RemoteProcedureCalls, which take
 * a ConnectionInformation that _ConvertTo builds from Port1, the credentials and a newly built
 * client. Callers test the machine kind with IsDVR or IsNVR, then fetch a RemoteMachineDetails
 * with the matching Get…Details method, whose recording check uses NotRecordingOffset. Multi-site
 * entries are recognised by a prefix on the host name alone. System information comes back as a
 * Hashtable of display labels to values, taken from the cloud or from the machine; the VNC and
 * upload actions branch on a MachineCheckType passed in.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.Utilities;
using ValriRen.RemoteAccess;
using Client = ValriRen.RemoteAccess.UserManager;
using Monitor = ValriRen.NVR.Networking.Monitor;

namespace SiteManager
{
    /// <summary>
    /// Used to detect specific information about a NVR or DVR machine.
    /// </summary>
    public class RemoteMachineInformation
    {
        /// <summary>
        /// Kinds of site a check can report. NA stands for no match, and the _MULTI values are what
        /// GetMultiSiteType returns for hosts with a multi-site prefix.
        /// </summary>
        public enum MachineCheckType
        {
            DVR,
            NVR,
            DVR_MULTI,
            NVR_MULTI,
            NA
        }

        /// <summary>
        /// Result of GetDVRDetails or GetNVRDetails. The constructor defaults stand whenever a
        /// probe yields nothing: an empty serial number, zero cameras in video loss, version 0 and
        /// IsRecording true, so a machine that could not be queried reads as recording.
        /// </summary>
        public class RemoteMachineDetails
        {
            public string DetectedSerialNumber { get; set; }
            public int CamerasInVideoLoss { get; set; }
            public bool IsRecording { get; set; }
            /// <summary>
            /// Parsed server version; both Get…Details methods compare it against a threshold
            /// before asking for video-loss data, so 0 suppresses that request.
            /// </summary>
            public double Version { get; set; }

            public RemoteMachineDetails()
            {
                CamerasInVideoLoss = 0;
                IsRecording = true;
                Version = 0;
                DetectedSerialNumber = string.Empty;
            }
        }

        /// <summary>
        /// Passed unchanged to the recording checks of both Get…Details methods; the constructor
        /// default of 16 matches the default of SiteManagerSettings.NotRecordingOffset.
        /// </summary>
        public int NotRecordingOffset
        {
            get;
            set;
        }

        public RemoteMachineInformation()
        {
            NotRecordingOffset = 16;
        }
        
        /// <summary>
        /// Check is a connection is valid.
        /// </summary>
        /// <param name="connection">The universal machine information.</param>
        /// <returns></returns>
        public bool IsDVR(UniversalConnectionInformation connection)
        {
            // A DVR is assumed when the legacy helper, queried on Port2, reports a server version
            // above zero; a result of zero or below reads as not a DVR.
            float version = Legacy.RPCHelpers.GetServerVersion(connection.Host, connection.Port2);
            bool result = version > 0;
            return result;
        }

        public bool IsDVRDegraded(UniversalConnectionInformation connection)
        {
            // The degraded state is whatever the legacy view-port probe reports for this
            // connection.
            return Legacy.RPCHelpers.IsViewPortOpen(connection);
        }

        public bool IsNVRDegraded(UniversalConnectionInformation connection)
        {
            bool result = false;

            var temp_connection = _ConvertTo(connection);
            
            // Gateway connections are not probed and always report false.
            if (!temp_connection.IsGateWay())
            {
                var rpc = new RemoteProcedureCalls(null, _ConvertTo(connection));

                var mgr = new UserManager();
                // The user manager is given the client that _ConvertTo built for temp_connection,
                // so the user lookup runs over that connection.
                mgr.Client = temp_connection.Client;

                ValriRen.NVR.UserAccess.UserInformation user = null;
                result = mgr.GetUser(temp_connection, out user);

                // True is reported when the client holds no error message after the user lookup.
                result = string.IsNullOrEmpty(mgr.Client.ErrorMessage);
            }
            else
            {
                result = false;
            }
            
            return result;
        } 

        /// <summary>
        /// Check is a connection is valid.
        /// </summary>
        /// <param name="connection">The universal machine information.</param>
        /// <returns></returns>
        public bool IsNVR(UniversalConnectionInformation connection)
        {
            // An NVR is assumed when GetVersion returns a non-empty string; a null or empty reply
            // reads as not an NVR.
            var rpc = new RemoteProcedureCalls(null, _ConvertTo(connection));
            
            string version = rpc.GetVersion();
            bool result = !string.IsNullOrEmpty(version);

            return result;
        }

        /// <summary>
        /// Copies site name, host, Port1 and credentials into a new ConnectionInformation, then
        /// builds a client for it after turning connection reuse off in ClientBuilder. Callers
        /// invoke this on each request rather than caching the result.
        /// </summary>
        private ValriRen.NVR.Networking.ConnectionInformation _ConvertTo(UniversalConnectionInformation universal_connection)
        {
            var conn = new ValriRen.NVR.Networking.ConnectionInformation();

            conn.SiteName = universal_connection.Sitename;
            conn.Host = universal_connection.Host;
            conn.Port = universal_connection.Port1;
            conn.User.Username = universal_connection.Username;
            conn.User.Password = universal_connection.Password;

            // A Port1 of 0 falls back to the default WCF service port from Constants.
            if (conn.Port == 0)
            {
                conn.Port = (new Constants()).APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT;
            }
            
            ValriRen.RemoteAccess.ClientBuilder.ReuseConnections(false);

            conn.Client = ValriRen.RemoteAccess.ClientBuilder.Build(conn, 2);

            return conn;
        }

        /// <summary>
        /// Used to get the known details of the machine from its IP.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public RemoteMachineDetails GetDVRDetails(UniversalConnectionInformation connection)
        {
         
            // Keys looked up in the Hashtable returned by the legacy system-information call; a
            // missing or null entry leaves the matching default in place.
            string server_version_field = "ValriRen Clip Server Version";
            string serial_number_field = "Serial Number";

            var details = new RemoteMachineDetails();
            
            Hashtable info = Legacy.RPCHelpers.GetSystemInformation(connection.Host, connection.Port2);

            if (info.ContainsKey(server_version_field) && (info[server_version_field] != null))
                details.Version = Convert.ToDouble(info[server_version_field], System.Globalization.CultureInfo.InvariantCulture);

            // The serial number is kept only when the host is not itself a serial number, and it
            // is wrapped with a leading space and parentheses, e.g. ABC becomes " (ABC)".
            if (info.ContainsKey(serial_number_field) && (info[serial_number_field] != null) && !Legacy.RPCHelpers.IsSerialNumber(connection.Host))
                details.DetectedSerialNumber = " (" + Convert.ToString(info[serial_number_field]) + ")";

            // Video-loss and recording queries run only for versions above 2.8. At 2.8 or lower,
            // or with no version found (0), the defaults of zero cameras and IsRecording true are
            // kept.
            if (details.Version > 2.8)
            {
                details.CamerasInVideoLoss = Legacy.RPCHelpers.GetCamerasInVideoLoss(connection.Host, connection.Port2).Count;
                details.IsRecording = Legacy.RPCHelpers.RecordingExists(NotRecordingOffset, connection.Host, connection.Port2);
            }

            return details;
        }

        /// <summary>
        /// Used to get the known details of the machine from its IP.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public RemoteMachineDetails GetNVRDetails(UniversalConnectionInformation connection)
        {
            var details = new RemoteMachineDetails();

            var rpc = new RemoteProcedureCalls(null, _ConvertTo(connection));
            
            // A null settings reply leaves every default in place, including IsRecording true.
            var stgs = rpc.GetServerSettings();

            if (stgs != null)
            {
                var version = 0.0;
                // Accepts floating-point text with thousands separators in the invariant culture;
                // a failed parse leaves Version at 0.
                if (stgs != null && Double.TryParse(stgs.Version, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out version))
                    details.Version = version;

                if (!string.IsNullOrEmpty(stgs.SerialNumber) && !Legacy.RPCHelpers.IsSerialNumber(connection.Host))
                    details.DetectedSerialNumber = " (" + stgs.SerialNumber + ")";

                // The recording check runs whenever settings came back, whatever the version.
                details.IsRecording = rpc.IsRecording(NotRecordingOffset);
                
                // Video-loss cameras are requested only above 10.041, e.g. 10.05 qualifies while
                // 10.04 does not.
                if (details.Version > 10.041)
                {
                    details.CamerasInVideoLoss = rpc.GetVideoLossCameras().Count;
                }
            }

            return details;
        }

        public static bool IsMultiSite(UniversalConnectionInformation connection)
        {
            bool result = false;

            // A null, empty or whitespace host is never multi-site; otherwise the host must start
            // with the NVR or DVR multi-site prefix from Definitions.
            if (!string.IsNullOrWhiteSpace(connection.Host))
            {
                result = connection.Host.StartsWith(Definitions.MULTI_SITE_NAME_PREFIX_NVR) || connection.Host.StartsWith(Definitions.MULTI_SITE_NAME_PREFIX_DVR);
            }            

            return result;
        }

        public static MachineCheckType GetMultiSiteType(UniversalConnectionInformation connection)
        {
            MachineCheckType type = MachineCheckType.NA;

            if (IsMultiSite(connection))
            {
                // Returns NA for hosts that are not multi-site. The DVR test runs after the NVR
                // test, so a host matching both prefixes ends up as DVR_MULTI.
                if (connection.Host.StartsWith(Definitions.MULTI_SITE_NAME_PREFIX_NVR))
                {
                    type = MachineCheckType.NVR_MULTI;
                }

                if (connection.Host.StartsWith(Definitions.MULTI_SITE_NAME_PREFIX_DVR))
                {
                    type = MachineCheckType.DVR_MULTI;
                }
            }

            return type;
        }

        public Hashtable GetMonitorSystemInformation(Window owner, UniversalConnectionInformation connection)
        {
            Hashtable ht = new Hashtable();

            // The fetch runs inside the progress dialog's delegate, which posts a status message
            // and reports success when a table was produced. The table reaches the caller through
            // the captured ht variable, which the delegate reassigns.
            AsyncProgressDialog.ShowDialog(owner,
                        delegate (object state, ProgressUIUpdateCallbackDelegate async_cb)
                        {
                            // A host that ConnectionInformation.IsSerialNumber accepts is looked
                            // up through the cloud monitor service; any other host is queried
                            // directly.
                            if (ConnectionInformation.IsSerialNumber(connection.Host))
                            {
                                async_cb("Getting Information,\r\nFrom Cloud...");
                                ht = GetSystemInformationFromCloud(connection);
                            }
                            else
                            {
                                async_cb("Getting Information,\r\nFrom NVR...");
                                ht = GetSystemInformationFromMachine(connection);
                            }

                            return (ht != null);
                        }
                      );

            return ht;
        }

        /// <summary>
        /// Always returns a table: the device fields on success, a Failed entry plus any non-blank
        /// error message when the cloud request fails, or a single Error entry when no serial
        /// number can be read from the connection.
        /// </summary>
        public Hashtable GetSystemInformationFromCloud(UniversalConnectionInformation connection)
        {
            Hashtable ht = new Hashtable();

           var conn = _ConvertTo(connection);
           string serial_number = string.Empty;

            if(conn.GetSerialNumber(out serial_number))
            {
                    var information = Monitor.GetDeviceVerbose(serial_number);

                    if (information.Success)
                    {
                        ht["Externam IP"] = information.ExternalIP;
                        ht["Internal IP"] = information.InternalIP;
                        // The converted local time and the raw remote value are stored under
                        // separate keys.
                        ht["Last Update Time (Local)"] = information.LastUpdateLocalTime().ToString();
                        ht["Last Update Time (Remote)"] = information.LastUpdateTime;
                        ht["Machine Key"] = information.MachineKey;
                        ht["Maximum Cameras Supported"] = information.MaximumCamerasSupported.ToString();
                        ht["Port"] = information.Port;
                        ht["Serial Number"] = information.SerialNumber;
                        ht["Version"] = information.Version;
                    }
                    else
                    {
                        ht["Failed"] = "Request From Cloud Failed";
                        
                        if (!string.IsNullOrWhiteSpace(information.ErrorMessage))
                        {
                            ht["Error"] = information.ErrorMessage;
                        }
                    }

                return ht;
        }
            else
            {
                ht["Error"] = "Not a valid serial number.";
            }

            return ht;
        }

        public void TightVNCConnection(Window owner, MachineCheckType machine_type, UniversalConnectionInformation connection)
        {
            // NVRs hand the request to the RPC layer with the fixed argument shown. DVRs first ask
            // the legacy helper for the VNC port behind a progress dialog, with every message and
            // cancellation turned off.
            if (machine_type == MachineCheckType.NVR)
            {
                var rpc = new ValriRen.RemoteAccess.RemoteProcedureCalls(owner, _ConvertTo(connection));
                rpc.TightVNCConnection(1001);
            }

            if (machine_type == MachineCheckType.DVR)
            {
                var vnc_try = new ProgressDialogInitArgs();
                vnc_try.DisplayCancellationMessage = false;
                vnc_try.DisplaySuccessMessage = false;
                vnc_try.DisplayFailureMessage = false;
                vnc_try.Owner = owner;
                vnc_try.SupportsCancellation = false;

                // -1 marks "no port"; the manual-entry window appears only while it is still -1.
                int vnc_port = -1;

                // host is passed by ref, so the helper may replace it, and TightVNC connects to
                // the value left in it.
                string host = connection.Host;
                AsyncProgressDialog.ShowDialog(owner,
                        delegate (object state, ProgressUIUpdateCallbackDelegate async_cb)
                        {
                            async_cb("Getting VNC port..." + connection.Host);

                            vnc_port = Legacy.RPCHelpers.GetVNCPort(ref host, connection.Port2);

                            return true;
                        },
                        vnc_try
                      );

                // When no port came back, the user gets a manual-entry window prefilled with 3016;
                // if the dialog result is false the port stays -1 and nothing is launched.
                if (vnc_port == -1)
                {
                    var vnc_window = new WindowVNCManual();
                    vnc_window.VNCPort = 3016;
                    vnc_window.Owner = owner;
                    vnc_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    if (vnc_window.ShowDialog().Value)
                    {
                        vnc_port = vnc_window.VNCPort;
                    }
                }

                // TightVNC starts only for a port of 0 or above, and a failed start is reported in
                // a message box.
                if (vnc_port > -1)
                {
                    TightVNC tight_vnc = new TightVNC();
                    if (!tight_vnc.Start(owner, host, vnc_port))
                        MessageBox.Show("Failed To Start TightVNC", "VNC Error", MessageBoxButton.OK);
                }
            }
        }

        public void FileUpload(Window owner, MachineCheckType machine_type, UniversalConnectionInformation connection)
        {
            // Only the NVR type triggers an upload, through BookmarkTransferManager with a newly
            // converted connection; every other type returns without action.
            if (machine_type == MachineCheckType.NVR)
            {
                var conn = _ConvertTo(connection);

                var upload = new BookmarkTransferManager();
                upload.FileUpload(conn, owner);
            }
        }

        public Hashtable GetSystemInformationFromMachine(UniversalConnectionInformation connection)
        {
            Hashtable ht = new Hashtable();
            
            var rpc = new RemoteProcedureCalls(null, _ConvertTo(connection));

            Monitor.DeviceInformation information = rpc.GetSystemInformation();

            // A null reply yields a table holding just a Failed entry. Otherwise every device
            // field is stored, and an Error entry is added when the reply reports no success.
            if (information != null)
            {
                ht["Serial Number"] = information.SerialNumber;
                ht["Version"] = information.Version;
                ht["External IP Address"] = information.ExternalIP;
                ht["Internal IP Address"] = information.InternalIP;
                // A null LastUpdateTime is stored as an empty string, so this key never holds
                // null.
                ht["Last Update Time"] = information.LastUpdateTime == null ? string.Empty : information.LastUpdateTime.ToString();
                ht["Machine ID"] = information.MachineKey;
                ht["Maximum Cameras Supported"] = information.MaximumCamerasSupported.ToString();
                ht["Port"] = information.Port;

                if (!information.Success)
                {
                    ht["Error"] = information.ErrorMessage;
                }
            }
            else
            {
                ht["Failed"] = "Request From NVR Failed";
            }

            return ht;
        }
    }
}
