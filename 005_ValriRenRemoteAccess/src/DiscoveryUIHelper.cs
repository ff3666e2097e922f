/*
 * Implements device discovery for a connected recorder by forwarding most requests to the
 * RemoteProcedureCalls instance supplied at construction. The PTZ template methods open a remote
 * file browser dialog, owned by the RPC object's window, to choose where a template is read from
 * or saved to. The manufacturer URL list is read from a local file rather than over the
 * connection. GetNVRDevices switches between the RPC object's own device list and a routed query
 * through a given connection.
 */
using System.Collections.Generic;
using System.Windows;
using ValriRen.NVR;
using ValriRen.NVR.UI.FileFolderBrowser;
using ValriRen.Utilities.File;
using ValriRen.NVR.Networking;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.RemoteAccess
{
    public class DiscoveryUIHelper : IDiscoveryUIHelper
    {
        private RemoteProcedureCalls _rpc;

        public DiscoveryUIHelper(RemoteProcedureCalls rpc)
        {
            _rpc = rpc;
        }
        public List<CaptureDevice> GetDiscoveredDevices()
        {
            return _rpc.GetDiscoveredDevices();
        }

        public bool IsDiscovering()
        {
            return _rpc.IsDiscovering();
        }

        public void StartDiscovery(int discover_device_type)
        {
            _rpc.StartDiscovery(discover_device_type);
        }

        public void StopDiscovery()
        {
            _rpc.StopDiscovery();
        }

        public List<KeyValuePair<string, string>> GetPreviousONVIFUserPass()
        {
            return _rpc.GetPreviousONVIFUserPass();
        }

        public void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> userpasslist)
        {
            _rpc.SetPreviousONVIFUserPass(userpasslist);
        }

        /// <summary>
        /// The owner window argument is not passed on; only the device and the progress-dialog flag
        /// reach the RPC call.
        /// </summary>
        public CaptureDevice GetDeviceSteams(CaptureDevice device, bool display_progress_dlg_error, Window owner)
        {
            return _rpc.GetDeviceSteams(device, display_progress_dlg_error);
        }

        public List<CaptureDevice> GetDeviceDiscoveryCache(int discover_device_type)
        {
            return _rpc.GetDeviceDiscoveryCache(discover_device_type);
        }

        public CaptureDevice GetDeviceSteamsCache(CaptureDevice device)
        {
            return _rpc.GetDeviceSteamsCache(device);
        }

        /// <summary>
        /// Returns an empty string when the RPC object has no owner window or connection, or when
        /// the dialog is not confirmed; type is used as the file pattern for the listing.
        /// </summary>
        public string GetPTZTemplate(string type)
        {
            string template = string.Empty;
            if (_rpc.GetOwnerWindow() != null && _rpc.GetConnection() != null)
            {
                var dlg = new WindowFileBrowser();
                var uihelper = new RemoteFileBrowserUIHelper(_rpc.GetOwnerWindow(), _rpc.GetConnection());
                uihelper.Pattern = type;
                dlg.FileBrowserUIHelper = uihelper;
                dlg.ShowCreateFolderButton = false;
                dlg.ShowDeleteButton = true;
                dlg.ShowRenameButton = true;
                dlg.DisplayMode = FileBrowserDisplayItemType.Files;
                dlg.Owner = _rpc.GetOwnerWindow();
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Only a true dialog result loads the chosen file's template through
                // PTZGetTemplate.
                if (dlg.ShowDialog().Value)
                {
                    var selected = dlg.SelectedItem.Path;
                    template = _rpc.PTZGetTemplate(selected);
                }
            }
            return template;
        }

        /// <summary>
        /// Returns false if the owner window or connection is missing, the dialog is cancelled, the
        /// file name is blank, or the RPC save reports failure.
        /// </summary>
        public bool SetPTZTemplate(string type, string template)
        {
            bool result = false;
            if (_rpc.GetOwnerWindow() != null && _rpc.GetConnection() != null)
            {
                var dlg = new WindowFileBrowser();
                var uihelper = new RemoteFileBrowserUIHelper(_rpc.GetOwnerWindow(), _rpc.GetConnection());
                uihelper.Pattern = type;
                dlg.FileBrowserUIHelper = uihelper;
                dlg.ShowCreateFolderButton = true;
                dlg.ShowDeleteButton = true;
                dlg.ShowRenameButton = true;
                // The proposed name is "Template 1." plus the HTTP PTZ configuration extension;
                // the name read back from SaveAs afterwards is the one used.
                dlg.SaveAs = "Template 1." + new Constants().PTZ.CONFIGURATION_FILE_EXTENTIONS.HTTP_PTZ;
                dlg.DisplayMode = FileBrowserDisplayItemType.Files;
                dlg.Owner = _rpc.GetOwnerWindow();
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                result = dlg.ShowDialog().Value;
                if (result)
                {
                    result = (!string.IsNullOrWhiteSpace(dlg.SaveAs));
                }
                if (result)
                {
                    // Characters not allowed in file names are removed before the name is joined
                    // with the selected item's path to form the remote target.
                    var file = FileTools.RemoveInvalidFileNameChars(dlg.SaveAs);
                    var selected = System.IO.Path.Combine(dlg.SelectedItem.Path, file);
                    result = _rpc.PTZSetTemplate(selected, template);
                }
            }
            return result;
        }

        public List<ManufacturerDeviceURLDatabase.ManufacturerDevice> GetManufacturerURLDatabase()
        {
            var constants = new Constants();
            // The system config folder is tried first; if the file is not there, the copy in the
            // application's base directory is used without a further existence check.
            var file = System.IO.Path.Combine(constants.APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER, constants.APPLICATION.FILENAMES.MANUFACTURER_URLS);
            if (!System.IO.File.Exists(file)) { file = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, constants.APPLICATION.FILENAMES.MANUFACTURER_URLS); }
            return ManufacturerDeviceURLDatabase.LoadManufacturerCameraData(file);
        }

        /// <summary>
        /// With no connection, the RPC object's own devices are filtered to those whose ACTIVE
        /// property is true, and a device without that property counts as inactive. With a
        /// connection, the active list is requested through that connection instead.
        /// </summary>
        public List<CaptureDevice> GetNVRDevices(ConnectionInformation connection)
        {
            if (connection == null)
            {
                var ll = _rpc.LoadDevices();
                var result = new List<CaptureDevice>();
                foreach (var dev in ll)
                {
                    if (dev.Properties.Get<bool>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false))
                    {
                        result.Add(dev);
                    }
                }
                return result;
            }
            else
            {
                return _rpc.RoutedGetActiveDeviceList(connection);
            }
        }

        public ServerGeneralSettings GetNVRSettings(ConnectionInformation connection)
        {
            return _rpc.RoutedGetServerSettings(connection);
        }
    }
}
