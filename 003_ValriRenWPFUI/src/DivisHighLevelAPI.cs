using System;

namespace ValriRen.Server.Divis
{
    /// <summary>
    /// The data the older DVR client keeps about a site: how to reach the recorder and its video clip server.
    /// </summary>
    public static class DivisHighLevelAPI
    {
        #region Nested Types

        /// <summary>
        /// A site's address, login and ports. Binary-cloned, kept in ConfigurationStorage and sent inside
        /// bookmarks, so it holds plain data only.
        /// </summary>
        [Serializable]
        public class ConnectionParameters
        {
            /// <summary>
            /// The address and service of the DVR's video clip server.
            /// </summary>
            [Serializable]
            public class VideoClipServerInfo
            {
                #region Constants

                private const string SERVICE_NAME = "WCFCLIPSERVER";
                private const int DEFAULT_PORT = 3010;

                #endregion

                #region Properties

                public string IPAddress { get; set; }
                public int Port { get; set; }
                public string ServiceName { get; set; }

                #endregion

                #region Constructor

                public VideoClipServerInfo()
                {
                    IPAddress = string.Empty;
                    ResetPorts(0);
                }

                #endregion

                #region Methods

                /// <summary>
                /// Derives the clip server's port from the general port: its leading digit at the same power
                /// of ten, plus 10 (3000 gives 3010, 80 gives 90); no general port gives 3010.
                /// </summary>
                public void ResetPorts(int general_port)
                {
                    Port = DEFAULT_PORT;
                    if (general_port > 0)
                    {
                        int power = (int)Math.Pow(10, Math.Floor(Math.Log10(general_port)));
                        Port = (general_port / power) * power + 10;
                    }
                    ServiceName = SERVICE_NAME;
                }

                #endregion
            }

            #region Properties

            public string SerialNumber { get; set; }
            public string SiteName { get; set; }
            public string IPAddress { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public int GeneralPort { get; set; }
            public int ToolsPort { get; set; }
            public int SetupPort { get; set; }
            public VideoClipServerInfo VideoClipServer { get; set; }

            #endregion

            #region Constructor

            public ConnectionParameters()
            {
                SerialNumber = string.Empty;
                SiteName = string.Empty;
                IPAddress = string.Empty;
                Username = string.Empty;
                Password = string.Empty;
                GeneralPort = 3000;
            }

            #endregion
        }

        #endregion
    }
}
