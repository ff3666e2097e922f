using System;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Login Parameters object used to store and manipulate logical values
    /// </summary>
    [Serializable]
    public class UILoginParameters
    {
        /// <summary>
        /// ServerPresent requires EnhancedServerVersion to be at least this value; the -1 set by
        /// the constructor and ResetAuthority always fails it.
        /// </summary>
        private const int MINIMUM_SERVER_VERSION_REQUIREMENT = 2;

        private int _EnhancedServerVersion;
        private Object _sync = new Object();

        private bool _remember;
        /// <summary>
        /// Remember the password
        /// </summary>
        public bool Remember
        {
            get { return _remember; }
            set { _remember = value; }
        }

        private int _site_index;
        /// <summary>
        /// Index of the site picked
        /// </summary>
        public int SiteIndex
        {
            get { return _site_index; }
            set { _site_index = value; }
        }

        private ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters _connection_info;
        /// <summary>
        /// Connection information for the site, including IP address, username and password
        /// </summary>
        public ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters ConnectionInfo
        {
            get { return _connection_info; }
            set { _connection_info = value; }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Embeded DVR version
        /// </summary>
        public int EnhancedServerVersion
        {
            get
            {
                int val = 0;
                // _sync is recreated if missing because the field initializer and constructor do
                // not run when the object is rebuilt by some serializers, leaving it null.
                if (_sync == null) { _sync = new Object(); }
                lock (_sync)
                {
                    val = _EnhancedServerVersion;
                }
                
                return val;
            }
            set 
            {
                if (_sync == null) { _sync = new Object(); }
                lock (_sync)
                {
                    _EnhancedServerVersion = value;
                }
            }
        }

        private bool _allowSettings;
        /// <summary>
        /// Authorization to change DVR Settings
        /// </summary>
        public bool AllowSettings
        {
            get { return _allowSettings; }
            set { _allowSettings = value; }
        }

        private bool _allowPTZ;
        /// <summary>
        /// Authorization to operate the DVR PTZ
        /// </summary>
        public bool AllowPTZ
        {
            get { return _allowPTZ; }
            set { _allowPTZ = value; }
        }

        private bool _allowSearch;
        /// <summary>
        /// Authorization to perform video searches
        /// </summary>
        public bool AllowSearch
        {
            get { return _allowSearch; }
            set { _allowSearch = value; }
        }

        private bool _autoDetectPorts;
        /// <summary>
        /// Allow ports to be unconfigured
        /// </summary>
        public bool AutoDetectPorts
        {
            get { return _autoDetectPorts; }
            set { _autoDetectPorts = value; }
        }

        /// <summary>
        /// Class Constructor
        /// </summary>
        public UILoginParameters()
        {
            // initialize the thread lock
            _sync = new Object();

            // initialize the connection parameters
            this.Remember = false;
            // -1 means no site has been picked yet.
            this.SiteIndex = -1;
            this.ConnectionInfo = new ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters();
            
            // initialize the flags
            _EnhancedServerVersion = -1;
            this.AllowSettings = false;
            this.AllowPTZ = false;
            this.AllowSearch = false;
            this.AutoDetectPorts = true;
        }

        /// <summary>
        /// Reset the permissions granted or denied
        /// </summary>
        public void ResetAuthority()
        {
            // Only the version and the permission flags are cleared; connection details, Remember
            // and AutoDetectPorts are kept for the next login.
            _EnhancedServerVersion = -1;
            this.AllowSettings = false;
            this.AllowPTZ = false;
            this.AllowSearch = false;
        }

        /// <summary>
        /// Requires an IP address or a serial number, plus a non-empty user name and password. A
        /// null ConnectionInfo is invalid rather than an exception.
        /// </summary>
        public bool IsValid()
        {
            bool ret = true;
            if (ConnectionInfo == null) { ret = false; }

            if(ret)
            {
                if(string.IsNullOrEmpty(ConnectionInfo.IPAddress))
                {
                    if(string.IsNullOrEmpty(ConnectionInfo.SerialNumber))
                    {
                        ret = false;
                    }
                }

                if (string.IsNullOrEmpty(ConnectionInfo.Username)) { ret = false; }
                if (string.IsNullOrEmpty(ConnectionInfo.Password)) { ret = false; }
            }

            return ret;
        }

        /// <summary>
        /// Determine if change settings is allowed.  Denied if
        /// the embedded server build is not present
        /// </summary>
        /// <returns></returns>
        public bool IsAuthorizedToChangeSettings()
        {
            bool ret = false;
            // If the version check fails, Message keeps the "Not Supported By The DVR" text set by
            // ServerPresent, not the authorization text.
            if (this.ServerPresent())
            {
                ret = this.AllowSettings;
                if (!ret)
                {
                    this.Message = "Not Authorized To Change Settings";
                }
            }

            return ret;
        }

        /// <summary>
        /// Determine if the PTZ is operable.  Denied if
        /// the embedded server build is not present
        /// </summary>
        /// <returns></returns>
        public bool IsAuthorizedToControlPTZ()
        {
            bool ret = false;
            if (this.ServerPresent())
            {
                ret = this.AllowPTZ;
                if (!ret)
                {
                    this.Message = "Not Authorized To Operate The PTZ";
                }
            }

            return ret;
        }

        /// <summary>
        /// Determine if video searches are allowed.  Denied if
        /// the embedded server build is not present
        /// </summary>
        /// <returns></returns>
        public bool IsAuthorizedToSearch()
        {
            bool ret = false;
            if (this.ServerPresent())
            {
                ret = this.AllowSearch;
                if (!ret)
                {
                    this.Message = "Not Authorized To Search Video";
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Determine whether the embedded server version meets the minimum
        /// requirement.  Sets the message when it does not.
        /// </summary>
        /// <returns></returns>
        public bool ServerPresent()
        {
            bool ret = false;
            
            // Reading through the property takes the lock, so a version written on another thread
            // is seen here.
            if (this.EnhancedServerVersion >= UILoginParameters.MINIMUM_SERVER_VERSION_REQUIREMENT)
            {
                ret = true;
            }
            else
            {
                ret = false;
                // Every failed check overwrites Message, so callers should read it right after the
                // check that failed.
                this.Message = "Not Supported By The DVR";
            }

            return ret;
        }

    }
}
