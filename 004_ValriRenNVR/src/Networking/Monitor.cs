/*
 * A static client for a device-monitor web service over plain HTTP, with every URL built from the
 * configured host plus an API path. UpdateDeviceInformation posts a device record as JSON and
 * reads a record back. GetIP, GetDeviceVerbose and GetDeviceBasic send GET requests and return
 * either the raw body or a deserialized record. Most steps sit in catch blocks that discard the
 * exception, so a failed call usually shows up as a default or error-marked result rather than an
 * exception. The nested record types carry the JSON shapes and offer helpers to read them.
 */
namespace ValriRen.NVR.Networking {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Runtime.Serialization;
	using System.Web.Script.Serialization;

	public static class Monitor {
		/// <summary>
		/// Exposes the same host value that every request URL in this class starts with.
		/// </summary>
		public static string GetDomain() {
			return _domain;
		}

		public static DeviceInformation UpdateDeviceInformation(DeviceInformation device_info) {
			// The result starts as a failure carrying a 404-style message. It is replaced only
			// when a response body is read and deserialized, so any earlier failure returns this
			// default.
			DeviceInformation result = new DeviceInformation();
			result.Success = false;
			result.ErrorMessage = "[ERROR] 404 Page Not Found";
			
			string url = Monitor._domain + "/api/devices/postdevice";
			UriBuilder builder = null;
			try {
				// If the constructor throws, builder stays null and the method returns without
				// sending anything.
				builder = new UriBuilder(Uri.UriSchemeHttp, url);
			} catch (Exception) {

			}
			// Nothing is sent unless a record with a non-blank serial number is given; otherwise
			// the default failure comes back.
			if (builder != null && device_info != null && !string.IsNullOrWhiteSpace(device_info.SerialNumber)) {
				string response = string.Empty;
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
				request.UserAgent = "Videowatch NVR";
				request.Method = "POST";
				request.ContentType = "application/json";
				request.Accept = "application/json";
				JavaScriptSerializer json = new JavaScriptSerializer();
				// The whole record is serialized as the POST body, including its Success and
				// ErrorMessage fields.
				string json_post_string = json.Serialize(device_info);

				if (!string.IsNullOrWhiteSpace(json_post_string)) {
					Stream json_post = null;
					try {
						json_post = request.GetRequestStream();
					} catch (Exception) {

					}
					if (json_post != null) {
						try {
							// The body is encoded as UTF-8 to match the JSON content type. If
							// writing fails, the error is ignored and the request still goes on to
							// GetResponse.
							Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json_post_string);
							json_post.Write(bytes, 0, bytes.Length);
							json_post.Flush();
							json_post.Close();
						} catch (Exception) {
							
						}

						HttpWebResponse web_response = null;
						try {
							// GetResponse throws a WebException for non-success HTTP statuses. A
							// server-side 404, for example, therefore leaves web_response null and
							// the default result stands.
							web_response = (HttpWebResponse)request.GetResponse();
						} catch (Exception) {
							web_response = null;
						}

						// json_post is reused from here on: it now only records whether a response
						// stream could be obtained.
						json_post = null;
						if (web_response != null) {
							try {
								json_post = web_response.GetResponseStream();
							} catch (Exception) {
								
							}
						}

						if (json_post != null) {
							try {
								// The reader fetches the response stream again through
								// web_response; the earlier call only checked that a stream was
								// available.
								using (StreamReader sr = new StreamReader(web_response.GetResponseStream())) {
									response = sr.ReadToEnd();
								}
							} catch (Exception) {
								response = string.Empty;
							}
							if (!string.IsNullOrEmpty(response)) {
								try {
									// A successful parse replaces result entirely, so Success and
									// ErrorMessage now come from the server. Fields missing from
									// the JSON keep their type defaults: false, null or 0.
									result = json.Deserialize<DeviceInformation>(response);
								} catch (Exception) {
									
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the getip response body as unparsed text. It returns an empty string when the
		/// URL cannot be built, the request fails or no stream is available.
		/// </summary>
		public static string GetIP() {
			string result = string.Empty;
			string url = Monitor._domain + "/api/devices/getip";
			UriBuilder builder = null;
			try {
				builder = new UriBuilder(Uri.UriSchemeHttp, url);
			} catch (Exception) {

			}
			if (builder != null) {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
				request.UserAgent = "Videowatch NVR";
				request.Method = "GET";

				HttpWebResponse response = null;
				try {
					response = (HttpWebResponse)request.GetResponse();
				} catch (Exception) {
					response = null;
				}

				Stream json_post = null;
				if (response != null) {
					try {
						json_post = response.GetResponseStream();
					} catch (Exception) {

					}
				}

				if (json_post != null) {
					// This read has no try around it, so an exception while reading reaches the
					// caller.
					using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
						result = sr.ReadToEnd();
					}
				}
			}

			return result;
		}

		public static DeviceInformation GetDeviceVerbose(string serialnumber) {
			DeviceInformation device_information = new DeviceInformation();
			device_information.Success = false;
			device_information.ErrorMessage = "[ERROR] 404 Page Not Found";

			string response = string.Empty;
			// For serial AB12 the text becomes the host followed by
			// /api/devices/GetVerbose?serialnumber=AB12&access=x&version=x&data=x, with the serial
			// inserted as given.
			string url = Monitor._domain + "/api/devices/GetVerbose" + "?serialnumber=" + serialnumber + "&access=x&version=x&data=x";
			UriBuilder builder = null;
			try {
				builder = new UriBuilder(Uri.UriSchemeHttp, url);
			} catch (Exception) {

			}
			if (builder != null) {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
				request.UserAgent = "Videowatch NVR";
				request.Method = "GET";

				HttpWebResponse web_response = null;
				try {
					web_response = (HttpWebResponse)request.GetResponse();
				} catch (Exception) {
					web_response = null;
				}

				Stream json_post = null;
				if (web_response != null) {
					try {
						json_post = web_response.GetResponseStream();
					} catch (Exception) {

					}
				}

				if (json_post != null) {
					using (StreamReader sr = new StreamReader(web_response.GetResponseStream())) {
						response = sr.ReadToEnd();
						try {
							JavaScriptSerializer json = new JavaScriptSerializer();
							// If deserialization throws, the default failure record is kept.
							// ReadToEnd above it is outside this try.
							device_information = json.Deserialize<DeviceInformation>(response);
						} catch (Exception) {
							
						}
					}
				}
			}

			return device_information;
		}

		public static BasicDeviceInformation GetDeviceBasic(string serialnumber) {
			// Every property of this default is null, so IsSuccess reports false when nothing gets
			// parsed.
			BasicDeviceInformation device_information = new BasicDeviceInformation();

			string response = string.Empty;
			string url = Monitor._domain + "/api/devices/GetBasic" + "?serialnumber=" + serialnumber + "&access=x&version=x&data=x";
			UriBuilder builder = null;
			try {
				builder = new UriBuilder(Uri.UriSchemeHttp, url);
			} catch (Exception) {

			}
			if (builder != null) {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
				request.UserAgent = "Videowatch NVR";
				request.Method = "GET";

				HttpWebResponse web_response = null;
				try {
					web_response = (HttpWebResponse)request.GetResponse();
				} catch (Exception) {
					web_response = null;
				}

				Stream json_post = null;
				if (web_response != null) {
					try {
						json_post = web_response.GetResponseStream();
					} catch (Exception) {

					}
				}

				if (json_post != null) {
					using (StreamReader sr = new StreamReader(web_response.GetResponseStream())) {
						response = sr.ReadToEnd();
						try {
							JavaScriptSerializer json = new JavaScriptSerializer();
							device_information = json.Deserialize<BasicDeviceInformation>(response);
						} catch (Exception) {

						}
					}
				}
			}

			return device_information;
		}

		/// <summary>
		/// The host of the device monitor: the appSettings key "MonitorDomain", else "monitor.example".
		/// </summary>
		static string _domain { get { return System.Configuration.ConfigurationManager.AppSettings["MonitorDomain"] ?? "monitor.example"; } }

		/// <summary>
		/// This record is both sent to and returned by the monitor; Success and ErrorMessage report
		/// the outcome of a call.
		/// </summary>
		[Serializable]
		[DataContract]
		public class DeviceInformation {

			[DataMember]
			public int ID { get; set; }
			[DataMember]
			public bool Success { get; set; }
			[DataMember]
			public string ErrorMessage { get; set; }
			[DataMember]
			public string SerialNumber { get; set; }
			[DataMember]
			public string InternalIP { get; set; }
			[DataMember]
			public string ExternalIP { get; set; }
			[DataMember]
			public string Port { get; set; }
			[DataMember]
			public string Version { get; set; }
			[DataMember]
			public string LastUpdateTime { get; set; }
			[DataMember]
			public int MaximumCamerasSupported { get; set; }
			[DataMember]
			public string MachineKey { get; set; }
			[DataMember]
			public Dictionary<string, string> Data { get; set; }

			public DeviceInformation() {

			}
			/// <summary>
			/// Parses LastUpdateTime as a date with an offset and converts it to local time. A null
			/// or unparseable string yields DateTime.MinValue.
			/// </summary>
			public DateTime LastUpdateLocalTime() {
				DateTime time = new DateTime();

				DateTimeOffset date_time_offset;
				if (DateTimeOffset.TryParse(this.LastUpdateTime, out date_time_offset)) {
					time = date_time_offset.LocalDateTime;
				}

				return time;
			}
			/// <summary>
			/// When Success is false, the Last Update slot shows ErrorMessage instead of a time,
			/// and blank IPs print as N/A.
			/// </summary>
			public override string ToString() {
				return "Internet Connection : " + (this.Success ? "OK" : "Not OK") + 
					" | Serial Number : " + this.SerialNumber + 
					" | External IP : " + (string.IsNullOrWhiteSpace(this.ExternalIP) ? "N/A" : this.ExternalIP) +
					" | Internal IP : " + (string.IsNullOrWhiteSpace(this.InternalIP) ? "N/A" : this.InternalIP) +
					" | Last Update : " + (this.Success ? this.LastUpdateLocalTime().ToString() : this.ErrorMessage) + 
					" | Version : " + this.Version +
					" | Total Cameras Supported : " + this.MaximumCamerasSupported.ToString();
			}
		}

		/// <summary>
		/// This is the shorter GetBasic record, which has no success flag; errors are signalled
		/// through the IP text.
		/// </summary>
		[Serializable]
		public class BasicDeviceInformation {
			public string IP { get; set; }
			public string Port { get; set; }
			public string Data { get; set; }

			/// <summary>
			/// Returns true only when IP is non-blank and does not contain the [ERROR] marker. An
			/// IP of "[ERROR] 404" gives false, and so does an empty one.
			/// </summary>
			public bool IsSuccess() {
				bool result = false;

				if (!string.IsNullOrWhiteSpace(this.IP)) {
					if (!this.IP.Contains("[ERROR]")) {
						result = true;
					}
				}

				return result;
			}
			public BasicDeviceInformation() {

			}
		}
	}
}
