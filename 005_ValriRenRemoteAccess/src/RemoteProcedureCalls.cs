/*
 * Client-side wrapper for the remote NVR service. Each public method invokes one service operation
 * through the IDataRequest proxy on the shared connection's Client and turns the ServiceResult
 * into a plain return value. When a call fails, the method falls back to a default such as an
 * empty collection, zero, null or an empty string. Many operations run inside an
 * AsyncProgressDialog owned by the stored window: the public method packs its arguments into a
 * state object, a private worker or inline delegate makes the call and writes its output back, and
 * the public method reads that output once the dialog returns. Several methods test the owner
 * window for null and call the service directly when there is none. Device lists, device templates
 * and image-layout data cross the wire as byte arrays converted by the Serialize helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using System.Xml.XPath;


using ValriRen.NVR;
using LogReader = ValriRen.NVR.LogReader;
using ValriRen.NVR.Networking;
using static ValriRen.NVR.Networking.Monitor;
using ValriRen.NVR.UI;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;

using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.DeviceDiscovery.PTZCommands;
using PTZCommands = ValriRen.NVR.DeviceDiscovery.PTZCommands;

using ValriRen.NVR.UI.ProgressUI;

using ValriRen.Utilities.XML.Binary;

using Microsoft.Win32;
using System.ServiceModel;
using ValriRen.WCF.Utilities;

namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Keeps one owner window and one connection. Every method reaches the server through
    /// _connection.Client, and the speed list is the only other instance state.
    /// </summary>
    public class RemoteProcedureCalls
    {
        #region Private Data Members

        /// <summary>
        /// Three-entry speed list read by the speed getters: GetMinimumSpeed reads entry 0,
        /// GetMaximumSpeed entry 1 and GetDefaultSpeed entry 2. While it is null, those getters ask
        /// the server for the list on each call.
        /// </summary>
        private List<int> MinMaxDefaultSpeed = null;

        /// <summary>
        /// Connection whose Client performs every remote call. It is set once in the constructor,
        /// which also builds the client if the connection has none.
        /// </summary>
        private ConnectionInformation _connection = null;

        /// <summary>
        /// Window that owns the progress dialogs. Methods that test it for null skip the dialog and
        /// call the service directly when it is absent.
        /// </summary>
        private Window _owner_window = null;

        #endregion    

        /// <summary>
        /// The device and preset number go into a string-keyed dictionary because the dialog hands
        /// a single state object to the worker. The dialog's boolean outcome is not passed back to
        /// the caller.
        /// </summary>
        public void DeletePreset(CaptureDevice device, int preset_number)
        {
            Dictionary<string, object> _args = new Dictionary<string, object>();
            _args["device"] = device;
            _args["preset_number"] = preset_number;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncDeletePreset, _args);
        }    
    
        /// <summary>
        /// Runs as the dialog callback. It unpacks the state by the keys DeletePreset wrote, posts
        /// a status line, makes the call and posts "Connection Failed" on failure. The returned
        /// success flag becomes the dialog's result.
        /// </summary>
        private bool _AsyncDeletePreset(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;
            CaptureDevice device = (CaptureDevice)state_dict["device"];
            int preset_number = (int)state_dict["preset_number"];

            async_cb("Deleting preset # " + preset_number.ToString());

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZDeletePreset(device.ID, preset_number);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Ends the device's PTZ session under a progress dialog. As with DeletePreset, the caller
        /// gets no indication of whether the call succeeded.
        /// </summary>
        public void EndSession(CaptureDevice device)
        {
            Dictionary<string, object> _args = new Dictionary<string, object>();
            _args["device"] = device;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncEndSession, _args);
        }

        /// <summary>
        /// Worker for EndSession. It reads only the "device" key, so the key name must match the
        /// one EndSession writes.
        /// </summary>
        private bool _AsyncEndSession(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;
            CaptureDevice device = (CaptureDevice)state_dict["device"];

            async_cb("Ending PTZ Session");

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZEndSession(device.ID);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Sends a continuous focus command straight to the server, with no dialog. The
        /// ServiceResult is kept in a local but not inspected, so a failed call is silent to the
        /// caller.
        /// </summary>
        public void FocusContinous(CaptureDevice device, PTZCommands.PTZDirection focus, int speed)
        {
            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZFocusContinous(device.ID, focus, speed);
            });
        }

        /// <summary>
        /// Returns entry 2 of the min/max/default speed list: from MinMaxDefaultSpeed when it holds
        /// a list, otherwise from a fresh server request. A failed request yields 0, so 0 also
        /// stands for failure.
        /// </summary>
        public int GetDefaultSpeed(CaptureDevice device)
        {
            int speed = 0;

            if (MinMaxDefaultSpeed == null)
            {
                ServiceResult<List<int>> result = _connection.Client.CallProcedure<List<int>>(delegate(IDataRequest service)
                {
                    return service.PTZGetMinMaxDefaultSpeed(device.ID);
                });

                if (result.IsSuccess)
                {
                    // The index selects the value. The list must have at least three entries, or
                    // List indexing throws ArgumentOutOfRangeException.
                    speed = result.ResultData[2];
                }
            }
            else
            {
                speed = MinMaxDefaultSpeed[2];
            }

            return speed;
        }
        
        /// <summary>
        /// Same pattern as GetDefaultSpeed but reads entry 1. For example, if the server answered
        /// [1, 64, 32], this returns 64 and GetDefaultSpeed returns 32.
        /// </summary>
        public int GetMaximumSpeed(CaptureDevice device)
        {
            int speed = 0;

            if (MinMaxDefaultSpeed == null)
            {
                ServiceResult<List<int>> result = _connection.Client.CallProcedure<List<int>>(delegate(IDataRequest service)
                {
                    return service.PTZGetMinMaxDefaultSpeed(device.ID);
                });

                if (result.IsSuccess)
                {
                    speed = result.ResultData[1];
                }
            }
            else
            {
                speed = MinMaxDefaultSpeed[1];
            }

            return speed;
        }
        
        /// <summary>
        /// Same pattern as GetDefaultSpeed but reads entry 0. With the list [1, 64, 32] it returns
        /// 1, and 0 when the request fails.
        /// </summary>
        public int GetMinimumSpeed(CaptureDevice device)
        {
            int speed = 0;

            if (MinMaxDefaultSpeed == null)
            {
                ServiceResult<List<int>> result = _connection.Client.CallProcedure<List<int>>(delegate(IDataRequest service)
                {
                    return service.PTZGetMinMaxDefaultSpeed(device.ID);
                });

                if (result.IsSuccess)
                {
                    speed = result.ResultData[0];
                }
            }
            else
            {
                speed = MinMaxDefaultSpeed[0];
            }

            return speed;
        }

        /// <summary>
        /// Sends the presets the client already knows and gets back a number the server considers
        /// unused. 0 is returned on failure, so callers should treat 0 as "no number obtained".
        /// </summary>
        public int GetFreePresetNumber(CaptureDevice device, Dictionary<int, string> presets)
        {
            int preset_number = 0;

            ServiceResult<int> result = _connection.Client.CallProcedure<int>(delegate(IDataRequest service)
            {
                return service.PTZGetFreePresetNumber(device.ID, presets);
            });

            if (result.IsSuccess)
            {
                preset_number = result.ResultData;
            }

            return preset_number;
        }

        /// <summary>
        /// Fire-and-forget move to a stored preset at the given speed. The call result is not
        /// checked.
        /// </summary>
        public void GotoPreset(CaptureDevice  device, int preset_number, string preset_name, int speed)
        {
            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZGotoPreset(device.ID, preset_number, preset_name, speed);
            });
        }

        /// <summary>
        /// Returns the server's preset table, mapping number to name. On failure the empty
        /// dictionary created here is returned, so a failed call looks the same as a device with no
        /// presets.
        /// </summary>
        public Dictionary<int, string> LoadPresets(CaptureDevice device)
        {
            Dictionary<int, string> presets = new Dictionary<int, string>();

            ServiceResult<Dictionary<int, string>> result = _connection.Client.CallProcedure<Dictionary<int, string>>(delegate(IDataRequest service)
            {
                return service.PTZLoadPresets(device.ID);
            });

            if (result.IsSuccess)
            {
                presets = result.ResultData;
            }

            return presets;
        }
        
        /// <summary>
        /// Continuous pan/tilt command sent directly, with no dialog. Its result is ignored, as for
        /// the focus and zoom commands.
        /// </summary>
        public void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, int speed)
        {
            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZMoveContinous(device.ID, direction, speed);
            });
        }

        /// <summary>
        /// Sends the whole preset table back to the server in one call. The result is not checked.
        /// </summary>
        public void SavePresets(CaptureDevice device, Dictionary<int, string> presets)
        {
            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZSavePresets(device.ID, presets);
            });        
        }
        
        /// <summary>
        /// Stores a named preset on the server and returns the number the server assigned. 0 is
        /// returned when the call fails.
        /// </summary>
        public int SetPreset(CaptureDevice device, string name)
        {
            int preset_number = 0;

            ServiceResult<int> result = _connection.Client.CallProcedure<int>(delegate(IDataRequest service)
            {
                return service.PTZSetPreset(device.ID, name);
            });

            if (result.IsSuccess)
            {
                preset_number = result.ResultData;
            }

            return preset_number;
        }

        /// <summary>
        /// Unlike DeletePreset and EndSession, this returns the dialog's outcome, so the caller
        /// learns whether the session started.
        /// </summary>
        public bool StartSession(CaptureDevice device)
        {
            Dictionary<string, object> _args = new Dictionary<string, object>();
            _args["device"] = device;

            return AsyncProgressDialog.ShowDialog(_owner_window, _AsyncStartSession, _args);
        }

        /// <summary>
        /// The worker's result depends on whether the call completed. The boolean produced by
        /// PTZStartSession sits in the generic result but is not read.
        /// </summary>
        private bool _AsyncStartSession(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;
            CaptureDevice device = (CaptureDevice)state_dict["device"];

            async_cb("Starting PTZ Session");

            ServiceResult result = _connection.Client.CallProcedure<bool>(delegate(IDataRequest service)
            {
                return service.PTZStartSession(device.ID);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Stops any continuous PTZ motion on the device. The call is direct and its result is
        /// unchecked.
        /// </summary>
        public void Stop(CaptureDevice device)
        {
            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZStop(device.ID);
            });
        }

        /// <summary>
        /// Continuous zoom command, sent directly with its result ignored, like MoveContinous.
        /// </summary>
        public void ZoomContinous(CaptureDevice device, PTZCommands.PTZDirection zoom, int speed)
        {
            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.PTZZoomContinous(device.ID, zoom, speed);
            });
        }
           
        #region PTZ Template

        /// <summary>
        /// Fetches a PTZ template by file name. With an owner window the call runs under a progress
        /// dialog, and the anonymous delegate writes into the captured local template. Without one
        /// the call is made directly. Either path returns an empty string when the call fails.
        /// </summary>
        public string PTZGetTemplate(string filename)
        {
            string template = string.Empty;

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window,
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting PTZ Template...");

                        ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
                        {
                            return service.PTZGetTemplate(filename);
                        });

                        if (result.IsSuccess)
                        {
                            template = result.ResultData;
                        }

                        return result.IsSuccess;
                    });

            }
            else
            {
                ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
                {
                    return service.PTZGetTemplate(filename);
                });

                if (result.IsSuccess)
                {
                    template = result.ResultData;
                }
            }

            return template;
        }

        /// <summary>
        /// Saves a template. With a window it returns the dialog's outcome, and without one it
        /// returns whether the call completed. In both paths the boolean the service returns is
        /// left unread.
        /// </summary>
        public bool PTZSetTemplate(string filename, string template)
        {
            bool success = false;

            if (_owner_window != null)
            {
                success = AsyncProgressDialog.ShowDialog(_owner_window,
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Saving PTZ Template...");

                        ServiceResult result = _connection.Client.CallProcedure<bool>(delegate(IDataRequest service)
                        {
                            return service.PTZSetTemplate(filename, template);
                        });

                        return result.IsSuccess;
                    });
            }
            else
            {
                success = _connection.Client.CallProcedure<bool>(delegate(IDataRequest service)
                {
                    return service.PTZSetTemplate(filename, template);
                }).IsSuccess;
            }

            return success;
        }

        #endregion

        #region Available Remote Procedure Calls
      
        /// <summary>
        /// Stores both references. If the connection has no client yet, it builds one with
        /// ClientBuilder and stores it back on the connection, so any later instance over the same
        /// ConnectionInformation reuses that client. A null connection throws at the Client check.
        /// </summary>
        public RemoteProcedureCalls(Window owner_window, ConnectionInformation connection)
        {
            _owner_window = owner_window;
            _connection = connection;

            if (_connection.Client == null)
            {
                _connection.Client = ClientBuilder.Build(_connection, -1);
            }
        }

        /// <summary>
        /// Exposes the window given to the constructor, which may be null.
        /// </summary>
        public Window GetOwnerWindow()
        {
            return _owner_window;
        }

        /// <summary>
        /// Exposes the shared connection, including the client the constructor may have built.
        /// </summary>
        public ConnectionInformation GetConnection()
        {
            return _connection;
        }

        /// <summary>
        /// "maximum" is seeded with 1 and the worker overwrites it only on success. If the server
        /// answers 16, the method returns 16; if the connection fails, it returns 1.
        /// </summary>
        public int GetMaximumSupportedCameras()
        {
            Dictionary<string, object> _args = new Dictionary<string, object>();
            _args["maximum"] = 1;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetMaximumSupportedCameras, _args);

            return (int)_args["maximum"];
        }
 
        /// <summary>
        /// Writes the server's count into the caller's dictionary under "maximum". On failure it
        /// posts "Connection Failed" and leaves the seeded value alone.
        /// </summary>
        private bool _AsyncGetMaximumSupportedCameras(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            async_cb("Getting Maximum Cameras Supported...");

            ServiceResult<int> result = _connection.Client.CallProcedure<int>(delegate(IDataRequest service)
            {
                return service.GetMaximumSupportedCameras();
            });

            if (result.IsSuccess)
            {
                state_dict["maximum"] = result.ResultData;
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Picks a dialog or a direct call depending on whether an owner window exists. The direct
        /// path passes a null callback, which the worker checks for. The worker writes "settings"
        /// in both outcomes, so the cast yields null instead of failing on a missing key.
        /// </summary>
        public ServerGeneralSettings GetServerSettings()
        {
            Dictionary<string, object> _args = new Dictionary<string, object>();

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetServerSettings, _args);
            }
            else
            {
                _AsyncGetServerSettings(_args, null);
            }

            return (ServerGeneralSettings)_args["settings"];
        }

        /// <summary>
        /// Unlike the other workers, this one checks the callback for null before posting status.
        /// That lets GetServerSettings run it without any dialog.
        /// </summary>
        private bool _AsyncGetServerSettings(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            if (async_cb != null)
            {
                async_cb("Getting Server Settings...");
            }

            ServiceResult<ServerGeneralSettings> result = _connection.Client.CallProcedure<ServerGeneralSettings>(delegate(IDataRequest service)
            {
                return service.GetServerSettings();
            });

            // Writing null on failure keeps the key present, which GetServerSettings depends on
            // when it reads it without checking.
            state_dict["settings"] = result.IsSuccess ? result.ResultData : null;

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns the dialog's outcome. The settings object is passed by reference through the
        /// state dictionary to the worker.
        /// </summary>
        public bool SetServerSettings(ServerGeneralSettings settings)
        {
            Dictionary<string, object> _args = new Dictionary<string, object>();
            _args["settings"] = settings;

            return AsyncProgressDialog.ShowDialog(_owner_window, _AsyncSetServerSettings, _args);
        }

        /// <summary>
        /// Reads the settings back out of the state and sends them. This worker posts no failure
        /// message, so only the dialog's own failure handling reports a problem.
        /// </summary>
        private bool _AsyncSetServerSettings(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            async_cb("Setting Server Settings...");

            ServerGeneralSettings settings = (ServerGeneralSettings)state_dict["settings"];

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SetServerSettings(settings);
            });

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns the list of username/password pairs the server keeps. An empty list comes back
        /// when the call fails.
        /// </summary>
        public List<KeyValuePair<string, string>> GetPreviousONVIFUserPass()
        {            
            List<KeyValuePair<string, string>> userpasslist = new List<KeyValuePair<string, string>>();

            ServiceResult<List<KeyValuePair<string, string>>> result = _connection.Client.CallProcedure<List<KeyValuePair<string, string>>>(
                delegate(IDataRequest service)
                {
                    return service.GetPreviousONVIFUserPass();
                });
            
            if (result.IsSuccess)
            {
                userpasslist = result.ResultData;
            }

            return userpasslist;
        }

        /// <summary>
        /// Replaces the server's stored pairs with the given list. The call is direct and its
        /// result is ignored.
        /// </summary>
        public void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> userpasslist)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SetPreviousONVIFUserPass(userpasslist);
            });
        }        

        /// <summary>
        /// Returns the server's active camera numbers, or an empty list when the call fails.
        /// </summary>
        public List<int> GetActiveCameraNumbers()
        {
            List<int> camera_numbers = new List<int>();

            ServiceResult<List<int>> result = _connection.Client.CallProcedure<List<int>>(delegate(IDataRequest service)
            {
                return service.GetActiveCameraNumbers();
            });

            if (result.IsSuccess)
            {
                camera_numbers = result.ResultData;
            }

            return camera_numbers;
        }

        /// <summary>
        /// Maps device to channel from GetActiveDevices, returning an empty dictionary on failure.
        /// GetActiveDevicesEx makes the same call but returns null on failure, which lets callers
        /// tell a failed call from an empty result.
        /// </summary>
        public Dictionary<int, int> GetActiveDevicess()
        {
            Dictionary<int, int> device_channels = new Dictionary<int, int>();

            ServiceResult<Dictionary<int, int>> result = _connection.Client.CallProcedure<Dictionary<int, int>>(delegate(IDataRequest service)
            {
                return service.GetActiveDevices();
            });

            if (result.IsSuccess)
            {
                device_channels = result.ResultData;
            }

            return device_channels;
        }

        /// <summary>
        /// Returns the server's version text, or an empty string when the call fails.
        /// </summary>
        public string GetVersion()
        {
            string version = string.Empty;

            ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
            {
                return service.GetVersion();
            });

            if (result.IsSuccess)
            {
                version = result.ResultData;
            }

            return version;
        }

        /// <summary>
        /// Converts the version text into a number by stripping markers and joining the parts
        /// around "rev". Any exception is swallowed, and 0.0 is returned whenever the text is blank
        /// or does not parse.
        /// </summary>
        public double GetVersionDouble()
        {
            double build = 0.0;

            try
            {
                string version = GetVersion();

                if (!string.IsNullOrWhiteSpace(version))
                {
                    // Every lowercase "b" anywhere in the text is removed, not just a trailing
                    // one. All spaces go too, so "1.2b rev 34" becomes "1.2rev34".
                    version = version.Replace("b", string.Empty);
                    version = version.Replace(" ", string.Empty);

                    // Continuing the example, "1.2rev34" splits into "1.2" and "34". They are
                    // joined as "1.234", which parses to 1.234.
                    string[] items = version.Split(new string[] { "rev" }, StringSplitOptions.RemoveEmptyEntries);

                    // When the split does not give exactly two pieces, version keeps its text.
                    // "2.5" has no "rev" and parses as 2.5. "rev5" or "1rev2rev3" still contain
                    // "rev" after the split, so they fail to parse and the result stays 0.0.
                    if (items.Length == 2)
                    {
                        version = items[0] + items[1];
                    }

                    double output = 0.0;

                    // The invariant culture is used so the dot is always read as the decimal
                    // separator, whatever the machine's settings.
                    if (double.TryParse(version, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out output))
                    {
                        // NumberStyles.AllowThousands lets a comma act as a group separator, so
                        // "1,234" parses as 1234.
                        build = output;
                    }
                }
            }
            catch (Exception)
            {
            }

            return build;
        }

        /// <summary>
        /// Same request as GetActiveDevicess, but the result is null when the call fails rather
        /// than an empty dictionary.
        /// </summary>
        public Dictionary<int, int> GetActiveDevicesEx()
        {
            Dictionary<int, int> device_channels = null;

            ServiceResult<Dictionary<int, int>> result = _connection.Client.CallProcedure<Dictionary<int, int>>(delegate(IDataRequest service)
            {
                return service.GetActiveDevices();
            });

            if (result.IsSuccess)
            {
                device_channels = result.ResultData;
            }

            return device_channels;
        }

        /// <summary>
        /// Passes the hour offset through to the server. false is returned both when the server
        /// says no and when the call fails.
        /// </summary>
        public bool IsRecording(double hours_offset)
        {
            bool is_recording = false;

            ServiceResult<bool> result = _connection.Client.CallProcedure<bool>(delegate(IDataRequest service)
            {
                return service.IsRecording(hours_offset);
            });

            if (result.IsSuccess)
            {
                is_recording = result.ResultData;
            }

            return is_recording;
        }

        /// <summary>
        /// Returns the dates the server lists for the user, or an empty list on failure.
        /// </summary>
        public List<DateTime> GetDates(string username)
        {
            List<DateTime> local_dates = new List<DateTime>();

            ServiceResult<List<DateTime>> result = _connection.Client.CallProcedure<List<DateTime>>(delegate(IDataRequest service)
            {
                return service.GetDates(username);
            });

            if (result.IsSuccess)
            {
                local_dates = result.ResultData;
            }

            return local_dates;
        }

        /// <summary>
        /// Calls the server's GetVideoLoss and returns the camera numbers it reports, or an empty
        /// list on failure.
        /// </summary>
        public List<int> GetVideoLossCameras()
        {
            List<int> camera_numbers = new List<int>();

            ServiceResult<List<int>> result = _connection.Client.CallProcedure<List<int>>(delegate(IDataRequest service)
            {
                return service.GetVideoLoss();
            });

            if (result.IsSuccess)
            {
                camera_numbers = result.ResultData;
            }

            return camera_numbers;
        }

        /// <summary>
        /// Decodes only the first buffer of the returned FrameData into a BitmapImage. null is
        /// returned when the call fails or no buffers came back.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource GetSampleImage(int camera_id, int resolution)
        {
            BitmapImage bs = null;

            ServiceResult<FrameData> result = _connection.Client.CallProcedure<FrameData>(delegate(IDataRequest service)
            {
                return service.GetSampleImage(camera_id, resolution);
            });

            if (result.IsSuccess)
            {
                if (result.ResultData.Data.Count > 0)
                {
                    bs = new BitmapImage();
                    // With BitmapImage, StreamSource must be set between BeginInit and EndInit.
                    // Decoding happens when EndInit is called.
                    bs.BeginInit();
                    bs.StreamSource = new MemoryStream(result.ResultData.Data[0]);
                    bs.EndInit();
                }
            }

            return bs;
        }
        
        /// <summary>
        /// "devices" is present only when the server returned non-empty data, which is why the key
        /// is checked as well as the dialog's outcome. In every other case an empty list is
        /// returned.
        /// </summary>
        public List<CaptureDevice> LoadDevices()
        {
            Dictionary<string, List<CaptureDevice>> state = new Dictionary<string, List<CaptureDevice>>();

            bool success = AsyncProgressDialog.ShowDialog(_owner_window, _AsyncLoadDevices, state);

            List<CaptureDevice> devices = new List<CaptureDevice>();

            if (success && state.ContainsKey("devices"))
            {
                devices = state["devices"];
            }

            return devices;
        }

        /// <summary>
        /// A successful call with an empty byte array counts as success but adds no key. Non-empty
        /// data is turned back into a list with Serialize.FromArray.
        /// </summary>
        private bool _AsyncLoadDevices(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, List<CaptureDevice>> state_dict = (Dictionary<string, List<CaptureDevice>>)state;

            async_cb("Getting Device Settings...");

            ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(delegate(IDataRequest service)
            {
                return service.LoadDevices();
            });

            if (result.IsSuccess)
            {
                if (result.ResultData.Length > 0)
                {
                    Serialize serializer = new Serialize();

                    state_dict["devices"] = (List<CaptureDevice>)serializer.FromArray(result.ResultData);
                }
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Same request and decoding as _AsyncLoadDevices, but made directly with no dialog and no
        /// use of the owner window. An empty list is returned on failure or empty data.
        /// </summary>
        public List<CaptureDevice> LoadDevicesNoProgressUI()
        {
            List<CaptureDevice> devices = new List<CaptureDevice>();

            ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(delegate(IDataRequest service)
            {
                return service.LoadDevices();
            });

            if (result.IsSuccess)
            {
                if (result.ResultData.Length > 0)
                {
                    Serialize serializer = new Serialize();

                    devices = (List<CaptureDevice>)serializer.FromArray(result.ResultData);

                }
            }

            return devices;
        }

        /// <summary>
        /// Hands the list to the worker through a dictionary. The dialog's outcome is not returned
        /// to the caller.
        /// </summary>
        public void SaveDevices(List<CaptureDevice> devices)
        {
            Dictionary<string, List<CaptureDevice>> state = new Dictionary<string, List<CaptureDevice>>();
            state["devices"] = devices;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncSaveDevices, state);
        }

        /// <summary>
        /// The list is serialized inside the callback before the call is made, so any serialization
        /// error arises inside the dialog callback, not in SaveDevices.
        /// </summary>
        private bool _AsyncSaveDevices(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, List<CaptureDevice>> state_dict = (Dictionary<string, List<CaptureDevice>>)state;

            async_cb("Saving Device Settings...");

            Serialize serializer = new Serialize();
            byte[] data = serializer.ToArray(state_dict["devices"]);

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SaveDevices(data);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// The dictionary returned is the same one the worker fills through the state argument. On
        /// failure it stays empty.
        /// </summary>
        public Dictionary<string, CaptureDevice> GetQuickSetupTemplates()
        {
            Dictionary<string, CaptureDevice> result = new Dictionary<string, CaptureDevice>();

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetQuickSetupTemplates, result);

            return result;
        }

        /// <summary>
        /// Each template arrives as a serialized CaptureDevice keyed by name. Entries whose blob is
        /// null are kept as null values, so callers must check each value for null.
        /// </summary>
        private bool _AsyncGetQuickSetupTemplates(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, CaptureDevice> result = (Dictionary<string, CaptureDevice>)state;

            async_cb("Getting Device Templates...");

            ServiceResult<Dictionary<string, byte[]>> server_result = _connection.Client.CallProcedure< Dictionary<string, byte[]> >(delegate(IDataRequest service)
            {
                return service.GetQuickSetupTemplates();
            });

            if (server_result.IsSuccess)
            {
                Serialize serializer = new Serialize();

                foreach (var item in server_result.ResultData)
                {
                    if (item.Value != null)
                    {
                        result[item.Key] = (CaptureDevice)serializer.FromArray(item.Value);
                    }
                    else
                    {
                        result[item.Key] = null;
                    }
                }
            }
            else
            {
                async_cb("Connection Failed");
            }

            return server_result.IsSuccess;
        }
        
        /// <summary>
        /// Asks the server to restart capture for the given device ids under a dialog. The dialog's
        /// outcome is discarded.
        /// </summary>
        public void RestartCapture(List<int> modified_device_ids)
        {
            Dictionary<string, List<int>> dict = new Dictionary<string, List<int>>();
            dict["devices"] = modified_device_ids;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncRestartCapture, dict);
        }

        /// <summary>
        /// Reads the list back by the "devices" key and passes it unchanged to RestartCapture on
        /// the server.
        /// </summary>
        private bool _AsyncRestartCapture(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, List<int>> dict = (Dictionary<string, List<int>>)state;

            async_cb("Applying Changes...");

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.RestartCapture(dict["devices"]);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Serves two modes. With enable true, it turns highlighting on and returns the server's
        /// current motion points. With enable false, it turns highlighting off, sends the caller's
        /// points and returns them unchanged. If the fetch fails, the caller's original points are
        /// returned.
        /// </summary>
        public List<Point> MotionConfiguration(int camera_number, bool enable, List<Point> points)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["points"] = points;
            state["enable"] = enable;
            state["camera"] = camera_number;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncMotionConfiguration, state);

            return (List<Point>)state["points"];
        }

        /// <summary>
        /// Order matters: highlighting is set first, and only if that succeeds are the points
        /// fetched (enable) or saved (disable). The status text posted depends on the mode.
        /// </summary>
        private bool _AsyncMotionConfiguration(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)state;

            List<Point> modified_points = (List<Point>)dict["points"];
            bool enable = (bool)dict["enable"];
            int camera_number = (int)dict["camera"];

            if (enable)
            {
                async_cb("Getting Current Configuration...");
            }
            else
            {
                async_cb("Updating Motion Configuration...");
            }

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SetMotionHighlighting(camera_number, enable);

            });

            if (result.IsSuccess)
            {
                if (enable)
                {
                    ServiceResult<List<Point>> result2 = _connection.Client.CallProcedure<List<Point>>(delegate(IDataRequest service)
                    {
                        return service.GetMotionPoints(camera_number);
                    });

                    // Copying the fetch's status into result lets the single success check below
                    // cover both calls. A failed fetch then shows "Connection Failed" even though
                    // highlighting was already changed.
                    result.Result = result2.Result;

                    if (result.IsSuccess)
                    {
                        dict["points"] = result2.ResultData;
                    }
                }
                else if (dict["points"] != null)
                {
                    // result is replaced with the save call's outcome, so the final check reports
                    // whether the points were stored.
                    result = _connection.Client.CallProcedure(delegate(IDataRequest service)
                     {
                         service.SetMotionPoints(camera_number, (List<Point>)dict["points"]);
                     });

                }
            }

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns the raw bytes of the motion-highlighted frame. An empty array is returned on
        /// failure, so callers can test Length rather than null.
        /// </summary>
        public byte[] GetMotionHighlightedImage(int camera_number)
        {
            byte[] data = new byte[] { };

            ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(delegate(IDataRequest service)
            {
                return service.GetHighlightedMotionFrame(camera_number);
            });

            if (result.IsSuccess)
            {
                data = result.ResultData;
            }

            return data;
        }

        /// <summary>
        /// "names" is read only when the dialog reports success, because the worker writes that key
        /// only then. Otherwise an empty dictionary is returned.
        /// </summary>
        public Dictionary<int, string> GetCameraNames(string username)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["username"] = username;

            if (AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetCameraNames, state))
            {
                return (Dictionary<int, string>)state["names"];
            }

            return new Dictionary<int, string>();
        }

        /// <summary>
        /// Calls the server's GetNames for the user and stores the map under "names". On failure it
        /// posts "Connection Failed".
        /// </summary>
        private bool _AsyncGetCameraNames(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            string username = (string)state_dict["username"];

            async_cb("Getting Camera Names...");

            ServiceResult<Dictionary<int, string>> result = _connection.Client.CallProcedure<Dictionary<int, string>>(delegate(IDataRequest service)
            {
                return service.GetNames(username);
            });

            if (result.IsSuccess)
            {
                state_dict["names"] = result.ResultData;
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns the server's flag array for the user and date, or an empty array when the dialog
        /// reports failure.
        /// </summary>
        public bool[] GetDays(string username, DateTime date)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["username"] = username;
            state["date"] = date;

            if (AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetDays, state))
            {
                return (bool[])state["days"];
            }

            return new bool[] { };
        }

        /// <summary>
        /// Unpacks username and date by the keys GetDays wrote, and writes "days" only on success.
        /// </summary>
        private bool _AsyncGetDays(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            string username = (string)state_dict["username"];
            DateTime date = (DateTime)state_dict["date"];

            async_cb("Getting days with recording...");

            ServiceResult<bool[]> result = _connection.Client.CallProcedure<bool[]>(delegate(IDataRequest service)
            {
                return service.GetDays(username, date);
            });

            if (result.IsSuccess)
            {
                state_dict["days"] = result.ResultData;
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Same pattern as GetDays, adding the camera number under "cameranumber". An empty
        /// dictionary is returned on failure.
        /// </summary>
        public Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["username"] = username;
            state["date"] = date;
            state["cameranumber"] = camera_number;

            if (AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetHours, state))
            {
                return (Dictionary<int, bool[]>)state["hours"];
            }

            return new Dictionary<int, bool[]>();
        }

        /// <summary>
        /// The key names here must match those GetHours writes. A mismatch would throw
        /// KeyNotFoundException inside the callback.
        /// </summary>
        private bool _AsyncGetHours(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            string username = (string)state_dict["username"];
            DateTime date = (DateTime)state_dict["date"];
            int camera_number = (int)state_dict["cameranumber"];

            async_cb("Getting hours with recording...");

            ServiceResult<Dictionary<int, bool[]>> result = _connection.Client.CallProcedure<Dictionary<int, bool[]>>(delegate(IDataRequest service)
            {
                return service.GetHours(username, camera_number, date);
            });

            if (result.IsSuccess)
            {
                state_dict["hours"] = result.ResultData;
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Same pattern as GetHours but returns a single flag array stored under "minutes". An
        /// empty array is returned on failure.
        /// </summary>
        public bool[] GetMinutes(string username, int camera_number, DateTime date)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["username"] = username;
            state["date"] = date;
            state["cameranumber"] = camera_number;

            if (AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetMinutes, state))
            {
                return (bool[])state["minutes"];
            }

            return new bool[] { };
        }

        /// <summary>
        /// Writes "minutes" only on success, which GetMinutes relies on by reading the key only
        /// when the dialog succeeds.
        /// </summary>
        private bool _AsyncGetMinutes(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            string username = (string)state_dict["username"];
            DateTime date = (DateTime)state_dict["date"];
            int camera_number = (int)state_dict["cameranumber"];

            async_cb("Getting minutes with recording...");

            ServiceResult<bool[]> result = _connection.Client.CallProcedure<bool[]>(delegate(IDataRequest service)
            {
                return service.GetMinutes(username, camera_number, date);
            });

            if (result.IsSuccess)
            {
                state_dict["minutes"] = result.ResultData;
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns the resolution string the server last recorded for this connection id, or an
        /// empty string on failure.
        /// </summary>
        public string GetLastSearchImageResolution(int connection_id)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["connectionid"] = connection_id;

            if (AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetLastSearchImageResolution, state))
            {
                return (string)state["resolution"];
            }

            return string.Empty;
        }
      
        /// <summary>
        /// Stores the server's answer under "resolution", the key GetLastSearchImageResolution
        /// reads.
        /// </summary>
        private bool _AsyncGetLastSearchImageResolution(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            int connection_id = (int)state_dict["connectionid"];

            async_cb("Getting Resolution...");

            ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
            {
                return service.GetLastSearchImageResolution(connection_id);
            });

            if (result.IsSuccess)
            {
                state_dict["resolution"] = result.ResultData;
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Sends the resolution through the server's SetRemoteViewingResolution under a dialog. The
        /// dialog's outcome is not returned.
        /// </summary>
        public void SetRemoteSearchViewingResolution(int connection_id, string resolution)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["connectionid"] = connection_id;
            state["resolution"] = resolution;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncSetRemoteSearchViewingResolution, state);
        }
        
        /// <summary>
        /// Posts "Connection Failed" when the call fails. Nothing is written back to the state.
        /// </summary>
        private bool _AsyncSetRemoteSearchViewingResolution(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            int connection_id = (int)state_dict["connectionid"];
            string resolution = (string)state_dict["resolution"];

            async_cb("Setting Search Resolution...");

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SetRemoteViewingResolution(connection_id, resolution);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Reads "bookmarks" without checking it, which is possible because the worker writes the
        /// key in both outcomes. A failed call yields an empty list.
        /// </summary>
        public List<VideoBookmark> GetBookmarks(string username)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["username"] = username;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetBookmarks, state);

            return (List<VideoBookmark>)state["bookmarks"];
        }
        
        /// <summary>
        /// Starts from an empty list, so the tagging loop and the final write run even when the
        /// call fails.
        /// </summary>
        private bool _AsyncGetBookmarks(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            string username = (string)state_dict["username"];

            List<VideoBookmark> bookmarks = new List<VideoBookmark>();

            async_cb("Getting Bookmarks...");

            ServiceResult<List<VideoBookmark>> result = _connection.Client.CallProcedure<List<VideoBookmark>>(delegate(IDataRequest service)
            {
                return service.GetBookmarks(username);
            });

            if (result.IsSuccess)
            {
                bookmarks = result.ResultData;
            }
            else
            {
                async_cb("Connection Failed");
            }

            foreach (VideoBookmark bookmark in bookmarks)
            {
                // Each bookmark carries this connection object in its private properties, tying it
                // to the server it was loaded from.
                bookmark.Properties.SetPrivate("connection", _connection);

                // The site name is overwritten only when the connection has a non-blank one.
                // Otherwise the server's value is kept.
                if (!string.IsNullOrWhiteSpace(_connection.SiteName))
                {
                    bookmark.SiteName = _connection.SiteName;
                }
            }

            state_dict["bookmarks"] = bookmarks;

            return result.IsSuccess;
        }

        /// <summary>
        /// Sends one bookmark to the server under a dialog. Success is not reported to the caller.
        /// </summary>
        public void SaveBookmark(VideoBookmark bookmark)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["bookmark"] = bookmark;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncSaveBookmark, state);
        }

        /// <summary>
        /// Reads the bookmark back from "bookmark" and posts "Connection Failed" if the save call
        /// fails.
        /// </summary>
        private bool _AsyncSaveBookmark(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            VideoBookmark bookmark = (VideoBookmark)state_dict["bookmark"];

            async_cb("Saving Bookmark...");

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SaveBookmark(bookmark);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Deletes the bookmark with the given id under a dialog. The dialog's outcome is
        /// discarded.
        /// </summary>
        public void DeleteBookmark(string bookmark_id)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["bookmarkid"] = bookmark_id;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncDeleteBookmark, state);
        }
        
        /// <summary>
        /// Unpacks the id from "bookmarkid" and reports a failed call to the dialog.
        /// </summary>
        private bool _AsyncDeleteBookmark(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            string bookmark_id = (string)state_dict["bookmarkid"];

            async_cb("Deleting Bookmark...");

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.DeleteBookmark(bookmark_id);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns the message string the server sends back. "errormessage" is preset to empty, so
        /// an empty result comes back both when the server sends no message and when the connection
        /// fails.
        /// </summary>
        public string QueueBookmarkForCreateVideoClip(VideoBookmark bookmark)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["bookmark"] = bookmark;
            state["errormessage"] = string.Empty;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncCreateVideClip, state);

            return (string)state["errormessage"];
        }

        /// <summary>
        /// Writes the server's reply into "errormessage" on success and resets it to empty on
        /// failure.
        /// </summary>
        private bool _AsyncCreateVideClip(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            VideoBookmark bookmark = (VideoBookmark)state_dict["bookmark"];

            async_cb("Sending...");

            ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
            {
                return service.QueueBookmarkForCreateVideoClip(bookmark);
            });

            if (result.IsSuccess)
            {
                state_dict["errormessage"] = result.ResultData;
            }
            else
            {
                state_dict["errormessage"] = string.Empty;
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// On failure the returned progress object has an empty ID, which callers can test to tell
        /// a failed request from real progress.
        /// </summary>
        public BookmarkProgress GetBookmarkProgress(string bookmark_id)
        {
            BookmarkProgress progress = new BookmarkProgress();
            progress.ID = string.Empty;

            ServiceResult<BookmarkProgress> result = _connection.Client.CallProcedure<BookmarkProgress>(delegate(IDataRequest service)
            {
                return service.GetBookmarkProgress(bookmark_id);
            });

            if (result.IsSuccess)
            {
                progress = result.ResultData;
            }

            return progress;
        }

        /// <summary>
        /// Returns the server's output folder for bookmarks, the private one when the flag is true.
        /// An empty string is returned on failure.
        /// </summary>
        public string GetBookmarkFolder(bool private_folder)
        {
            string folder = string.Empty;

            ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
            {
                return service.GetBookmarkOutputFolder(private_folder);
            });

            if (result.IsSuccess)
            {
                folder = result.ResultData;
            }

            return folder;
        }

        /// <summary>
        /// Returns the file name the server has on disk for the bookmark, or an empty string on
        /// failure.
        /// </summary>
        public string GetBookmarkFilenameOnDisk(string bookmark_id)
        {
            string folder = string.Empty;

            ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
            {
                return service.GetBookmarkFilenameOnDisk(bookmark_id);
            });

            if (result.IsSuccess)
            {
                folder = result.ResultData;
            }

            return folder;
        }

        /// <summary>
        /// Asks the server to cancel clip creation for the bookmark. No result or dialog is
        /// involved.
        /// </summary>
        public void CancelClipCreate(string bookmark_id)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.CancelClipCreate(bookmark_id);
            });
        }

        /// <summary>
        /// Asks the server to shut its application down. The call is direct, with no confirmation
        /// and no result check.
        /// </summary>
        public void ShutDownNVR()
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.ShutDownApplication();
            }); 
        }

        /// <summary>
        /// Asks the server to restart its application. As with ShutDownNVR, the outcome is not
        /// checked.
        /// </summary>
        public void RestartNVRSoftware()
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.RestartApplication();
            }); 
        }

        /// <summary>
        /// Asks the server to restart the machine it runs on. The result is ignored.
        /// </summary>
        public void RestartNVRMachine()
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
             {
                 service.RestartMachine();
             });
        }

        /// <summary>
        /// Returns the dialog's outcome, so the caller knows whether capture was stopped for the
        /// listed devices.
        /// </summary>
        public bool StopCapture(List<int> device_ids_to_stop)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["devices"] = device_ids_to_stop;

            return AsyncProgressDialog.ShowDialog(_owner_window, _AsyncStopCapture, state);
        }

        /// <summary>
        /// This worker posts no "Connection Failed" message. Only the returned flag reflects a
        /// failed call.
        /// </summary>
        private bool _AsyncStopCapture(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)state;

            List<int> device_ids_to_stop = (List<int>)dict["devices"];

            async_cb("Stopping Deleted Devices...");

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
              {
                  service.StopCapture(device_ids_to_stop);
              });

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns the devices found by discovery, decoded from a serialized list. An empty list is
        /// returned on failure or when the server returns no bytes.
        /// </summary>
        public List<CaptureDevice> GetDiscoveredDevices()
        {
            List<CaptureDevice> devices = new List<CaptureDevice>();

            ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(delegate(IDataRequest c)
            {
                return c.GetDiscoveredDevices();
            });
 
            if (result.IsSuccess)
            {
                if (result.ResultData.Length > 0)
                {
                    Serialize serializer = new Serialize();
                    devices = (List<CaptureDevice>)serializer.FromArray(result.ResultData);
                }
            }

            return devices;
        }

        /// <summary>
        /// Returns whether the server is currently discovering. false also covers a failed call.
        /// </summary>
        public bool IsDiscovering()
        {
            bool is_discovering = false;

            ServiceResult<bool> result = _connection.Client.CallProcedure<bool>(delegate(IDataRequest c)
            {
                return c.IsDiscovering();
            });

            if (result.IsSuccess)
            {
                is_discovering = result.ResultData;
            }

            return is_discovering;
        }

        /// <summary>
        /// Passes the device-type value straight to the server to begin discovery. The result is
        /// not checked.
        /// </summary>
        public void StartDiscovery(int discover_device_type)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest c)
            {
                c.StartDeviceDiscovery(discover_device_type);
            });
        }

        /// <summary>
        /// Asks the server to stop discovery. The call is direct and unchecked.
        /// </summary>
        public void StopDiscovery()
        {
            _connection.Client.CallProcedure(delegate(IDataRequest c)
            {
                c.StopDeviceDiscovery();
            });
        }

        /// <summary>
        /// Asks the server to fill in the device's media streams, under a cancellable dialog. On
        /// success it returns the amended device from the server, which is a different object from
        /// the one passed in. It returns null on failure or cancellation.
        /// </summary>
        public CaptureDevice GetDeviceSteams(CaptureDevice device, bool display_progress_dlg_error)
        {
            // The caller's stream list is cleared before the request. The server therefore
            // receives the device with no streams, and the caller's object stays cleared if the
            // request fails.
            device.MediaStreams.Clear();

            ProgressDialogInitArgs dialog_args = new ProgressDialogInitArgs();
            dialog_args.SupportsCancellation = true;

            // A one-element list serves as a mutable box, so the worker can replace the device
            // with the server's amended copy.
            List<CaptureDevice> state = new List<CaptureDevice>();
            state.Add(device);

            dialog_args.State = state;
            // Properties.Get falls back to an empty name, giving "Getting  streams..." for a
            // device with no name.
            dialog_args.TopMessage = "Getting " + device.Properties.Get<string>("name", "") + " streams...";
            dialog_args.BottomMessage = "Please Wait...";
            dialog_args.WindowSize = new Size(280, 280);
            dialog_args.Owner = _owner_window;
            dialog_args.DisplayFailureMessage = display_progress_dlg_error;
            dialog_args.Callback = _GetDeviceSteamsAsAsync;
            dialog_args.DisplayCancellationMessage = true;

            bool success = AsyncProgressDialog.ShowDialog(dialog_args);

            if (success)
            {
                device = state[0];
                return device;
            }

            return null;
        }

        /// <summary>
        /// Serializes the device, sends it, and decodes the reply. An empty reply or one that
        /// decodes to null is treated as failure by rewriting result.Result.
        /// </summary>
        private bool _GetDeviceSteamsAsAsync(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            List<CaptureDevice> dict = (List<CaptureDevice>)state;

            CaptureDevice un_amended_device = dict[0];

            Serialize serializer = new Serialize();           
            byte[] encoded_device = serializer.ToArray(un_amended_device);

            ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(delegate(IDataRequest service)
            {
                return service.GetONVIFDeviceStreams(encoded_device);
            });

            if (result.IsSuccess)
            {
                // A successful call that returns zero bytes is downgraded to Generic, so it counts
                // as failure in the check below.
                result.Result = result.ResultData.Length == 0 ? ServiceResultType.Generic : ServiceResultType.Success;
            }

            if (result.IsSuccess)
            {
                CaptureDevice amended_device = (CaptureDevice)serializer.FromArray(result.ResultData);

                if (amended_device != null)
                {
                    // The original device in the box is replaced, not modified, so GetDeviceSteams
                    // returns the server's object.
                    dict.Clear();
                    dict.Add(amended_device);
                }
                else
                {
                    // A reply that deserializes to null is also marked as a failure, so the dialog
                    // and the caller see the same outcome.
                    result.Result = ServiceResultType.Generic;
                }
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// "devices" is preset to null, so a successful call whose data is null returns null here
        /// rather than an empty list.
        /// </summary>
        public List<SearchDeviceInformation> GetSearchDevices(string username)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["devices"] = null;
            state["username"] = username;

            bool success = AsyncProgressDialog.ShowDialog(_owner_window, _AsyncLoadSearchDevices, state);

            List<SearchDeviceInformation> devices = new List<SearchDeviceInformation>();

            if (success)
            {
                devices = (List<SearchDeviceInformation>)state["devices"];
            }

            return devices;
        }

        /// <summary>
        /// Stores the server's list only when it is non-null. The preset null value is left in
        /// place otherwise.
        /// </summary>
        private bool _AsyncLoadSearchDevices(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            string username = (string)state_dict["username"];

            async_cb("Getting Devices To Search...");

            ServiceResult<List<SearchDeviceInformation>> result = _connection.Client.CallProcedure<List<SearchDeviceInformation>>(
                delegate(IDataRequest service)
                {
                    return service.GetSearchDevices(username);
                });

            if (result.IsSuccess)
            {
                if (result.ResultData != null)
                {
                    state_dict["devices"] = result.ResultData;
                }
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Returns null unless the dialog succeeded and the server sent a non-null layout.
        /// </summary>
        public VideoBookmark GetLiveViewCaptionLayout()
        {
            Dictionary<string, object> state = new Dictionary<string, object>();

            bool success = AsyncProgressDialog.ShowDialog(_owner_window, _AsyncGetLiveViewCaptionLayout, state);

            VideoBookmark bookmark = null;

            if (success && state.ContainsKey("bookmark"))
            {
                bookmark = (VideoBookmark)state["bookmark"];
            }

            return bookmark;
        }

        /// <summary>
        /// Stores the layout under "bookmark" only when the server returned one, which is why the
        /// caller checks for the key.
        /// </summary>
        private bool _AsyncGetLiveViewCaptionLayout(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            async_cb("Getting Caption Layout...");

            ServiceResult<VideoBookmark> result = _connection.Client.CallProcedure<VideoBookmark>(
                delegate(IDataRequest service)
                {
                    return service.GetLiveViewCaptionLayout();
                });

            if (result.IsSuccess)
            {
                if (result.ResultData != null)
                {
                    state_dict["bookmark"] = result.ResultData;
                }
            }
            else
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Sends the caption layout, carried in a VideoBookmark, under a dialog. The outcome is not
        /// returned.
        /// </summary>
        public void SetLiveViewCaptionLayout(VideoBookmark bookmark)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["bookmark"] = bookmark;

            AsyncProgressDialog.ShowDialog(_owner_window, _AsyncSetLiveViewCaptionLayout, state);
        }

        /// <summary>
        /// Reads the bookmark back out of the state and reports a failed call to the dialog.
        /// </summary>
        private bool _AsyncSetLiveViewCaptionLayout(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> state_dict = (Dictionary<string, object>)state;

            VideoBookmark bookmark = (VideoBookmark)state_dict["bookmark"];

            async_cb("Setting Caption Layout...");

            ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SetLiveViewCaptionLayout(bookmark);
            });

            if (!result.IsSuccess)
            {
                async_cb("Connection Failed");
            }

            return result.IsSuccess;
        }

        /// <summary>
        /// Asks the server reached through _connection to log in to the host described by the
        /// connection argument. An empty return means success. Any other text is the server's
        /// message, or "Connection Failed" when the call itself failed.
        /// </summary>
        public string RoutedLogin(ConnectionInformation connection)
        {
            string result_message = string.Empty;

            AsyncProgressDialog.ShowDialog(_owner_window,
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Connecting to " + connection.Host);

                    ServiceResult<string> result = _connection.Client.CallProcedure<string>(
                        delegate(IDataRequest service)
                        {
                            return service.RoutedLogin(connection);
                        });

                    if (result.IsSuccess)
                    {
                        result_message = result.ResultData;

                        if (!string.IsNullOrWhiteSpace(result_message))
                        {
                            async_cb(result_message);
                        }
                    }
                    else
                    {
                        // On a failed call a connection message is set, so the dialog and the
                        // caller both see the failure.
                        result_message = "Connection Failed";
                        async_cb(result_message);
                    }

                    // The dialog succeeds only when no message was produced. A non-empty message
                    // from a completed call is therefore treated as a failure and shown.
                    return string.IsNullOrWhiteSpace(result_message);
                });

            return result_message;
        }

        /// <summary>
        /// Passes the target connection to the server reached through _connection and returns the
        /// device map it reports. An empty dictionary is returned on failure.
        /// </summary>
        public Dictionary<int, int> RoutedGetActiveDevices(ConnectionInformation connection)
        {
            Dictionary<int, int> active_devices = new Dictionary<int, int>();

            AsyncProgressDialog.ShowDialog(_owner_window,
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Getting Active Devices From " + connection.Host);

                    ServiceResult<Dictionary<int, int>> result = _connection.Client.CallProcedure<Dictionary<int, int>>(
                        delegate(IDataRequest service)
                        {
                            return service.RoutedGetActiveDevices(connection);
                        });

                    if (result.IsSuccess)
                    {
                        active_devices = result.ResultData;
                    }

                    return result.IsSuccess;
                });

            return active_devices;
        }

        /// <summary>
        /// Makes a routed login and then the list request, both directly with no dialog. The second
        /// request is made only when the login call completed; the text it returned is not
        /// examined. The returned bytes are decoded as a device list.
        /// </summary>
        public List<CaptureDevice> RoutedGetActiveDeviceList(ConnectionInformation connection)
        {
            List<CaptureDevice> devices = new List<CaptureDevice>();

            ServiceResult<string> login_result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
            {
                return service.RoutedLogin(connection);
            });

            if (login_result.IsSuccess)
            {
                ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(delegate(IDataRequest service)
                {
                    return service.RoutedGetActiveDeviceList(connection);
                });

                if (result.IsSuccess)
                {
                    if (result.ResultData.Length > 0)
                    {
                        Serialize serializer = new Serialize();
                        devices = (List<CaptureDevice>)serializer.FromArray(result.ResultData);
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Routed version of the camera-name lookup. It returns an empty dictionary on failure.
        /// </summary>
        public Dictionary<int, string> RoutedGetCameraNames(ConnectionInformation connection)
        {
            Dictionary<int, string> camera_names = new Dictionary<int, string>();

            AsyncProgressDialog.ShowDialog(_owner_window,
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Getting Camera Names From " + connection.Host);

                    ServiceResult<Dictionary<int, string>> result = _connection.Client.CallProcedure<Dictionary<int, string>>(
                        delegate(IDataRequest service)
                        {
                            return service.RoutedGetNames(connection);
                        });

                    if (result.IsSuccess)
                    {
                        camera_names = result.ResultData;
                    }

                    return result.IsSuccess;
                });

            return camera_names;
        }

        /// <summary>
        /// Routed version of GetSampleImage. It decodes the first buffer and returns null on
        /// failure or when no buffers came back.
        /// </summary>
        public BitmapSource RoutedGetSampleImage(ConnectionInformation connection, int camera_id, int resolution)
        {
            BitmapImage bs = null;

            FrameData active_devices = new FrameData();

            AsyncProgressDialog.ShowDialog(_owner_window,
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Getting Image From " + connection.Host + ", ID : " + camera_id.ToString());

                    ServiceResult<FrameData> result = _connection.Client.CallProcedure<FrameData>(
                        delegate(IDataRequest service)
                        {
                            return service.RoutedGetSampleImage(connection, camera_id, resolution);
                        });

                    if (result.IsSuccess)
                    {
                        active_devices = result.ResultData;
                    }

                    if (result.IsSuccess)
                    {
                        if (result.ResultData.Data.Count > 0)
                        {
                            bs = new BitmapImage();
                            bs.BeginInit();
                            bs.StreamSource = new MemoryStream(result.ResultData.Data[0]);
                            bs.EndInit();
                            // Freeze makes the BitmapImage immutable, so WPF allows it to be used
                            // from threads other than the one that created it inside the dialog
                            // callback.
                            bs.Freeze();
                        }
                    }

                    return result.IsSuccess;
                });
            return bs;
        }

        /// <summary>
        /// Returns a newly constructed ServerGeneralSettings on failure, not null as
        /// GetServerSettings does.
        /// </summary>
        public ServerGeneralSettings RoutedGetServerSettings(ConnectionInformation connection)
        {
            ServerGeneralSettings settings = new ServerGeneralSettings();

            AsyncProgressDialog.ShowDialog(_owner_window,
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Getting Settigns From " + connection.Host);

                    ServiceResult<ServerGeneralSettings> result = _connection.Client.CallProcedure<ServerGeneralSettings>(
                        delegate(IDataRequest service)
                        {
                            return service.RoutedGetServerSettings(connection);
                        });

                    if (result.IsSuccess)
                    {
                        settings = result.ResultData;
                    }

                    return result.IsSuccess;
                });

            return settings;
        }

        /// <summary>
        /// Reads and parses each log file in turn under a cancellable dialog, appending each file's
        /// entries to one list. It returns whatever was collected, possibly partial, when the loop
        /// stops early.
        /// </summary>
        public List<LoggingBase.LogActivity> ReadParseLogFile(List<LogReader.FileItem> file_items)
        {
            List<ValriRen.NVR.LoggingBase.LogActivity> activity = new List<ValriRen.NVR.LoggingBase.LogActivity>();

            ProgressDialogInitArgs dlg_args = new ProgressDialogInitArgs();
            dlg_args.CancellationMessage = "Log Query Cancelled !";
            dlg_args.DisplayCancellationMessage = true;
            dlg_args.DisplaySuccessMessage = false;
            dlg_args.Owner = _owner_window;
            dlg_args.SupportsCancellation = true;

            AsyncProgressDialog.ShowDialog(_owner_window, delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
            {
                int count = 1;

                foreach (LogReader.FileItem item in file_items)
                {
                    // Progress text counts from 1. With three files the first message reads
                    // "Reading : 1 of 3 logs." followed by the percentage. A true return from the
                    // callback ends the loop after posting "Partial Results Returned.".
                    if (async_cb("Reading : " + count + " of " + file_items.Count + " logs. " + "\r\n " +
                        ValriRen.Utilities.Math.Percentage.CalculatePercentage(file_items.Count, count) + "% Complete."))
                    {
                        async_cb("Partial Results Returned.");
                        break;
                    }

                    ServiceResult<List<LoggingBase.LogActivity>> result = _connection.Client.CallProcedure<List<LoggingBase.LogActivity>>(
                        delegate(IDataRequest service)
                        {
                            return service.ReadParseLogFile(item.FullPath);
                        });

                    if (result.IsSuccess)
                    {
                        activity.AddRange(result.ResultData);
                    }
                    else
                    {
                        // A failed call stops the loop, keeping the entries read so far. The
                        // delegate still returns true.
                        break;
                    }

                    count++;
                }

                return true;
            }, dlg_args);

            return activity;
        }

        /// <summary>
        /// Returns the server's debug log folder listing, or an empty list on failure.
        /// </summary>
        public List<LogReader.FolderInfo> GetDebugLogFolderInfo()
        {
            List<LogReader.FolderInfo> folderinfo = new List<LogReader.FolderInfo>();

            AsyncProgressDialog.ShowDialog(_owner_window, 
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Getting Logs From " + _connection.GetKey());
    
                    ServiceResult<List<LogReader.FolderInfo>> result = _connection.Client.CallProcedure<List<LogReader.FolderInfo>>(
                        delegate(IDataRequest service)
                        {
                            return service.GetDebugLogFolderInfo();
                        });

                    if (result.IsSuccess)
                    {
                        folderinfo = result.ResultData;
                    }

                    return result.IsSuccess;
                }); 
            
            return folderinfo;
        }

        /// <summary>
        /// Same as GetDebugLogFolderInfo, but for the application log folders.
        /// </summary>
        public List<LogReader.FolderInfo> GetApplicationLogFolderInfo()
        {
            List<LogReader.FolderInfo> folderinfo = new List<LogReader.FolderInfo>();

            AsyncProgressDialog.ShowDialog(_owner_window, 
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Getting Logs From " + _connection.GetKey());

                    ServiceResult<List<LogReader.FolderInfo>> result = _connection.Client.CallProcedure
                        <List<LogReader.FolderInfo>>(
                        delegate(IDataRequest service)
                        {
                            return service.GetApplicationLogFolderInfo();
                        });

                    if (result.IsSuccess)
                    {
                        folderinfo = result.ResultData;
                    }

                    return result.IsSuccess;
                }); 


            return folderinfo;
        }

        /// <summary>
        /// Single-file version of ReadParseLogFile. It replaces the empty list with the server's
        /// result on success.
        /// </summary>
        public List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename)
        {
            List<LoggingBase.LogActivity> activity = new List<LoggingBase.LogActivity>();

            AsyncProgressDialog.ShowDialog(
                _owner_window,
                delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Reading Logs From " + _connection.GetKey());

                    ServiceResult<List<LoggingBase.LogActivity>> result = _connection.Client.CallProcedure<List<LoggingBase.LogActivity>>(
                        delegate(IDataRequest service)
                        {
                            return service.ReadParseLogFile(full_filename);
                        });

                    if (result.IsSuccess)
                    {
                        activity = result.ResultData;
                    }

                    return result.IsSuccess;
                });

            return activity;
        }

        public List<LoggingBase.LogDataModel> ReadSQLiteLogs(DateTime start_time,
            DateTime end_time, string order_direction,
            string field, Dictionary<bool, List<string>> filter,
            string custom_query, int page_index, int page_size)
        {
            return new List<LoggingBase.LogDataModel>();
        }
        
        /// <summary>
        /// Success starts as false. With a window, it is set from the dialog's outcome after the
        /// call. Without one, a successful call returns the server's object as received. On failure
        /// ErrorMessage names the host.
        /// </summary>
        public DeviceInformation GetSystemInformation()
        {
            DeviceInformation device_info = new DeviceInformation();

            device_info.Success = false;

            if (_owner_window != null)
            {
                bool result = AsyncProgressDialog.ShowDialog(_owner_window,
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting System Information, " + _connection.GetKey());

                        ServiceResult<DeviceInformation> device_result = _connection.Client.CallProcedure
                            <DeviceInformation>(
                            delegate(IDataRequest service)
                            {
                                return service.GetSystemInformation();
                            });

                        if (device_result.IsSuccess)
                        {
                            device_info = device_result.ResultData;
                        }
                        else
                        {
                            device_info.ErrorMessage = "Connection failed to : " + _connection.Host;
                        }

                        return device_result.IsSuccess;
                    });

                // This assignment applies to whichever object device_info now holds: the server's
                // on success, or the local one on failure.
                device_info.Success = result;
            }
            else
            {
                ServiceResult<DeviceInformation> device_result = _connection.Client.CallProcedure
                    <DeviceInformation>(
                    delegate(IDataRequest service)
                    {
                        return service.GetSystemInformation();
                    });

                if (device_result.IsSuccess)
                {
                    device_info = device_result.ResultData;
                }
                else
                {
                    device_info.ErrorMessage = "Connection failed to : " + _connection.Host;
                    device_info.Success = false;
                }
            }

            return device_info;
        }

        /// <summary>
        /// Returns the server's cached discovery results for the device type, decoded from bytes,
        /// under a dialog. An empty list is returned on failure.
        /// </summary>
        public List<CaptureDevice> GetDeviceDiscoveryCache(int discover_device_type)
        {      
            List<CaptureDevice> devices = new List<CaptureDevice>();

            AsyncProgressDialog.ShowDialog(_owner_window, delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
            {
                async_cb("Getting saved device information..." + _connection.GetKey());

                ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(
                    delegate(IDataRequest service)
                    {
                        return service.GetDeviceDiscoveryCache(discover_device_type);
                    });

                if (result.IsSuccess)
                {
                    Serialize serializer = new Serialize();
                    devices = (List<CaptureDevice>)serializer.FromArray(result.ResultData);
                }

                return result.IsSuccess;
            });

            return devices;
        }

        /// <summary>
        /// Sends the serialized device and decodes the cached stream information the server
        /// returns. null is returned on failure.
        /// </summary>
        public CaptureDevice GetDeviceSteamsCache(CaptureDevice device)
        {
            CaptureDevice result_device = null;

            AsyncProgressDialog.ShowDialog(_owner_window, delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
            {
                async_cb("Getting saved device information..." + _connection.GetKey());
                Serialize serializer = new Serialize();
                byte[] encoded_device = serializer.ToArray(device);

                ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(delegate(IDataRequest service)
                {
                    return service.GetONVIFDeviceStreamsCache(encoded_device);
                });

                if (result.IsSuccess)
                {
                    result_device = (CaptureDevice)serializer.FromArray(result.ResultData);
                }

                return result.IsSuccess;
            });

            return result_device;
        }

        /// <summary>
        /// On failure the returned dictionary holds an "Error" key and a "Message" key combining
        /// the result's Message and ExtendedMessage. Callers can check for "Error" to detect it.
        /// </summary>
        public Dictionary<string, string> GetCameraStatistics(string camera_id)
        {
            Dictionary<string, string> stats = new Dictionary<string, string>();

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window,
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting Camera Stats, " + _connection.GetKey());

                        ServiceResult<Dictionary<string, string>> result = _connection.Client
                            .CallProcedure<Dictionary<string, string>>(
                            delegate(IDataRequest service)
                            {
                                return service.GetChannelStatistics(camera_id);
                            });

                        if (result.IsSuccess)
                        {
                            stats = result.ResultData;
                        }
                        else
                        {
                            stats["Error"] = "Failed to get information.";
                            stats["Message"] = result.Message + "," + result.ExtendedMessage;
                        }

                        return result.IsSuccess;
                    });
            }
            else
            {
                ServiceResult<Dictionary<string, string>> result = _connection.Client.CallProcedure
                    <Dictionary<string, string>>(
                    delegate(IDataRequest service)
                    {
                        return service.GetChannelStatistics(camera_id);
                    });


                if (result.IsSuccess)
                {
                    stats = result.ResultData;
                }
                else
                {
                    stats["Error"] = "Failed to get information.";
                    stats["Message"] = result.Message + "," + result.ExtendedMessage;
                }

            }

            return stats;
        }

        /// <summary>
        /// Sends the camera-to-position map. The early return after the dialog ensures the direct
        /// call runs only when there is no owner window.
        /// </summary>
        public void SwapCameraPositions(Dictionary<int, int> cameraid_to_position)
        {
            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Sending new camera positions..." + _connection.GetKey());

                        ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
                        {
                            service.SwapCameraPositions(cameraid_to_position);
                        });

                        return result.IsSuccess;
                    });

                return;
            }

            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.SwapCameraPositions(cameraid_to_position);
            });
        }

        /// <summary>
        /// Gets the VNC port from the server and starts TightVNC against the client's IP address.
        /// -1 marks "no port". If the server gives none, a manual window prefilled with
        /// default_port lets the user enter one.
        /// </summary>
        public void TightVNCConnection(int default_port)
        {
            int vnc_port = -1;

            if (_owner_window != null)
            {
                // All dialog messages are turned off and cancellation is disabled. Only the status
                // line is shown while the port is fetched.
                ProgressDialogInitArgs dlg_inargs = new ProgressDialogInitArgs();
                dlg_inargs.DisplayCancellationMessage = false;
                dlg_inargs.DisplaySuccessMessage = false;
                dlg_inargs.DisplayFailureMessage = false;
                dlg_inargs.Owner = _owner_window;
                dlg_inargs.SupportsCancellation = false;                

                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting VNC port..." + _connection.GetKey());

                        ServiceResult<int> result = _connection.Client.CallProcedure<int>(
                            delegate(IDataRequest service)
                            {
                                return service.GetTightVNCPort();
                            });

                        if (result.IsSuccess)
                        {
                            vnc_port = result.ResultData;
                        }

                        return result.IsSuccess;
                    }, dlg_inargs);
            }
            else
            {
                ServiceResult<int> result = _connection.Client.CallProcedure<int>(
                    delegate(IDataRequest service)
                    {
                        return service.GetTightVNCPort();
                    });

                if (result.IsSuccess)
                {
                    vnc_port = result.ResultData;
                }
            }

            // Reached when the call failed. The server's answer is also used as-is, so a server
            // reply of -1 leads here too.
            if (vnc_port == -1)
            {
                WindowVNCManual window = new WindowVNCManual();
                window.VNCPort = default_port;
                window.Owner = _owner_window;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog returns bool?, and the cast takes its value. The port the user
                // entered is used only when the window returns true.
                if ((bool)window.ShowDialog())
                {
                    vnc_port = window.VNCPort;
                }
            }

            // Any port of 0 or more starts the viewer. A start that fails shows a message box.
            if(vnc_port > -1)
            {
                ValriRen.NVR.Utilities.TightVNC tight_vnc = new ValriRen.NVR.Utilities.TightVNC();

                if (tight_vnc.Start(_owner_window, _connection.Client.IPAddress, vnc_port) == false)
                {
                    MessageBox.Show("Failed To Start TightVNC", "VNC Error", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Returns the server's mask description for the camera as a string, with or without a
        /// dialog depending on the window. An empty string is returned on failure.
        /// </summary>
        public string GetMaskAreas(int cameraid)
        {
            string masks = string.Empty;

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Checking for existing masks..." + _connection.GetKey());

                    ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
                    {
                        return service.GetMaskAreas(cameraid);
                    });

                    if (result.IsSuccess)
                    {
                        masks = result.ResultData;
                    }

                    return result.IsSuccess;
                });
            }
            else
            {
                ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
                    {
                        return service.GetMaskAreas(cameraid);
                    });

                if (result.IsSuccess)
                {
                    masks = result.ResultData;
                }
            }

            return masks;
        }

        /// <summary>
        /// Saves the mask string for the camera, under a dialog when a window exists and directly
        /// otherwise. Success is not returned.
        /// </summary>
        public void SetMaskAreas(int cameraid, string masks)
        {
            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                {
                    async_cb("Saving masks..." + _connection.GetKey());

                    ServiceResult result = _connection.Client.CallProcedure(delegate(IDataRequest service)
                    {
                        service.SetMaskAreas(cameraid, masks);
                    });

                    return result.IsSuccess;
                });
            }
            else
            {
                _connection.Client.CallProcedure(delegate(IDataRequest service)
                {
                    service.SetMaskAreas(cameraid, masks);
                });
            }
        }

        /// <summary>
        /// Defaults to 1, so a failed call reports bookmark version 1.
        /// </summary>
        public int GetBookmarksVersion()
        {
            int version = 1;

            ServiceResult<int> result = _connection.Client.CallProcedure<int>(delegate(IDataRequest service)
            {
                return service.GetBookmarksVersion();
            });

            if (result.IsSuccess)
            {
                version = result.ResultData;
            }

            return version;
        }

        /// <summary>
        /// Returns null on failure rather than an empty list, so callers must check for null.
        /// </summary>
        public List<string> GetV2BookmarkIDs(string username)
        {
            List<string> ids = null;

            ServiceResult<List<string>> result = _connection.Client.CallProcedure<List<string>>(delegate(IDataRequest service)
            {
                return service.GetV2BookmarkIDs(username);
            });

            if (result.IsSuccess)
            {
                ids = result.ResultData;
            }

            return ids;
        }

        /// <summary>
        /// Returns the bookmark for the id, or null when the call fails.
        /// </summary>
        public VideoBookmark GetV2Bookmark(string bookmark_id)
        {
            VideoBookmark bookmark = null;

            ServiceResult<VideoBookmark> result = _connection.Client.CallProcedure<VideoBookmark>(delegate(IDataRequest service)
            {
                return service.GetV2Bookmark(bookmark_id);
            });

            if (result.IsSuccess)
            {
                bookmark = result.ResultData;
            }

            return bookmark;
        }

        /// <summary>
        /// Returns null on failure, unlike GetBookmarkProgress, which returns an object with an
        /// empty ID.
        /// </summary>
        public BookmarkProgress GetV2Progress(string id)
        {
            BookmarkProgress progress = null;

            ServiceResult<BookmarkProgress> result = _connection.Client.CallProcedure<BookmarkProgress>(delegate(IDataRequest service)
            {
                return service.GetV2BookmarkProgress(id);
            });

            if (result.IsSuccess)
            {
                progress = result.ResultData;
            }

            return progress;
        }

        /// <summary>
        /// Adds the bookmark on the server. This and the other V2 update methods below are direct
        /// calls whose results are not checked.
        /// </summary>
        public void AddV2Bookmark(VideoBookmark bookmark)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.AddV2Bookmark(bookmark);
            });
        }

        /// <summary>
        /// Updates the end time of the bookmark with target_id using the values in the given
        /// bookmark.
        /// </summary>
        public void UpdateV2BookmarkEndTime(string target_id, VideoBookmark bookmark)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.UpdateV2BookmarkEndTime(target_id, bookmark);
            });
        }

        /// <summary>
        /// Returns every camera id the server's database holds for the user, or an empty list on
        /// failure.
        /// </summary>
        public List<int> GetAllCameraIDsFRomDatabase(string username)
        {
            List<int> ids = new List<int>();

            ServiceResult<List<int>> result = _connection.Client.CallProcedure<List<int>>(delegate(IDataRequest service)
            {
                return service.GetAllCameraIDsFromDatabase(username);
            });

            if (result.IsSuccess)
            {
                ids = result.ResultData;
            }

            return ids;
        }

        public void StartV2Bookmark(string bookmark_id)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.StartV2Bookmark(bookmark_id);
            });
        }

        /// <summary>
        /// Returns the id of the copy the server creates, or an empty string when the call fails.
        /// </summary>
        public string CloneV2Bookmark(string bookmark_id, string username)
        {
            string id = string.Empty;

            ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
            {
                return service.CloneV2Bookmark(bookmark_id, username);
            });

            if (result.IsSuccess)
            {
                id = result.ResultData;
            }

            return id;
        }

        public void UpdateV2BookmarkProperties(string bookmark_id, BasicPropertyBag properties)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.UpdateV2BookmarkProperties(bookmark_id, properties);
            });
        }

        public void StopV2Bookmark(string bookmark_id)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.StopV2Bookmark(bookmark_id);
            });
        }

        /// <summary>
        /// By default only the bookmark entry is removed. Passing true also asks the server to
        /// delete its data.
        /// </summary>
        public void RemoveV2Bookmark(string bookmark_id, bool delete_data = false)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.RemoveV2Bookmark(bookmark_id, delete_data);
            });
        }

        public void UpdateV2BookmarkHandlerType(string bookmark_id, string handler_type)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.UpdateV2BookmarkHandlerType(bookmark_id, handler_type);
            });
        }

        /// <summary>
        /// The layout parameters are serialized on the client before the call, so the service
        /// receives a byte array instead of the object.
        /// </summary>
        public void UpdateImageLayoutParamerters(string bookmark_id, bool user_custom_layout, ImageLayoutParameters ilp)
        {
            Serialize serializer = new Serialize();
            byte[] data = serializer.ToArray(ilp);

            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.UpdateV2BookmarkImageLayoutParamerters(bookmark_id, user_custom_layout, data);
            });
        }

        public void UpdateV2BookmarkNotes(string bookmark_id, string notes)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
            {
                service.UpdateV2BookmarkNotes(bookmark_id, notes);
            });
        }

        /// <summary>
        /// Requests a reverse VNC connection to host and port. In the dialog path, a non-empty
        /// string from the server is treated as an error text: it is shown and the dialog fails.
        /// Without a window, the request is sent and its reply ignored.
        /// </summary>
        public void ReverseVNC(string host, int port)
        {
            if (_owner_window != null)
            {
                ProgressDialogInitArgs dlg_inargs = new ProgressDialogInitArgs();
                dlg_inargs.DisplayCancellationMessage = false;
                dlg_inargs.DisplaySuccessMessage = false;
                dlg_inargs.DisplayFailureMessage = true;
                dlg_inargs.Owner = _owner_window;
                dlg_inargs.SupportsCancellation = false;

                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Sending VNC callback request..." + _connection.GetKey());

                        ServiceResult<string> result = _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
                        {
                            return service.StartReverseTightVNC(host, port);
                        });

                        bool success = true;

                        if (!result.IsSuccess)
                        {
                            async_cb("Request Failed");
                        }
                        else if (!string.IsNullOrEmpty(result.ResultData))
                        {
                            // An empty string from the server means the request was accepted. Any
                            // text is prefixed with "Request Failed : " for display.
                            async_cb("Request Failed : " + result.ResultData);
                            success = false;
                        }

                        return success;
                    }, dlg_inargs);
            }
            else
            {
                _connection.Client.CallProcedure<string>(delegate(IDataRequest service)
                        {
                            return service.StartReverseTightVNC(host, port);
                        });
            }
        }

        /// <summary>
        /// Returns the audio player specifications for the session, or null on failure.
        /// </summary>
        public WavePlayerSpecifications GetWavePlayerSpecifications(string sessionid)
        {
            WavePlayerSpecifications specs = null;

            ServiceResult<WavePlayerSpecifications> result = _connection.Client.CallProcedure<WavePlayerSpecifications>(
                delegate(IDataRequest service)
                {
                    return service.GetWavePlayerSpecs(sessionid);
                });

            if (result.IsSuccess)
            {
                specs = result.ResultData;
            }

            return specs;
        }

        /// <summary>
        /// Returns the server's answer. false also covers a failed call.
        /// </summary>
        public bool ToggleAudio(string sessionid, int cameraid, bool turn_on_server_audio)
        {
            bool success = false;

            ServiceResult<bool> result = _connection.Client.CallProcedure<bool>(
                delegate(IDataRequest service)
                {
                    return service.ToggleAudio(sessionid, cameraid, turn_on_server_audio);
                });

            if (result.IsSuccess)
            {
                success = result.ResultData;
            }
            return success; 

        }

        /// <summary>
        /// Returns the next audio sample for the session and camera, or an empty array on failure.
        /// </summary>
        public byte[] GetNextSample(string sessionid, int cameraid)
        {
            byte[] data = new byte[0];

            ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(
                delegate(IDataRequest service)
                {
                    return service.GetNextSample(sessionid, cameraid);
                });

            if (result.IsSuccess)
            {
                data = result.ResultData;
            }

            return data;
        }

        /// <summary>
        /// false is returned both when the server says live audio is unsupported and when the call
        /// fails.
        /// </summary>
        public bool CanSupportLiveAudio(string sessionid, int cameraid)
        {
            bool success = false;

            ServiceResult<bool> result = _connection.Client.CallProcedure<bool>(
                delegate(IDataRequest service)
                {
                    return service.CanSupportLiveAudio(sessionid, cameraid);
                });

            if (result.IsSuccess)
            {
                success = result.ResultData;
            }

            return success;
        }

        /// <summary>
        /// Starts auxiliary recording for the camera with a direct, unchecked call.
        /// </summary>
        public void StartAuxRecording(int cameraid)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
             {
                 service.StartAuxRecording(cameraid);
             });
        }

        /// <summary>
        /// Stops auxiliary recording for the camera with a direct, unchecked call.
        /// </summary>
        public void StopAuxRecording(int cameraid)
        {
            _connection.Client.CallProcedure(delegate(IDataRequest service)
             {
                 service.StopAuxRecording(cameraid);
             });
        }

        /// <summary>
        /// Returns the server's answer, or false when the call fails.
        /// </summary>
        public bool IsAuxRecording(int cameraid)
        {
            bool is_recording = false;

            ServiceResult<bool> result = _connection.Client.CallProcedure<bool>(
                delegate(IDataRequest service)
                {
                    return service.IsAuxRecording(cameraid);
                });

            if (result.IsSuccess)
            {
                is_recording = result.ResultData;
            }
            
            return is_recording;
        }

        /// <summary>
        /// Returns the server's auxiliary recording folder, or an empty string on failure.
        /// </summary>
        public string GetAuxillaryRecordingFolder()
        {
            string folder = string.Empty;

            ServiceResult<string> result = _connection.Client.CallProcedure<string>(
                delegate(IDataRequest service)
                {
                    return service.GetAuxRecodingFolder();
                });

            if (result.IsSuccess)
            {
                folder = result.ResultData;
            }

            return folder;
        }

        /// <summary>
        /// Returns the camera's image settings as raw bytes, fetched under a dialog when a window
        /// exists. An empty array is returned on failure.
        /// </summary>
        public byte[] LoadImageSettings(int camera_id)
        {
            byte[] data = new byte[0];

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Reading Camera Settings...");

                        ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(
                            delegate(IDataRequest service)
                            {
                                return service.LoadImageSettings(camera_id);
                            });

                        if (result.IsSuccess)
                        {
                            data = result.ResultData;
                        }

                        return result.IsSuccess;
                    });
            }else
            {
                ServiceResult<byte[]> result = _connection.Client.CallProcedure<byte[]>(
                            delegate(IDataRequest service)
                            {
                                return service.LoadImageSettings(camera_id);
                            });

                if (result.IsSuccess)
                {
                    data = result.ResultData;
                }
            }

            return data;
        }

        /// <summary>
        /// Returns whether the save call completed, taken from the dialog or the direct call. The
        /// boolean the service returns is not read.
        /// </summary>
        public bool SaveImageSettings(int camera_id, byte[] data)
        {
            bool success = false;

            if (_owner_window != null)
            {
                success = AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Saving Image Settings...");

                       return _connection.Client.CallProcedure<bool>(
                            delegate(IDataRequest service)
                            {
                                return service.SaveImageSettings(camera_id, data);
                            }).IsSuccess;
                    });
            }else
            {
                success = _connection.Client.CallProcedure<bool>(
                           delegate(IDataRequest service)
                           {
                               return service.SaveImageSettings(camera_id, data);
                           }).IsSuccess;
            }
            return success;
        }

        /// <summary>
        /// Adds a scheduled job, under a dialog when a window exists. In the direct path the
        /// success flag is computed but not returned to the caller.
        /// </summary>
        public void ScheduleAddJob(ValriRen.NVR.EventItems.EventItem item)
        {
            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state , ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Adding Schedule...");

                        return _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.ScheduleAddJob(item);
                            }).IsSuccess;
                    });
            }
            else
            {
                bool success = _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.ScheduleAddJob(item);
                            }).IsSuccess;
            }
        }
 
        /// <summary>
        /// Asks the server to create an action with the given name and returns it. null is returned
        /// on failure.
        /// </summary>
        public ValriRen.NVR.ActionItems.ActionItem ScheduleCreateAction(string name)
        {
            ValriRen.NVR.ActionItems.ActionItem action = null;

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Creating Action...");

                        ServiceResult<ValriRen.NVR.ActionItems.ActionItem> result
                            = _connection.Client.CallProcedure
                            <ValriRen.NVR.ActionItems.ActionItem>(
                                delegate(IDataRequest service)
                                {
                                    return service.ScheduleCreateAction(name);
                                });


                        if (result.IsSuccess)
                        {
                            action = result.ResultData;
                        }

                        return result.IsSuccess;
                    });
            }
            else
            {
                ServiceResult<ValriRen.NVR.ActionItems.ActionItem> result
                       = _connection.Client.CallProcedure
                           <ValriRen.NVR.ActionItems.ActionItem>(
                               delegate(IDataRequest service)
                               {
                                   return service.ScheduleCreateAction(name);
                               });


                if (result.IsSuccess)
                {
                    action = result.ResultData;
                }
            }

            return action;
        }

        /// <summary>
        /// Asks the server to create an event with the given name and returns it. null is returned
        /// on failure.
        /// </summary>
        public ValriRen.NVR.EventItems.EventItem ScheduleCreateEvent(string name)
        {
            ValriRen.NVR.EventItems.EventItem event_item = null;

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Creating Action...");

                        ServiceResult<ValriRen.NVR.EventItems.EventItem> result
                            = _connection.Client.CallProcedure
                                <ValriRen.NVR.EventItems.EventItem>(
                                    delegate(IDataRequest service)
                                    {
                                        return service.ScheduleCreateEvent(name);
                                    });

                        if (result.IsSuccess)
                        {
                            event_item = result.ResultData;
                        }

                        return result.IsSuccess;
                    });
            }
            else
            {
                ServiceResult<ValriRen.NVR.EventItems.EventItem> result
                           = _connection.Client.CallProcedure
                               <ValriRen.NVR.EventItems.EventItem>(
                                   delegate(IDataRequest service)
                                   {
                                       return service.ScheduleCreateEvent(name);
                                   });

                if (result.IsSuccess)
                {
                    event_item = result.ResultData;
                }
            }

            return event_item;
        }

        /// <summary>
        /// Returns the server's action names, or an empty list on failure.
        /// </summary>
        public List<string> ScheduleGetActionNames()
        {
            List<string> names = new List<string>();

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window,
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting Actions...");

                        ServiceResult<List<string>> result
                            = _connection.Client.CallProcedure<List<string>>(
                                delegate(IDataRequest service)
                                {
                                    return service.ScheduleGetActionNames();
                                });

                        if (result.IsSuccess)
                        {
                            names = result.ResultData;
                        }

                        return result.IsSuccess;
                    });
            }
            else
            {
                ServiceResult<List<string>> result
                           = _connection.Client.CallProcedure<List<string>>(
                               delegate(IDataRequest service)
                               {
                                   return service.ScheduleGetActionNames();
                               });

                if (result.IsSuccess)
                {
                    names = result.ResultData;
                }
            }
            return names;
        }

        /// <summary>
        /// Returns the server's event names, or an empty list on failure.
        /// </summary>
        public List<string> ScheduleGetEventNames()
        {

            List<string> names = new List<string>();

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting Events...");

                        ServiceResult<List<string>> result
                            = _connection.Client.CallProcedure<List<string>>(
                                delegate(IDataRequest service)
                                {
                                    return service.ScheduleGetEventNames();
                                });

                        if (result.IsSuccess)
                        {
                            names = result.ResultData;
                        }

                        return result.IsSuccess;
                    });
            }
            else
            {
                ServiceResult<List<string>> result
                          = _connection.Client.CallProcedure<List<string>>(
                              delegate(IDataRequest service)
                              {
                                  return service.ScheduleGetEventNames();
                              });

                if (result.IsSuccess)
                {
                    names = result.ResultData;
                }
            }
            return names;
        }

        /// <summary>
        /// Returns the events the server already holds, or an empty list on failure.
        /// </summary>
        public List<ValriRen.NVR.EventItems.EventItem> ScheduleGetExistingEvents()
        {
            List<ValriRen.NVR.EventItems.EventItem> event_items
                = new List<ValriRen.NVR.EventItems.EventItem>();

            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window,
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting Events...");

                        ServiceResult<List<ValriRen.NVR.EventItems.EventItem>> result
                            = _connection.Client.CallProcedure
                                <List<ValriRen.NVR.EventItems.EventItem>>(
                                    delegate(IDataRequest service)
                                    {
                                        return service.ScheduleGetExistingEvents();
                                    });

                        if (result.IsSuccess)
                        {
                            event_items = result.ResultData;
                        }

                        return result.IsSuccess;
                    });
            }
            else
            {
                ServiceResult<List<ValriRen.NVR.EventItems.EventItem>> result
                           = _connection.Client.CallProcedure
                               <List<ValriRen.NVR.EventItems.EventItem>>(
                                   delegate(IDataRequest service)
                                   {
                                       return service.ScheduleGetExistingEvents();
                                   });

                if (result.IsSuccess)
                {
                    event_items = result.ResultData;
                }
            }

            return event_items;
        }

        /// <summary>
        /// Removes the named schedule, under a dialog when a window exists. Success is not
        /// returned.
        /// </summary>
        public void ScheduleRemoveJob(string name)
        {
            if (_owner_window != null)
            {
                AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Removing Schedule...");

                        return _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.ScheduleRemoveJob(name);
                            }).IsSuccess;
                    });
            }
            else
            {
                 bool success = _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.ScheduleRemoveJob(name);
                            }).IsSuccess;
            }
        }

        /// <summary>
        /// The area-search methods always go through a progress dialog, without a null-window
        /// check. The dialog's outcome is discarded.
        /// </summary>
        public void AreaSearchSetStartImage(string sessionid, int camera_id, DateTime start)
        {
            AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Getting Image...");

                        return _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.AreaSearchSetStartImage(sessionid, camera_id, start);
                            }).IsSuccess;
                    });
        }

        /// <summary>
        /// Starts an area search for the session with the given range, frame skip and motion delay.
        /// All values are passed through unchanged.
        /// </summary>
        public void AreaSearchStart(string sessionid, int cameraid, DateTime start, TimeSpan duration, int skip_frames, int motion_delay_interval_seconds)
        {
            AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Starting...");

                        return _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.AreaSearchStart(sessionid, cameraid, start, duration, skip_frames, motion_delay_interval_seconds);
                            }).IsSuccess;
                    });
        }

        /// <summary>
        /// Stops the area search running for the session, under a dialog.
        /// </summary>
        public void AreaSearchStop(string sessionid)
        {
            AsyncProgressDialog.ShowDialog(_owner_window, 
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Stopping...");

                        return _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.AreaSearchStop(sessionid);
                            }).IsSuccess;
                    });
        }

        /// <summary>
        /// Sends the motion trigger points and amount for the session's area search.
        /// </summary>
        public void AreaSearchUpdateMotionTriggerPoints(string sessionid, List<Point> points, float motion_trigger_amount)
        {
            AsyncProgressDialog.ShowDialog(_owner_window,
                    delegate(object state, ProgressUIUpdateCallbackDelegate async_cb)
                    {
                        async_cb("Updating Motion Areas...");

                        return _connection.Client.CallProcedure(
                            delegate(IDataRequest service)
                            {
                                service.AreaSearchUpdateMotionTriggerPoints(sessionid, points, motion_trigger_amount);
                            }).IsSuccess;
                    });
        }

        /// <summary>
        /// Direct call with no dialog. A failed call returns a freshly constructed FrameData, not
        /// null.
        /// </summary>
        public FrameData AreaSearchGetImage(string sessionid, int last_image_requestid, int last_motiontime_requestid, int resolution)
        {
            ServiceResult<FrameData> result = _connection.Client.CallProcedure<FrameData>(
                            delegate(IDataRequest service)
                            {
                                return service.AreaSearchGetImage(sessionid, last_image_requestid, last_motiontime_requestid, resolution);
                            });

            FrameData data = new FrameData(); 
            
            if (result.IsSuccess)
            {
                data = result.ResultData;
            }

            return data;
        }

        #endregion
    }
}
