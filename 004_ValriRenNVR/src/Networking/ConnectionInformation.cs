/*
 * Holds the address, camera, device and user of one NVR connection, and builds text keys from
 * them. IsSerialNumber and IsGateWay sort a host into a bare serial number, a gateway name or an
 * ordinary address. The key methods and GetSerialNumber build on that sorting.
 */
namespace ValriRen.NVR.Networking {
	using System;
	using System.Runtime.Serialization;

	using ValriRen.WCF.Utilities;
	using ValriRen.NVR.UserAccess;

	[Serializable]
	[DataContract]
	public class ConnectionInformation {

		/// <summary>
		/// Marked NonSerialized here and IgnoreDataMember on its property, so the live client is
		/// left out of both binary and data contract serialization.
		/// </summary>
		[NonSerialized]
		private WCFClientHelper<IDataRequest> _Client = null;

		[DataMember]
		public string SiteName {
			get {
				return _SiteName;
			}
			set {
				_SiteName = value;
			}
		}

		[DataMember]
		public string Host {
			get {
				return _Host;
			}
			set {
				_Host = value;
			}
		}

		[DataMember]
		public int Port {
			get {
				return _Port;
			}
			set {
				_Port = value;
			}
		}

		[DataMember]
		public int CameraNumber {
			get {
				return _CameraNumber;
			}
			set {
				_CameraNumber = value;
			}
		}

		[DataMember]
		public int CameraPosition {
			get {
				return _CameraPosition;
			}
			set {
				_CameraPosition = value;
			}
		}

		[DataMember]
		public int DeviceID {
			get {
				return _DeviceID;
			}
			set {
				_DeviceID = value;
			}
		}

		[DataMember]
		public UserInformation User {
			get {
				return _User;
			}
			set {
				_User = value;
			}
		}

		[IgnoreDataMember]
		public WCFClientHelper<IDataRequest> Client {
			get {
				return _Client;
			}
			set {
				_Client = value;
			}
		}

		private string _SiteName = string.Empty;
		private string _Host = string.Empty;
		private int _Port = 0;
		/// <summary>
		/// A value of -1 marks the camera number, camera position and device ID as not yet set.
		/// </summary>
		private int _CameraNumber = -1;
		private int _CameraPosition = -1;
		private int _DeviceID = -1;
		private UserInformation _User = null;

		/// <summary>
		/// Starts with a UserInformation so that User is not null unless a caller sets it to null.
		/// </summary>
		public ConnectionInformation() {
			this._User = new UserInformation();
		}

		public ConnectionInformation(ConnectionInformation connection_info) {
			this._SiteName = connection_info.SiteName;
			this._Host = connection_info.Host;
			this._Port = connection_info.Port;
			this._User = connection_info.User;
			this._CameraNumber = connection_info.CameraNumber;
			this._CameraPosition = connection_info.CameraPosition;
			this._DeviceID = connection_info.DeviceID;
			this._Client = connection_info.Client;
		}

		public string GetKey() {
			string key = (!string.IsNullOrWhiteSpace(this._SiteName) ? this._SiteName + ":" : string.Empty) + this._Host + ":" + this._Port.ToString();
			if (this.IsSerialNumber()) key = this._Host;
			return key;
		}
		public string GetKeyNoPortIfDefault() {
			Constants constants = new Constants();
			string key = this.GetKey();
			// Removes ":" plus the default port from the key when Port equals that default.
			if (this.Port == constants.APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT) key = key.Replace(":" + constants.APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT.ToString(), string.Empty);
			return key;
		}
		public string GetKeyByUser() {
			string key = this.GetKey();
			if(this.User != null) {
				// Appends the user name and password so that one endpoint used by different users
				// gets different keys.
				key = key + this.User.Username + this.User.Password;
			}
			return key;
		}

		public bool IsSerialNumber() {
			return ConnectionInformation.IsSerialNumber(this._Host);
		}
		public static bool IsSerialNumber(string host) {
			bool result = false;
			if (!string.IsNullOrWhiteSpace(host)) {
				// A non-blank host counts as a serial number only when it has no '.' and no '@'.
				result = !host.Contains(".") && !host.Contains("@");
			}
			return result;
		}
		public bool IsGateWay() {
			return ConnectionInformation.IsGateWay(this._Host);
		}
		public static bool IsGateWay(string host) {
			bool result = false;
			if (!string.IsNullOrWhiteSpace(host)) {
				// The match ignores case on the host side only, because the host is upper-cased
				// before it is searched for the suffix.
				result = !host.Contains(".") && host.ToUpper().Contains(new Constants().APPLICATION.WCFSERVICE.GATEWAY_SUFFIX);
			}
			return result;
		}
		public bool GetSerialNumber(out string serial_number) {
			serial_number = string.Empty;
			if (this.IsGateWay() || this.IsSerialNumber()) {
				if (this.IsSerialNumber()) serial_number = this._Host;
				else {
					string[] split = this._Host.Split('@');
					// Takes the part before '@' only when the host splits into exactly two parts;
					// otherwise the result stays empty and the method returns false.
					if (split.Length == 2) serial_number = split[0];
				}
			}
			return !string.IsNullOrEmpty(serial_number);
		}
	}
}
