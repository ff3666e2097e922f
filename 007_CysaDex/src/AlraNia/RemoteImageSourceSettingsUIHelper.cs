using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.UI.ImageSourceSettings;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.RemoteAccess;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace AlraNia
{
    /// <summary>
    /// The UI helper for the client server model
    /// </summary> 
    public class RemoteImageSourceSettingsUIhelper : IImageSourceSettingsUIHelper
    {
        private ONVIFImageSettingsManager _om;
        private Window _owner;
        private RemoteProcedureCalls _RPC;
        private int _camera_id = -1;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">The owning window</param>
        public RemoteImageSourceSettingsUIhelper(Window owner, int camera_id, ConnectionInformation connection)
        {
            _owner = owner;
            _camera_id = camera_id;
            // The RPC object is built with no owner window; dialogs are instead owned through
            // _owner in the progress dialog.
            _RPC = new ValriRen.RemoteAccess.RemoteProcedureCalls((Window)null, connection);
            // A client is built only when the connection has none, so an existing client is reused
            // and shared.
            if (connection.Client == null)
            {
                connection.Client = ClientBuilder.Build(connection, -1);
            }
        }
        /// <summary>
        /// Ask the UI helper to load the settings.
        /// </summary>
        /// <returns>True if success, false otherwise</returns>
        public bool LoadSettings()
        {
            // The read runs under a progress dialog; true is returned only when the reply converts
            // into ranges and settings.
            return AsyncProgressDialog.ShowDialog(_owner, (state, async_cb) =>
            {
                async_cb("Reading Camera Settings...");
                List<Dictionary<string, List<int>>> ranges;
                List<Dictionary<string, int>> settings;
                if (ONVIFImageSettingsManager.ConvertFrom(_RPC.LoadImageSettings(_camera_id), out ranges, out settings))
                {
                    // _om is set only on a successful load; the other members use it directly, so
                    // LoadSettings must succeed before any of them is called.
                    _om = new ONVIFImageSettingsManager(ranges, settings);
                    return true;
                }
                return false;
            }, null);
        }
        /// <summary>
        /// Ask the UI helper to apply the settings.
        /// </summary>
        /// <returns>True if success, false otherwise</returns>
        public bool ApplySettings()
        {
            return AsyncProgressDialog.ShowDialog(_owner, (state, async_cb) =>
            {
                async_cb("Applying Settings To Camera...");
                Dictionary<string, int> settings = new Dictionary<string, int>();
                var options = _om.GetOptions();
                // Every option is read back from the manager, so the whole current set is sent to
                // the camera, not just the changed ones.
                foreach (string option in options)
                {
                    settings[option] = _om.GetSetting(option);
                }
                return _RPC.SaveImageSettings(_camera_id, ONVIFImageSettingsManager.ConvertTo(settings));
            }, null);
        }
        /// <summary>
        /// Get the default value to use for a setting
        /// </summary>
        /// <param name="option">The setting name as a string</param>
        /// <returns>The default value to use for a setting</returns>
        public int GetDefault(string option)
        {
            List<int> ranges = _om.GetRange(option);
            // The default is half of the last value in the range, for example a range ending at
            // 100 gives 50; an empty range gives 0.
            return ranges.LastOrDefault() / 2;
        }
        /// <summary>
        /// Return a list of the settings by description
        /// </summary>
        public List<string> GetOptions()
        {
            return _om.GetOptions();
        }
        /// <summary>
        /// Return the range of values for a setting
        /// </summary>
        /// <param name="option"></param>
        public List<int> GetRange(string option)
        {
            return _om.GetRange(option);
        }
        /// <summary>
        /// Return the value of a setting
        /// </summary>
        /// <param name="option"></param>
        public int GetSetting(string option)
        {
            return _om.GetSetting(option);
        }
        /// <summary>
        /// Set the value of a given option
        /// </summary>
        /// <param name="option">The setting by name</param>
        /// <param name="setting">The value to set</param>
        public void SetSetting(string option, int setting)
        {
            _om.SetSetting(option, setting);
        }
    }
}
