// Stand-in for the NVR server's users, settings, system information, bookmark version, log files, restart and VNC
// requests and audio: users in memory (one administrator from the settings at start), settings where the library
// keeps them, log files through the library's log folder reader; no audio device, nothing restarts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;

namespace NVRServer
{
    public class ServerHandlers
    {
        #region Private Fields
        private NVRServerHost _host;
        private List<UserInformation> _users = new List<UserInformation>();
        private Dictionary<string, string> _session_ids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HashSet<int> _aux_recording = new HashSet<int>();
        private LogFolderStructureReader _log_reader = new LogFolderStructureReader();
        private object _sync = new object();
        #endregion

        #region Constructor
        public ServerHandlers(NVRServerHost host)
        {
            _host = host;
            _users.Add(new UserInformation
            {
                Username = host.Setting("adminuser"),
                Password = host.Setting("adminpassword"),
                AuthorityLevel = UserLevel.Administrator,
                Authorization = UserAuthority.All
            });
            DataRequest r = host.Request;
            r.GetUserEvent += GetUser;
            r.AddUserEvent += _AddUser;
            r.UpdateUserEvent += _UpdateUser;
            r.RemoveUserEvent += username => { lock (_sync) _users.RemoveAll(u => _Is(u, username)); };
            r.GetUsersEvent += () => { lock (_sync) return _users.Select(u => u.Copy()).ToList(); };
            r.IsAnyAdminUserLeftEvent += username => { lock (_sync) return _users.Any(u => !_Is(u, username) && u.AuthorityLevel == UserLevel.Administrator); };
            r.ReloadCurrentUserAtServerEvent += () => host.Record("ReloadCurrentUserAtServer", "No user is logged in at the server, so none is reloaded.");

            r.GetVersionEvent += () => host.Setting("version");
            r.GetServerSettingsEvent += host.GetServerSettings;
            r.SetServerSettingsEvent += host.SetServerSettings;
            r.GetSystemInformationEvent += _GetSystemInformation;
            r.GetMaximumSupportedCamerasEvent += () => host.IntSetting("maxcameras");
            r.GetBookmarksVersionEvent += () => host.IntSetting("bookmarksversion");

            r.GetApplicationLogFolderInfoEvent += _log_reader.GetApplicationLogFolderInfo;
            r.GetDebugLogFolderInfoEvent += _log_reader.GetDebugLogFolderInfo;
            r.ReadParseLogFileEvent += full_filename => _log_reader.ReadParseLogFile(full_filename);

            r.ShutDownApplicationEvent += () => host.Record("ShutDownApplication", "Shut down requested; the stand-in keeps serving.");
            r.RestartApplicationEvent += () => host.Record("RestartApplication", "Restart requested; the stand-in keeps serving.");
            r.RestartMachineEvent += () => host.Record("RestartMachine", "Machine restart requested; nothing restarts.");
            r.GetTightVNCPortEvent += () => host.IntSetting("vncport");
            r.StartReverseTightVNCEvent += _StartReverseTightVNC;

            r.GetWavePlayerSpecsEvent += session_id => _NoAudio<WavePlayerSpecifications>("GetWavePlayerSpecs", session_id, -1, new WavePlayerSpecifications());
            r.ToggleAudioEvent += (session_id, camera_id, turn_on) => _NoAudio("ToggleAudio", session_id, camera_id, false);
            r.GetNextSampleEvent += (session_id, camera_id) => new byte[0];
            r.CanSupportLiveAudioEvent += (session_id, camera_id) => _NoAudio("CanSupportLiveAudio", session_id, camera_id, false);
            r.StartAuxRecordingEvent += camera_id => _SetAuxRecording(camera_id, true);
            r.StopAuxRecordingEvent += camera_id => _SetAuxRecording(camera_id, false);
            r.IsAuxRecordingEvent += camera_id => { lock (_sync) return _aux_recording.Contains(camera_id); };
            r.GetAuxRecodingFolderEvent += _GetAuxRecordingFolder;
        }
        #endregion

        #region Users
        /// <summary>
        /// A copy of the user with the session id kept for it, or null for an unknown name.
        /// </summary>
        public UserInformation GetUser(string username)
        {
            lock (_sync)
            {
                UserInformation user = _users.FirstOrDefault(u => _Is(u, username));
                if (user == null)
                    return null;
                if (!_session_ids.ContainsKey(user.Username))
                    _session_ids[user.Username] = Guid.NewGuid().ToString();
                UserInformation copy = user.Copy();
                copy.SessionID = _session_ids[user.Username];
                return copy;
            }
        }

        private bool _AddUser(UserInformation user)
        {
            lock (_sync)
            {
                bool added = !string.IsNullOrWhiteSpace(user.Username) && !_users.Any(u => _Is(u, user.Username));
                if (added)
                    _users.Add(user.Copy());
                return added;
            }
        }

        private bool _UpdateUser(string find_username, UserInformation user)
        {
            lock (_sync)
            {
                int index = _users.FindIndex(u => _Is(u, find_username));
                if (index > -1)
                {
                    _users[index] = user.Copy();
                    string session_id;
                    if (_session_ids.TryGetValue(find_username, out session_id))
                    {
                        _session_ids.Remove(find_username);
                        _session_ids[user.Username] = session_id;
                    }
                }
                return index > -1;
            }
        }

        private static bool _Is(UserInformation user, string username)
        {
            return string.Equals(user.Username, username, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region System
        private Monitor.DeviceInformation _GetSystemInformation()
        {
            ServerGeneralSettings general = _host.GetServerSettings();
            return new Monitor.DeviceInformation
            {
                Success = true,
                ErrorMessage = string.Empty,
                SerialNumber = general.SerialNumber,
                Version = _host.Setting("version"),
                InternalIP = string.Join(",", UDPBroadcast.GetHostIPAddresses()),
                ExternalIP = string.Empty,
                Port = _host.Setting("port"),
                MaximumCamerasSupported = _host.IntSetting("maxcameras"),
                LastUpdateTime = DateTimeOffset.Now.ToString("o"),
                MachineKey = Environment.MachineName,
                Data = new Dictionary<string, string> { { "sitename", general.SiteName } }
            };
        }

        private string _StartReverseTightVNC(string host, int port)
        {
            string reason = "No VNC server program runs here to call back " + host + ":" + port;
            _host.Record("StartReverseTightVNC", reason);
            return reason;
        }
        #endregion

        #region Audio
        private T _NoAudio<T>(string operation, string session_id, int camera_id, T answer)
        {
            _host.Record(operation, "No audio device here (session " + session_id + ", camera " + camera_id + ")");
            return answer;
        }

        private void _SetAuxRecording(int camera_id, bool recording)
        {
            lock (_sync)
            {
                if (recording)
                    _aux_recording.Add(camera_id);
                else
                    _aux_recording.Remove(camera_id);
            }
            _host.Record(recording ? "StartAuxRecording" : "StopAuxRecording", "Camera " + camera_id + ": no audio device records here");
        }

        private string _GetAuxRecordingFolder()
        {
            string folder = Path.Combine(_host.Setting("files"), _host.Constants.VIDEOCAPTURE.FOLDERS.VIDEO_AUX_AV_RECORD_FOLDER);
            Directory.CreateDirectory(folder);
            return folder;
        }
        #endregion
    }
}
