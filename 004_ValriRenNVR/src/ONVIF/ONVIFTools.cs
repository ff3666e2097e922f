/*
 * Queries ONVIF cameras for their identity, advertised services, media profiles and stream URIs,
 * and PTZ configuration, and writes the results into each CaptureDevice's property bag and stream
 * list. Information, capability and media-stream lookups are each tried first over a channel
 * without credentials, then again with the username and password from the property bag. Channels
 * come from _CreateChannel, which builds the service address and, for device-service channels,
 * reads the camera clock into _datetime_sync; every later channel made on this instance is created
 * with that value. Order matters: media and PTZ channels take their addresses from the
 * "media_service" and "ptz_service" properties, which the media-stream and PTZ methods set, so
 * those must run before such a channel is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using WebServices;
using System.Drawing;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.Utilities.Logging;

namespace ValriRen.NVR.ONVIF {
	/// <summary>
	/// Service-call exceptions are caught and logged through the inherited _WriteToLog, so callers
	/// of the public methods see failure as a false result or a null output.
	/// </summary>
	public class ONVIFTools : LoggingBase {
		/// <summary>
		/// Property-bag keys holding the credentials; they are read only when a channel is created
		/// with security.
		/// </summary>
		private const string DEVICEKEY_USERNAME = "username";
		private const string DEVICEKEY_PASSWORD = "password";

		/// <summary>
		/// Time value handed to ChannelCreator with each channel. It starts as the local time, is
		/// replaced by the camera's UTC clock whenever a Device channel is created, and is set to a
		/// sentinel by IsReady.
		/// </summary>
		private DateTime _datetime_sync = DateTime.Now;
		/// <summary>
		/// Unknown means no filter: each profile is asked for snapshot, RTSP and HTTP URIs. Any
		/// other value asks only for that scheme.
		/// </summary>
		private DeviceScheme _StreamFilter = DeviceScheme.Unknown;

		public DeviceScheme StreamFilter { 
			get { return _StreamFilter; }
			set { _StreamFilter = value; }
		}

		/// <summary>
		/// Makes up to two attempts, first unsecured and then with credentials. The values go into
		/// the property bag only when one attempt succeeds, so a failed call leaves earlier values
		/// in place.
		/// </summary>
		public bool GetDeviceInformation(CaptureDevice device) {
			this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Getting device information.");

			bool success = false;
			string model = string.Empty;
			string version = string.Empty;
			string serial = string.Empty;
			string hardware = string.Empty;
			string manufacturer = string.Empty;

			// _CreateDeviceChannel returns null rather than throwing when the channel can't be
			// built, so both null and an exception lead to the secured retry.
			Device device_channel = this._CreateDeviceChannel(device, false);
			if (device_channel != null) {
				try {
					manufacturer = device_channel.GetDeviceInformation(out model, out version, out serial, out hardware);
					success = true;
				} catch (Exception ex) {
					success = false;
					this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceInformation without security failed, " + ex.Message);
				}
			}

			// Reached when the unsecured channel was null or its call threw; the secured channel
			// replaces it.
			if (!success) {
				device_channel = this._CreateDeviceChannel(device, true);
				if (device_channel != null) {
					try {
						DiscoveryMode dm = device_channel.GetDiscoveryMode();

						manufacturer = device_channel.GetDeviceInformation(out model, out version, out serial, out hardware);
						success = true;
					} catch (Exception ex) {
						success = false;
						this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceInformation with security failed, " + ex.Message);
					}
				}
			}

			// The firmware version comes back in the "version" out parameter and is stored under
			// "firmware".
			if (success) {
				device.Properties.Set("manufacturer", manufacturer);
				device.Properties.Set("model", model);
				device.Properties.Set("firmware", version);
				device.Properties.Set("serialnumber", serial);
				device.Properties.Set("hardwareid", hardware);
				success = true;
				this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + string.Format(", Device information, model: {0}, firmware: {1}, serialnumber: {2}, hardwareid: {3}", model, version, serial, hardware));
			}

			return (success);
		}

		/// <summary>
		/// Asks for all capability categories and turns the non-null ones into a list of service
		/// names. It follows the same unsecured-then-secured order as GetDeviceInformation.
		/// </summary>
		public bool GetDeviceCapabilities(CaptureDevice device) {
			this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Getting the device capabilities/services.");

			bool return_value = false;
			Device device_channel;

			device_channel = this._CreateDeviceChannel(device, false);
            if (device_channel == null)
                this._CreateDeviceChannel(device, true);

            Capabilities system_capabilities = null;

			try {
				if (device_channel != null) {
					system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.All);
					return_value = (system_capabilities != null);
				}
            } catch (Exception ex) {
                return_value = false;
                this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceCapabilities without failed, " + ex.Message);
            }

            // The secured attempt runs whenever the first pass produced no capabilities, including
            // when _GetDeviceCapabilities swallowed an exception and returned null.
            if (!return_value) {
				device_channel = this._CreateDeviceChannel(device, true);
				try {
					if (device_channel != null) {	
						system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.All);
						return_value = (system_capabilities != null);
					}
				} catch (Exception ex) {
					return_value = false;
					this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceCapabilities with failed, " + ex.Message);
				}
			}

			// Names are added in a fixed order. A camera with Device, Media and PTZ capabilities
			// gives ["device", "media", "ptz"], logged as "device media ptz ". The names match
			// those that GetDeviceMediaStreams and GetDevicePTZ pass to HasCapability.
			if (return_value) {
				List<string> services = new List<string>();
				if (system_capabilities.Analytics != null)
					services.Add("analytics");
				if (system_capabilities.Device != null)
					services.Add("device");
                if (system_capabilities.Events != null)
                    services.Add("events");
                if (system_capabilities.Extension != null)
					services.Add("extension");
                if (system_capabilities.Imaging != null)
                    services.Add("imaging");
                if (system_capabilities.Media != null)
					services.Add("media");
				if (system_capabilities.PTZ != null)
					services.Add("ptz");

				// Stored as a List<string> under "services", replacing any earlier list.
				device.Properties.Set("services", services);
				string out_services = string.Empty;
				foreach (string svc in services) {
					out_services += svc + " ";
				}
				this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", The device capabilities : " + out_services);
				return_value = true;
			}

			return (return_value);
		}

		/// <summary>
		/// Convenience overload for callers that need neither the device channel nor the profile;
		/// both out values are discarded.
		/// </summary>
		public bool GetDeviceMediaStreams(CaptureDevice device) {
			Device device_channel = null;
			Profile ptz_profile = null;
			return (GetDeviceMediaStreams(device, out device_channel, out ptz_profile));
		}

		/// <summary>
		/// Requires the "media" capability, normally recorded by GetDeviceCapabilities. It then
		/// finds the media service address, fetches the media profiles, and adds one
		/// DeviceMediaStream per profile and scheme that yields a URI. The device_channel out value
		/// is the last channel created, which is the secured one whenever the fallback ran.
		/// </summary>
		public bool GetDeviceMediaStreams(CaptureDevice device, out Device device_channel, out Profile ptz_profile) {
			device_channel = null;
			ptz_profile = null;
			this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

			// Without a prior "media" entry nothing is contacted and the method returns false.
			bool return_value = device.HasCapability("media");
			if (return_value) {
				MediaCapabilities media_capabilities = null;

				device_channel = this._CreateDeviceChannel(device, false);
				return_value = (device_channel != null);
				if (return_value) {
					Capabilities system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.Media);
					if (system_capabilities != null) {
						media_capabilities = system_capabilities.Media;
					} else
						this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
				}

				// Only a non-null Media section counts as success here; a response without media
				// capabilities also triggers the secured attempt.
				return_value = (media_capabilities != null);
				if (!return_value) {
					device_channel = this._CreateDeviceChannel(device, true);
					return_value = (device_channel != null);
					if (return_value) {
						Capabilities system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.Media);
						if (system_capabilities != null) {
							media_capabilities = system_capabilities.Media;
						} else
							this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, with security)");
					}
					return_value = (media_capabilities != null);
				}

				// The media service address must be stored before _CreateDeviceMediaChannel runs,
				// because _CreateChannel<Media> reads "media_service" as its endpoint.
				if (return_value) {
					this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Device media service uri : " + media_capabilities.XAddr);
					device.Properties.Set("media_service", media_capabilities.XAddr);

					Media media_channel = null;
					bool tried_security = false;
					GetProfilesResponse profile_resp = null;
					// At most two passes. The first pass creates an unsecured media channel
					// because return_value is true on entry. If that channel is null or
					// GetProfiles throws, return_value becomes false, and the second pass sets
					// tried_security and retries with credentials. A GetProfiles success also sets
					// tried_security and ends the loop, with return_value true.
					while (tried_security == false) {
						if (return_value == false) tried_security = true;
						media_channel = this._CreateDeviceMediaChannel(device, tried_security);
						return_value = (media_channel != null);
						if (return_value) {
							try {
								GetProfilesRequest profile_request = new GetProfilesRequest();
								profile_resp = media_channel.GetProfiles(profile_request);
								tried_security = true;
							} catch (Exception ex) {
								this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
								return_value = false;
							}
						}
					}

					// An exception while walking the profiles stops the remaining profiles but
					// leaves return_value true, so streams added before the failure stay in place.
					if (return_value) {
						try {
							for (int i=0; i<profile_resp.Profiles.Length; i++) {
								Profile profile = profile_resp.Profiles[i];

								// Assigned for every profile, so after the loop ptz_profile holds
								// the last profile in the response.
								ptz_profile = profile;
								this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Found PTZ Profile");

								DeviceMediaStream media_stream = null;

								// With the filter at Unknown, two profiles that both answer all
								// three requests add six streams.
								if (this._StreamFilter == DeviceScheme.Unknown) {
									media_stream = this._GetMediaStream(media_channel, profile, DeviceScheme.SNAPSHOT);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
									media_stream = this._GetMediaStream(media_channel, profile, DeviceScheme.RTSP);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
									media_stream = this._GetMediaStream(media_channel, profile, DeviceScheme.HTTP);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
								} else {
									media_stream = this._GetMediaStream(media_channel, profile, this._StreamFilter);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
								}
							}
						} catch (Exception ex) {
							this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media streams from profile, " + ex.Message);
						}
					}
				}
			} else
				this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Device property bag does not contain 'media' capability.");

			return (return_value);
		}

		/// <summary>
		/// Repeats GetDeviceMediaStreams up to the profile fetch, but returns the media channel and
		/// a copy of the profile array instead of building streams. profiles stays an empty array
		/// unless profiles were fetched.
		/// </summary>
		public bool GetDeviceChannel(CaptureDevice device, out Device device_channel, out Media media_channel, out Profile[] profiles) {
			device_channel = null;
			// An empty array rather than null, so callers can read Length without a null check.
			profiles = new Profile[0];
			media_channel = null;
			this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

			bool return_value = device.HasCapability("media");
			if (return_value) {
				MediaCapabilities media_capabilities = null;

				device_channel = this._CreateDeviceChannel(device, false);
				return_value = (device_channel != null);
				if (return_value) {
					Capabilities system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.Media);
					if (system_capabilities != null) {
						media_capabilities = system_capabilities.Media;
					} else
						this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
				}

				return_value = (media_capabilities != null);
				if (!return_value) {
					device_channel = this._CreateDeviceChannel(device, true);
					return_value = (device_channel != null);
					if (return_value) {
						Capabilities system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.Media);
						if (system_capabilities != null) {
							media_capabilities = system_capabilities.Media;
						} else
							this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, with security)");
					}
					return_value = (media_capabilities != null);
				}

				if (return_value) {
					this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Device media service uri : " + media_capabilities.XAddr);
					device.Properties.Set("media_service", media_capabilities.XAddr);

					// Same two-pass loop as in GetDeviceMediaStreams: unsecured first, then with
					// credentials if the channel is null or GetProfiles throws.
					bool tried_security = false;
					GetProfilesResponse profile_resp = null;
					while (tried_security == false) {
						if (return_value == false) tried_security = true;
						media_channel = this._CreateDeviceMediaChannel(device, tried_security);
						return_value = (media_channel != null);
						if (return_value) {
							try {
								GetProfilesRequest profile_request = new GetProfilesRequest();
								profile_resp = media_channel.GetProfiles(profile_request);
								tried_security = true;
							} catch (Exception ex) {
								this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
								return_value = false;
							}
						}
					}

					if (return_value) {
						// A response with zero profiles still returns true, with profiles left
						// empty.
						if (profile_resp.Profiles.Length > 0) {
							profiles = profile_resp.Profiles.ToArray();
						}
					}
				}
			}

			return (return_value);
		}

		/// <summary>
		/// Thin wrapper around one media call. A profile without a VideoEncoderConfiguration throws
		/// inside the try, so the result is false and options stays null.
		/// </summary>
		public bool GetVideoEncodingConfigurations(Media media_channel, Profile profile, out VideoEncoderConfigurationOptions options) {
			bool return_value = false;
			options = null;

			try {
				options = media_channel.GetVideoEncoderConfigurationOptions(profile.VideoEncoderConfiguration.token, profile.token);
				return_value = true;
			} catch (Exception ex) {
				this._WriteToLog(LogActivityType.Error, "Failed to get media video encoder configuration options, " + ex.Message);
			}

			return (return_value);
		}

		/// <summary>
		/// Lowers the profile's frame-rate limit to 5 and its resolution to 1280×720 on the local
		/// configuration object, then sends that object to the camera. In ONVIF the second argument
		/// of SetVideoEncoderConfiguration is ForcePersistence. Nothing here catches exceptions, so
		/// service faults reach the caller.
		/// </summary>
		private void _GetVideoConfig(Media media_channel, Profile profile) {
			if (profile.VideoEncoderConfiguration != null) {
				VideoEncoding original_encoding = profile.VideoEncoderConfiguration.Encoding;

				// Assumes RateControl and Resolution are present whenever
				// VideoEncoderConfiguration is; a null sub-object throws.
				profile.VideoEncoderConfiguration.RateControl.FrameRateLimit = 5;
				GetVideoEncoderConfigurationsRequest vecr = new GetVideoEncoderConfigurationsRequest();
				GetVideoEncoderConfigurationsResponse veces = media_channel.GetVideoEncoderConfigurations(vecr);
				VideoEncoderConfigurationOptions vech = media_channel.GetVideoEncoderConfigurationOptions(profile.VideoEncoderConfiguration.token, profile.token);

                profile.VideoEncoderConfiguration.Resolution.Height = 720;
                profile.VideoEncoderConfiguration.Resolution.Width = 1280;
                media_channel.SetVideoEncoderConfiguration(profile.VideoEncoderConfiguration, true);
            }
		}

		/// <summary>
		/// Variant of GetDeviceMediaStreams that picks as PTZ profile only a profile carrying a
		/// PTZConfiguration, and that also records the PTZ service address.
		/// </summary>
		public bool TESTGetDeviceMediaStreams(CaptureDevice device, out Device device_channel, out Profile ptz_profile) {
			device_channel = null;
			ptz_profile = null;
			this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

			bool return_value = device.HasCapability("media");
			if (return_value) {
				MediaCapabilities media_capabilities = null;
				PTZCapabilities ptz_capabilities = null;

				device_channel = this._CreateDeviceChannel(device, false);
				return_value = (device_channel != null);
				if (return_value) {
					Capabilities system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.Media);
					if (system_capabilities != null) {
						media_capabilities = system_capabilities.Media;
					} else
						this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
				}

				return_value = (media_capabilities != null);
				if (!return_value) {
					device_channel = this._CreateDeviceChannel(device, true);
					return_value = (device_channel != null);
					if (return_value) {
						Capabilities system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.Media);
						if (system_capabilities != null) {
							media_capabilities = system_capabilities.Media;
						} else
							this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, with security)");

						// PTZ capabilities are requested only on this secured fallback path. When
						// the unsecured media lookup succeeds, ptz_capabilities stays null and
						// "ptz_service" is not written.
						system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.PTZ);
						if (system_capabilities != null)
							ptz_capabilities = system_capabilities.PTZ;
					}
					return_value = (media_capabilities != null);
				}

				if (return_value) {
					this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Device media service uri : " + media_capabilities.XAddr);
					// Writes "ptz_service", which _CreateDevicePTZChannel reads as its endpoint.
					if (ptz_capabilities != null)
						device.Properties.Set("ptz_service", ptz_capabilities.XAddr);
					device.Properties.Set("media_service", media_capabilities.XAddr);

					Media media_channel = null;
					bool tried_security = false;
					GetProfilesResponse profile_resp = null;
					while (tried_security == false) {
						if (return_value == false) tried_security = true;
						media_channel = this._CreateDeviceMediaChannel(device, tried_security);
						return_value = (media_channel != null);
						if (return_value) {
							try {
								GetProfilesRequest profile_request = new GetProfilesRequest();
								profile_resp = media_channel.GetProfiles(profile_request);
								tried_security = true;
							} catch (Exception ex) {
								this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
								return_value = false;
							}
						}
					}

					if (return_value) {
						try {
							for (int i = 0; i < profile_resp.Profiles.Length; i++) {
								Profile profile = profile_resp.Profiles[i];

								// Later matches overwrite earlier ones, so the last profile that
								// has a PTZConfiguration wins, and ptz_profile stays null if none
								// does.
								if (profile.PTZConfiguration != null) {
									ptz_profile = profile;
									this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Found PTZ Profile");
								}

								DeviceMediaStream media_stream = null;

								if (this._StreamFilter == DeviceScheme.Unknown) {
									media_stream = this._GetMediaStream(media_channel, profile, DeviceScheme.SNAPSHOT);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
									media_stream = this._GetMediaStream(media_channel, profile, DeviceScheme.RTSP);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
									media_stream = this._GetMediaStream(media_channel, profile, DeviceScheme.HTTP);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
								} else {
									media_stream = this._GetMediaStream(media_channel, profile, this._StreamFilter);
									if (media_stream != null) {
										device.MediaStreams.Add(media_stream);
										this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + media_stream.Scheme.ToString() + " : " + media_stream.ToString());
									}
								}
							}
						} catch (Exception ex) {
							this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media streams from profile, " + ex.Message);
						}
					}
				}
			} else
				this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Device property bag does not contain 'media' capability.");

			return (return_value);
		}

		/// <summary>
		/// Needs the "ptz" capability and an existing device channel, for example the one returned
		/// by GetDeviceMediaStreams. It finds the PTZ service address, opens a PTZ channel, and
		/// fetches configuration options for the profile's PTZ configuration. Because profile is
		/// passed by ref, a configuration fetched from the camera is attached to the caller's
		/// profile object.
		/// </summary>
		public bool GetDevicePTZ(CaptureDevice device, Device device_channel, ref Profile profile, out PTZ ptz_channel, out PTZConfigurationOptions options) {
			ptz_channel = null;
			options = null;
			this._WriteToLog(LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

			bool return_value = device.HasCapability("ptz");
			if (return_value) {
				PTZCapabilities ptz_capabilities = null;

				// No channel is created here; a null device_channel makes the method return false.
				return_value = (device_channel != null);
				if (return_value) {
					Capabilities system_capabilities = this._GetDeviceCapabilities(device_channel, CapabilityCategory.PTZ);
					if (system_capabilities != null)
						ptz_capabilities = system_capabilities.PTZ;
					else
						this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
				}

				return_value = (ptz_capabilities != null);
				if (return_value) {
					// This must be set before _CreateDevicePTZChannel below, which takes its
					// address from this property.
					device.Properties.Set("ptz_service", ptz_capabilities.XAddr);

					bool tried_security = false;

					// Each pass requests a channel with credentials. A null channel or a thrown
					// call on the first pass leads to one more pass, after which tried_security
					// ends the loop.
					while (tried_security == false) {
						if (return_value == false) tried_security = true;
						ptz_channel = this._CreateDevicePTZChannel(device, true);
						return_value = (ptz_channel != null);
						if (return_value) {
							try {
								// When the profile has no PTZ configuration, the first one the PTZ
								// service lists is attached to it and used for the options
								// request.
								if (profile.PTZConfiguration == null) {
									GetConfigurationsRequest configrequest = new GetConfigurationsRequest();
									GetConfigurationsResponse configresponse = ptz_channel.GetConfigurations(configrequest);
									// If the camera lists no configurations, options stays null
									// but the pass still counts as success, so the method returns
									// true.
									if (configresponse.PTZConfiguration.Count() > 0) {
										profile.PTZConfiguration = configresponse.PTZConfiguration[0];
										options = ptz_channel.GetConfigurationOptions(configresponse.PTZConfiguration[0].token);
									}
								} else {
									options = ptz_channel.GetConfigurationOptions(profile.PTZConfiguration.token);
								}

								tried_security = true;
							} catch (Exception ex) {
								this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
								return_value = false;
							}
						}
					}
				}
			} else
				this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Device property bag does not contain 'media' capability.");
			
			return (return_value);
		}

		/// <summary>
		/// Asks the media service for one URI of the given scheme for a profile and wraps it in a
		/// DeviceMediaStream. Returns null when the call throws or the scheme is none of SNAPSHOT,
		/// RTSP or HTTP.
		/// </summary>
		private DeviceMediaStream _GetMediaStream(Media media_channel, Profile profile, DeviceScheme scheme) {
			this._WriteToLog(LogActivityType.DebugData, profile.token + ", _GetMediaStream starting, " + scheme.ToString());
			DeviceMediaStream return_value = null;

			try {
				MediaUri uri = null;

				// These are independent ifs on distinct values, so at most one request is made.
				// Both streaming schemes ask for RTP unicast and differ only in transport
				// protocol.
				if (scheme == DeviceScheme.SNAPSHOT) {
					uri = media_channel.GetSnapshotUri(profile.token);
				}
				if (scheme == DeviceScheme.RTSP) {
					StreamSetup setup = new StreamSetup() {
						Stream = WebServices.StreamType.RTPUnicast,
						Transport = new Transport() {
							Protocol = WebServices.TransportProtocol.RTSP
						}
					};
					uri = media_channel.GetStreamUri(setup, profile.token);
				}
				if (scheme == DeviceScheme.HTTP) {
					StreamSetup setup = new StreamSetup() {
						Stream = WebServices.StreamType.RTPUnicast,
						Transport = new Transport() {
							Protocol = WebServices.TransportProtocol.HTTP
						}
					};
					uri = media_channel.GetStreamUri(setup, profile.token);
				}
				// new Uri throws on a malformed address, and the catch turns that into a null
				// result.
				if (uri != null) {
					return_value = new DeviceMediaStream();
					// The ID is the scheme name plus the first four characters of a new GUID, for
					// example "RTSP" + "3f9a" gives "RTSP3f9a". Four hex characters can repeat
					// across streams.
					return_value.ID = scheme.ToString() + Guid.NewGuid().ToString().Substring(0, 4);
					return_value.MediaStream = new Uri(uri.Uri);
					return_value.Scheme = scheme;
				}
			} catch (Exception ex) {
				this._WriteToLog(LogActivityType.Error, profile.token + ", " + scheme.ToString() + ", _GetMediaStream failed, " + ex.Message);
				return_value = null;
			}

			// Encoding and resolution are best effort: if the profile lacks encoder details, the
			// exception is logged and the stream is still returned without them.
			if (return_value != null) {
				this._WriteToLog(LogActivityType.Information, profile.token + ", _GetMediaStream extra info, " + scheme.ToString());
				try {
					return_value.Encoding = profile.VideoEncoderConfiguration.Encoding.ToString();
					return_value.Resolution = new Size(profile.VideoEncoderConfiguration.Resolution.Width,
						profile.VideoEncoderConfiguration.Resolution.Height);
				} catch (Exception ex) {
					this._WriteToLog(LogActivityType.Error, profile.token + ", " + scheme.ToString() + ", _GetMediaStream extra info failed, " + ex.Message);
				}
			}

			return (return_value);
		}

		/// <summary>
		/// Requests a single capability category. Any exception is logged and returned as null,
		/// which callers treat the same as a missing capability.
		/// </summary>
		private Capabilities _GetDeviceCapabilities(Device device_channel, CapabilityCategory capability_category) {
			Capabilities return_value = null;

			try {
				// The response object built on the next line is replaced by the service result;
				// only resp.Capabilities is used.
				GetCapabilitiesRequest req = new GetCapabilitiesRequest(new CapabilityCategory[] { capability_category });
				GetCapabilitiesResponse resp = new GetCapabilitiesResponse();
				resp = device_channel.GetCapabilities(req);
				return_value = resp.Capabilities;
			} catch (Exception ex) {
				this._WriteToLog(LogActivityType.Error, "_GetDeviceCapabilities failed, " + ex.Message);
			}

			return (return_value);
		}

		/// <summary>
		/// Reads the camera's UTC clock. Returns null when the call fails or the reported fields
		/// can't form a valid DateTime, so callers must supply a fallback.
		/// </summary>
		private DateTime? _GetDeviceTime(Device device_channel) {
			this._WriteToLog(LogActivityType.DebugData, "Time Syncing, Getting device time.");

			DateTime? device_utc_time = null;
			try {
				SystemDateTime date = device_channel.GetSystemDateAndTime();
				this._WriteToLog(LogActivityType.DebugData, "_GetDeviceTime", string.Format("Camera UTC Time: {0}:{1}:{2}\n",
					date.UTCDateTime.Time.Hour, date.UTCDateTime.Time.Minute, date.UTCDateTime.Time.Second));
				// Built from the UTCDateTime part of the reply with Kind set to Utc; out-of-range
				// fields make the constructor throw, which ends in the catch.
				device_utc_time = new DateTime(date.UTCDateTime.Date.Year, date.UTCDateTime.Date.Month, date.UTCDateTime.Date.Day, date.UTCDateTime.Time.Hour,
					date.UTCDateTime.Time.Minute, date.UTCDateTime.Time.Second, DateTimeKind.Utc);

				this._WriteToLog(LogActivityType.DebugData, "_GetDeviceTime", "Time Syncing successful.");
			} catch (Exception ex) {
				this._WriteToLog(LogActivityType.Error, "_GetDeviceTime", "Time Syncing failure, " + ex.Message);
				device_utc_time = null;
			}

			return (device_utc_time);
		}

		/// <summary>
		/// Device-service channel. Going through _CreateChannel&lt;Device&gt; also triggers the
		/// clock read and recreates the channel with the camera time.
		/// </summary>
		public Device _CreateDeviceChannel(CaptureDevice device, bool security) {
			this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device channel.");
			return (this._CreateChannel<Device>(device, security));
		}

		/// <summary>
		/// Path segment used after "onvif/" in place of "device_service". It is set only around the
		/// imaging call and cleared afterwards; a non-empty value also skips the stored ONVIF_URI
		/// override.
		/// </summary>
		private string _capability = string.Empty;
		/// <summary>
		/// Builds the binding and endpoint for service type T and asks ChannelCreator for a
		/// channel, returning default(T) on failure. For Device channels it then reads the camera
		/// clock, stores it in _datetime_sync, and builds the channel again with that time.
		/// </summary>
		public T _CreateChannel<T>(CaptureDevice device, bool security) {
			T return_value = default(T);

			this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating connection device channel.");
			Binding binding = null;
			UriBuilder ub = null;
			try {
                ub = new UriBuilder("http", device.DeviceURI.Host, 80, "onvif/" + (!string.IsNullOrEmpty(_capability) ? _capability : "device_service"));
                if (string.IsNullOrEmpty(_capability)) {
                    // A device service address stored in the property bag replaces the default
                    // built above.
                    string device_service_uri = device.Properties.Get<string>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.ONVIF_URI, string.Empty);
                    if (!string.IsNullOrWhiteSpace(device_service_uri))
                        ub = new UriBuilder(device_service_uri);
                }

				// If building the URI or binding throws, binding stays null and no channel is
				// attempted.
				BindingCreator bindingcreator = new BindingCreator();
				binding = bindingcreator._CreateBinding(security);
			} catch (Exception ex) {
				this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to create binding, " + ex.Message);
			}

			if (binding != null) {
				// Media channels go to the stored "media_service" address; an empty string is
				// passed if GetDeviceMediaStreams or GetDeviceChannel has not stored one.
				string media_service = typeof(T) == typeof(Media) ? device.Properties.Get<string>("media_service", string.Empty) : ub.Uri.ToString();
				// Credentials are sent only for a secured channel; unsecured channels get empty
				// strings.
				string username = security ? device.Properties.Get<string>(DEVICEKEY_USERNAME, string.Empty) : string.Empty;
				string password = security ? device.Properties.Get<string>(DEVICEKEY_PASSWORD, string.Empty) : string.Empty;

				try {
					ChannelCreator channelcreator = new ChannelCreator();
					return_value = channelcreator._GetChannel<T>(binding, media_service, username, password, _datetime_sync);
					this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Successfully created channel.");
				} catch (Exception ex) {
					this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Channel creation failure, " + ex.Message);
					this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", most likely reasons : 1. Invalid user/pass, 2. Invalid URI, 3. No network connection, 4. Time not synced with device");
				}

                // check for time sync
                if (return_value != null && return_value is Device) {
					// Only Device channels can answer GetSystemDateAndTime, so the time read and
					// rebuild happen only for T = Device.
					DateTime? utc_device_time = this._GetDeviceTime((return_value as Device));
                    // Falls back to the local DateTime.Now when the camera clock can't be read, so
                    // _datetime_sync is always replaced once a Device channel exists.
                    if (!utc_device_time.HasValue)
                        utc_device_time = DateTime.Now;

                    try {
						// Shared with every later channel on this instance, including PTZ
						// channels, which do no time read of their own.
						_datetime_sync = utc_device_time.Value;
						ChannelCreator channelcreator = new ChannelCreator();
						return_value = channelcreator._GetChannel<T>(binding, media_service, username, password, _datetime_sync);
					} catch (Exception ex) {
						return_value = default(T);
						this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", 2nd Channel creation failure, " + ex.Message);
					}
				}
            }

			return (return_value);
		}

		/// <summary>
		/// Sets _datetime_sync to a sentinel, then tries to create a device channel unsecured and
		/// then secured. Creating a Device channel always overwrites the sentinel, so the result is
		/// true when either attempt produced a channel.
		/// </summary>
		public bool IsReady(CaptureDevice device, bool attempt_security) {
			_datetime_sync = new DateTime(1900, 1, 1);

			Device device_channel = this._CreateDeviceChannel(device, false);
			if (device_channel == null)
				device_channel = this._CreateDeviceChannel(device, true);

			// True when any of year, month or day differs from the sentinel set at the start.
			return (((_datetime_sync.Date.Year != 1900) || (_datetime_sync.Month != 1)) || (_datetime_sync.Date.Day != 1));
		}

		/// <summary>
		/// The endpoint comes from "media_service", so this returns a channel to the right address
		/// only after a media-capability lookup has stored it.
		/// </summary>
		public Media _CreateDeviceMediaChannel(CaptureDevice device, bool security) {
			this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device MEDIA channel.");
			return (this._CreateChannel<Media>(device, security));
		}

		/// <summary>
		/// Points _CreateChannel at the "onvif/Imaging" path for this one call.
		/// </summary>
		public ImagingPort _CreateImagingChannel(CaptureDevice device, bool security) {
            this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device IMAGING channel.");
            // Setting the field changes the path for any channel this instance creates until it is
            // cleared.
            _capability = "Imaging";
            ImagingPort ch = this._CreateChannel<ImagingPort>(device, security);
            // Cleared afterwards so later Device channels go back to "device_service" and the
            // ONVIF_URI override.
            _capability = string.Empty;
			return (ch);
		}

		/// <summary>
		/// Builds the PTZ channel directly instead of through _CreateChannel, so there is no clock
		/// read or rebuild; it reuses whatever _datetime_sync already holds.
		/// </summary>
		private PTZ _CreateDevicePTZChannel(CaptureDevice device, bool security) {
			PTZ return_value = null;

			this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device ptz channel.");
			try {
				Binding binding = new BindingCreator()._CreateBinding(security);

				// Always passes the stored username and password, whatever the security flag. The
				// address is the "ptz_service" property, which is empty until
				// TESTGetDeviceMediaStreams or GetDevicePTZ has stored it.
				return_value = new ChannelCreator()._GetChannel<PTZ>(binding, device.Properties.Get<string>("ptz_service", string.Empty),
					device.Properties.Get<string>(DEVICEKEY_USERNAME, string.Empty), device.Properties.Get<string>(DEVICEKEY_PASSWORD, string.Empty), _datetime_sync);
				this._WriteToLog(LogActivityType.DebugData, device.DeviceURI.ToString() + ", Successfully created device ptz channel.");
			} catch (Exception ex) {
				this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", Device ptz channel creation failure, " + ex.Message);
				this._WriteToLog(LogActivityType.Error, device.DeviceURI.ToString() + ", most likely reasons : 1. Invalid user/pass, 2. Invalid URI, 3. No network connection, 4. Time not synced with device");
			}

			return (return_value);
		}
	}
}
