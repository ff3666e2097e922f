/*
 * Implements the database management UI helper against a remote server and turns failures into
 * neutral defaults instead of exceptions. Most reads go through CallProcedure and return
 * ResultData only when IsSuccess is set; otherwise they return an empty string, zero, an empty
 * list or an empty dictionary. GetSystemTable, BeginCreateDataPath and BeginExpandDataPath instead
 * call TheService directly after an IsConnected check, and they map any exception to the error
 * text "Connection Failure". BrowseForPath reuses the same owner window and connection to open a
 * remote folder browser. The constructor builds the client when the connection has none, and every
 * later call relies on that client.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.UI.FileFolderBrowser;

namespace ValriRen.RemoteAccess
{
    public class RemoteDatabaseManagementUIHelper: IDatabaseManagementUIHelper
    {
        private Window _owner_window;
        private ConnectionInformation _connection;
        public int RefreshIntervalMilliseconds { get { return _RefreshIntervalMilliseconds; } set { _RefreshIntervalMilliseconds = value; } }
        /// <summary>
        /// Default refresh interval is 5000 milliseconds (5 seconds); callers may change it through
        /// RefreshIntervalMilliseconds.
        /// </summary>
        private int _RefreshIntervalMilliseconds = 5000;

        public RemoteDatabaseManagementUIHelper(Window owner_window, ConnectionInformation connection)
        {
            _owner_window = owner_window;
            _connection = connection;
            // A client is built only when the shared connection lacks one, so helpers created on
            // the same connection keep the existing client.
            if (_connection.Client == null)
            {
                _connection.Client = ClientBuilder.Build(_connection, -1);
            }
        }

        public string GetFirstAvailableNonOSFixedDrive()
        {
            var results = this._connection.Client.CallProcedure<string>(
                    (IDataRequest service) =>
                    {
                        return service.GetFirstAvailableNonOSFixedDrive();
                    }
                );

            if (results.IsSuccess)
                return results.ResultData;

            // A failed call yields an empty string rather than an exception.
            return string.Empty;
        }

        public long GetFreeSpace(string path)
        {
            var results = this._connection.Client.CallProcedure<long>(
                (IDataRequest service) =>
                    {
                        return service.GetFreeSpace(path);
                    }
            );

            if (results.IsSuccess)
            {
                return results.ResultData;
            }

            // Zero free space is returned when the call fails, so a failure looks like a full
            // drive to the caller.
            return 0L;
        }

        public long CalculateSpaceToUse(long freespace, int percentage_to_use)
        {
            // Computed locally rather than on the server: the same arguments go to FileSystemIO,
            // so this step needs no connection.
            return new ValriRen.NVR.Database.LowLevel.FileSystemIO().CalculateSpaceToUse(freespace, percentage_to_use);
        }

        public bool BrowseForPath(out string selected_path)
        {
            // Preassigned so the out parameter holds an empty path when the dialog is cancelled.
            selected_path = string.Empty;

            var ui_helper = new RemoteFileBrowserUIHelper(this._owner_window, this._connection);
            
            var browser = new ValriRen.NVR.UI.FileFolderBrowser.WindowFileBrowser();
            browser.FileBrowserUIHelper = ui_helper;
            browser.ShowCreateFolderButton = true;
            browser.ShowDeleteButton = true;
            browser.ShowRenameButton = true;
            // The combined flags limit the listing to folders and fixed drives.
            browser.DisplayMode = FileBrowserDisplayItemType.Folder | FileBrowserDisplayItemType.Fixed;
            browser.Owner = this._owner_window;
            browser.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // After a modal WPF dialog closes, ShowDialog returns a non-null value (false when no
            // DialogResult was set), so .Value does not fail here.
            var status = browser.ShowDialog().Value;
            if (status)
            {
            	// The selected item is read only when the dialog returned true.
            	selected_path = browser.SelectedItem.Path;
            }

            return status;
        }

        public string GetDatabaseID()
        {
            var results = this._connection.Client.CallProcedure<string>(
                    (IDataRequest service) =>
                    {
                        return service.GetDatabaseID();
                    }
                );

            if (results.IsSuccess)
                return results.ResultData;

            return string.Empty;
        }

        public List<DatapathInformation> GetDatapaths()
        {
            var results = this._connection.Client.CallProcedure<List<DatapathInformation>>(
                    (IDataRequest service) =>
                    {
                        return service.GetDatapaths();
                    }
                );

            if (results.IsSuccess)
                return results.ResultData;

            return new List<DatapathInformation>();
        }

        public SystemTable GetSystemTable(string datapath, out string error)
        {
            SystemTable table = null;
            error = string.Empty;

            try
            {
                // When the client is not connected, the call is skipped and the method returns
                // null with an empty error, unlike the exception path, which sets "Connection
                // Failure".
                if (_connection.Client.IsConnected())
                {
                    // The server's own error text comes back through the out parameter.
                    table = _connection.Client.TheService.GetSystemTable(datapath, out error);
                }
            }
            catch (System.Exception)
            {
                // Any exception, not only a network one, is reported as a connection failure, and
                // any partial error text is replaced.
                table = null;
                error = "Connection Failure";
            }

            return table;
        }

        public long GetMinimumStorageSpaceRequired()
        {
            var results = this._connection.Client.CallProcedure<long>(
                (IDataRequest service) =>
                    {
                        return service.GetMinimumStorageSpaceRequired();
                    }
            );

            if (results.IsSuccess)
            {
                return results.ResultData;
            }

            return 0L;
        }

        public bool BeginCreateDataPath(string location, int percentage_of_freespace, out string datapath, out string error)
        {
            // Status and outputs start as false and empty, so a disconnected client gives false
            // with no datapath and no error.
            bool status = false;
            error = string.Empty;
            datapath = string.Empty;

            try
            {
                if (_connection.Client.IsConnected())
                {
                    // The percentage goes to the server unchanged; the new datapath and any error
                    // come back through the out parameters.
                    status = _connection.Client.TheService.BeginCreateDataPath(location, percentage_of_freespace, out datapath, out error);
                }
            }
            catch (System.Exception)
            {
                status = false;
                error = "Connection Failure";
            }

            return status;
        }

        public bool BeginExpandDataPath(string datapath, long freespace_to_use, out string error)
        {
            bool status = false;
            error = string.Empty;

            try
            {
                if (_connection.Client.IsConnected())
                {
                    // freespace_to_use is an absolute amount, such as a result of
                    // CalculateSpaceToUse, unlike the percentage that BeginCreateDataPath takes.
                    status = _connection.Client.TheService.BeginExpandDataPath(datapath, freespace_to_use, out error);
                }
            }
            catch (System.Exception)
            {
                status = false;
                error = "Connection Failure";
            }

            return status;
        }

        public bool DeleteDatapath(string datapath)
        {
            var results = this._connection.Client.CallProcedure<bool>(
                (IDataRequest service) =>
                    {
                        return service.DeleteDatapath(datapath);
                    }
            );

            // True only when the call succeeded and the server reported true; a transport failure
            // looks the same as a refused delete.
            return results.IsSuccess && results.ResultData;
        }

        public bool IsValidDatapath(string datapath)
        {
            var results = this._connection.Client.CallProcedure<bool>(
                (IDataRequest service) =>
                    {
                        return service.IsValidDatapath(datapath);
                    }
            );

            // Same rule as DeleteDatapath, so an unreachable server makes every datapath read as
            // invalid.
            return results.IsSuccess && results.ResultData;
        }

        public Dictionary<string, string> GetStatusInformation()
        {
            var results = this._connection.Client.CallProcedure<Dictionary<string, string>>(
                (IDataRequest service) =>
                {
                    // The service names this call GetDBStatusInfo; on failure an empty dictionary
                    // lets callers iterate without a null check.
                    return service.GetDBStatusInfo();
                }
            );

            if (results.IsSuccess)
                return results.ResultData;

            return new Dictionary<string, string>();
        }
    }
}
