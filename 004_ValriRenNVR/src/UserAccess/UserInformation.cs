using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ValriRen.Utilities.XML.Binary;
using ValriRen.Utilities.StringManipulation.Parsing;

namespace ValriRen.NVR.UserAccess
{
    /// <summary>
    /// Account record holding credentials, permission flags, per-camera rights and session data.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserInformation
    {
        #region Properties Set
        //Credentials for login
        [DataMember]
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        [DataMember]
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        [DataMember]
        public bool DefaultUser
        {
            get { return _DefaultUser; }
            set { _DefaultUser = value; }
        }

        //Authority Levels
        [DataMember]
        public UserLevel AuthorityLevel
        {
            get { return _AuthorityLevel; }
            set { _AuthorityLevel = value; }
        }

        [DataMember]
        public UserAuthority Authorization
        {
            get { return _Authorization; }
            set { _Authorization = value; }
        }

        /// <summary>
        /// Camera number mapped to allowed. Numbers missing from the map are denied unless the user
        /// is an administrator.
        /// </summary>
        [DataMember]
        public Dictionary<int, bool> CameraAccess
        {
            get { return _CameraAccess; }
            set { _CameraAccess = value; }
        }

        //Time Properties
        [DataMember]
        public DateTime LastLoginTime
        {
            get { return _LastLoginTime; }
            set { _LastLoginTime = value; }
        }

        /// <summary>
        /// Defaults to five minutes in the constructor.
        /// </summary>
        [DataMember]
        public TimeSpan LoginTimeout
        {
            get { return _LoginTimeout; }
            set { _LoginTimeout = value; }
        }

        [DataMember]
        public string SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        //This is where the actual data is stored
        private string _Username;
        private string _Password;
        private bool _DefaultUser;
        private UserLevel _AuthorityLevel;
        private UserAuthority _Authorization;
        private Dictionary<int, bool> _CameraAccess;

        //Time Properties
        private DateTime _LastLoginTime;
        private TimeSpan _LoginTimeout;

        //Session Id
        private string _SessionID;

        #endregion

        #region String Length Constraints
        /// <summary>
        /// Constants, so a user deserialized over WCF (no constructor or field initializers run) keeps them.
        /// </summary>
        private const int MAX_LENGTH_USERNAME = 20;
        private const int MAX_LENGTH_PASSWORD = 20;
        #endregion

        #region Constructor

        /// <summary>
        /// New accounts start as Standard with LiveView only, no credentials, and open access to
        /// cameras 0 through 63.
        /// </summary>
        public UserInformation()
        {

            _LastLoginTime = DateTime.Now;
            _LoginTimeout = new TimeSpan(0, 5, 0);
            _Authorization = UserAuthority.LiveView;

            _Username = string.Empty;
            _Password = string.Empty;
            _DefaultUser = false;
            _AuthorityLevel = UserLevel.Standard;

            _CameraAccess = new Dictionary<int, bool>();

            //set all cameras to be open for access
            for (int i = 0; i < 64; i++)
            {
                _CameraAccess[i] = true;
            }
            _SessionID = string.Empty;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Used to call for code that can perform a compare operation
        /// </summary>
        /// <param name="authority">authority to check on a user</param>
        /// <returns>returns true or false depending on whether the user has 
        /// a certain set of flags.</returns>
        public bool IsAuthorized(UserAuthority authority)
        {
            // A disabled user is refused whatever flags are set.
            bool is_authorized = (_AuthorityLevel != UserLevel.Disabled);
            // Every bit in the requested value must be present. Asking for two flags at once fails
            // if either one is missing, and a zero value always passes for an enabled user.
            if (is_authorized) is_authorized = (_Authorization & authority) == authority;
            return is_authorized;
        }

        /// <summary>
        /// Adder function used to call that sets a flag for a certain grant
        /// </summary>
        /// <param name="authority">enumerator used to set a certain access level for the user</param>
        public void SetAuthorization(UserAuthority authority)
        {
            _Authorization |= authority;
            // Granting any flag also re-enables a disabled account.
            if (_AuthorityLevel == UserLevel.Disabled) _AuthorityLevel = UserLevel.Standard;
        }

        /// <summary>
        /// Encompasses the functionality of set and unset to one function
        /// </summary>
        /// <param name="authority">selected authority to use</param>
        /// <param name="enable">enable or disable the selected authority</param>
        public void SetAuthorization(UserAuthority authority, bool enable)
        {
            if (enable) SetAuthorization(authority);
            else RemoveAuthorization(authority);
        }

        /// <summary>
        /// Unsetter function used to call that removes a flag for a certain grant
        /// </summary>
        /// <param name="authority">enumerator used to set a certain access level for the user</param>
        public void RemoveAuthorization(UserAuthority authority)
        {
            // Clears only the given bits. The authority level is left unchanged, even when no
            // flags remain.
            _Authorization = _Authorization & ~authority;
        }

        /// <summary>
        /// sets the access control for a certain camera within the device
        /// </summary>
        /// <param name="camera_number">ID number of the camera</param>
        /// <param name="access"></param>
        public void SetCameraAccess(int camera_number, bool access)
        {
			// Any camera number is accepted, including ones outside 0 through 63.
			_CameraAccess[camera_number] = access;
			//activate the user in case the user is inactive
			if (_AuthorityLevel == UserLevel.Disabled) _AuthorityLevel = UserLevel.Standard;
		}

		/// <summary>
		/// retrieves access flag for a certain camera within the device
		/// </summary>
		/// <param name="camera_number">ID number of the camera</param>
		/// <returns></returns>
		public bool GetCameraAccess(int camera_number)
		{
			bool access = (_AuthorityLevel != UserLevel.Disabled);

			if (access)
			{
				//force admin to have full rights no matter what
				if (_AuthorityLevel == UserLevel.Administrator)
				{
					return access;
				}

				//make sure we know about this camera, if not then deny access
				access = _CameraAccess.ContainsKey(camera_number);
				if (access) access = _CameraAccess[camera_number];
			}
			return access;
		}

		/// <summary>
		/// validates string contents after parsing data to ensure that the 
		/// contents only contain allowed characters
		/// </summary>
		public bool ValidateUsername()
		{
			bool validation = false;

			// Null, empty or whitespace-only values fail, as do values longer than 20 characters.
			if (!string.IsNullOrWhiteSpace(_Username) &&
				_Username.Length <= MAX_LENGTH_USERNAME)
			{
				validation = DataParsing.IsAlphaNumeric(_Username);
			}

			return validation;
		}

		/// <summary>
		/// validates string contents after parsing data to ensure that the 
		/// contents only contain allowed characters
		/// </summary>
		public bool ValidatePassword()
		{
			bool validation = false;

			if (!string.IsNullOrWhiteSpace(_Password) &&
				_Password.Length <= MAX_LENGTH_PASSWORD)
			{
				validation = DataParsing.IsAlphaNumeric(_Password);
			}

			return validation;
		}

		/// <summary>
		/// creates a copy of a user access account
		/// </summary>
		/// <returns>a new managed instance of a UserInformation instance</returns>
		public UserInformation Copy()
		{
			// Every member added to this class must remain serializable for this copy to keep
			// working.
			Serialize serial = new Serialize();
			return (UserInformation)serial.CloneObject(this);
		}

        #endregion
    }
}
