/*
 * Serves a file and folder browser with remote file system operations; each one is sent over the
 * connection's client while a modal progress dialog runs. Each public operation packs its inputs
 * into a string-keyed dictionary, hands it to AsyncProgressDialog.ShowDialog together with a
 * private worker, and reads results back from the same dictionary afterwards. Workers report
 * progress and connection failures through the callback and write the "message", "success" or
 * "list" keys that the public method then casts. The constructor builds the connection's client
 * when none exists, so the workers can use it directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.UI.FileFolderBrowser;
using ValriRen.NVR.Networking;

namespace ValriRen.RemoteAccess
{
	public class RemoteFileBrowserUIHelper:IFileBrowserUIHelper
    {
    	private Window _owner_window;
    	private ConnectionInformation _connection;
    	/// <summary>
    	/// Appended to every non-blank path in GetItems; the default "*.*" matches all names.
    	/// </summary>
    	private string _Pattern = "*.*";
        /// <summary>
        /// When set, GetItems adds the HideNavigateBack flag to the requested item type.
        /// </summary>
        private bool _HideNavigateBack;
    	
        public string Pattern
		{ 
			get { return _Pattern; }
            set { _Pattern = value; }
		}
        
        public bool HideNavigateBack
		{ 
			get { return _HideNavigateBack; }
            set { _HideNavigateBack = value; }
		}
        
        public RemoteFileBrowserUIHelper(Window owner_window, ConnectionInformation connection)
        {
            _owner_window = owner_window;
            _connection = connection;
            if (_connection.Client == null)
            {
                _connection.Client = ClientBuilder.Build(_connection, -1);
            }
        }

        public bool CreateFolder(string path, string name, out string message)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["path"] = path;
            args["name"] = name;
            // Seeded to false so the bool cast after the dialog works even when the transport call
            // fails.
            args["success"] = false;

            AsyncProgressDialog.ShowDialog(_owner_window, this._AsyncCreateFolder, args);
            // Read after ShowDialog returns, from the keys the worker filled in.
            message = (string)args["message"];
            return (bool)args["success"];
        }

        private bool _AsyncCreateFolder(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)state;
            data["message"] = string.Empty;
            // A local is needed because an out argument cannot target a dictionary indexer; the
            // lambda captures this local and carries the server's message out through it.
            string message = string.Empty;

            async_cb("Creating Folder..." + data["name"]);
            var results = this._connection.Client.CallProcedure<bool>(
                (IDataRequest service) =>
                {
                    return service.CreateFolder((string)data["path"], (string)data["name"], out message);
                }
            );

            // On success the server's boolean decides "success"; on a transport failure "success"
            // stays false and "message" stays empty.
            if (results.IsSuccess)
            {
                data["message"] = message;
                data["success"] = results.ResultData;
            }
            else
            {
                async_cb("Connection Failure.");
            }

            // Returns transport success only; whether the folder was created is left in
            // data["success"].
            return results.IsSuccess;
        }

        public bool Delete(string path, out string message)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["path"] = path;
            args["success"] = false;

            AsyncProgressDialog.ShowDialog(_owner_window, this._AsyncDelete, args);
            message = (string)args["message"];
            return (bool)args["success"];
        }

        private bool _AsyncDelete(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)state;
            // Same pattern as _AsyncCreateFolder: "message" is written first so the caller's cast
            // finds the key even on failure.
            data["message"] = string.Empty;
            string message = string.Empty;

            async_cb("Deleting..." + data["path"]);

            var results = this._connection.Client.CallProcedure<bool>(
                (IDataRequest service) =>
                {
                    return service.Delete((string)data["path"], out message);
                }
            );

            if (results.IsSuccess)
            {
                data["message"] = message;
                data["success"] = results.ResultData;
            }
            else
            {
                async_cb("Connection Failure.");
            }

            return results.IsSuccess;
        }

        public List<FileBrowserDataItem> GetItems(int item_type, string path)
        {
            if(this._HideNavigateBack)
            {
                // The HideNavigateBack bit is forced on top of the caller's flags, e.g.
                // Folder|Fixed becomes Folder|Fixed|HideNavigateBack.
                item_type = item_type | (int)FileBrowserDisplayItemType.HideNavigateBack;
            }

            if (!string.IsNullOrWhiteSpace(path))
            {
                // A folder becomes a search pattern, e.g. "D:\Video" with "*.*" becomes
                // "D:\Video\*.*"; a blank path is sent unchanged.
                path = Path.Combine(path, _Pattern);
            }

            Dictionary<string, object> args = new Dictionary<string, object>();
            args["path"] = path;
            args["itemtype"] = item_type;
            AsyncProgressDialog.ShowDialog(_owner_window, this._AsyncGetItems, args);

            // The worker writes "list" on both branches, either the server's list or an empty one.
            return (List<FileBrowserDataItem>)args["list"];
        }

        private bool _AsyncGetItems(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)state;

            async_cb("Retreiving..." + (string)data["path"]);
            var results = this._connection.Client.CallProcedure<List<FileBrowserDataItem>>(
                (IDataRequest service) =>
                {
                    return service.GetItems((int)data["itemtype"], (string)data["path"]);
                }
            );

            if (results.IsSuccess)
            {
                data["list"] = results.ResultData;
            }
            else
            {
                // An empty list on failure keeps the caller's cast and any iteration working.
                data["list"] = new List<FileBrowserDataItem>();
                async_cb("Connection Failure.");
            }

            return results.IsSuccess;
        }

        public bool Rename(string path, string new_name, out string message)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["path"] = path;
            args["newname"] = new_name;
            args["success"] = false;

            AsyncProgressDialog.ShowDialog(_owner_window, this._AsyncRename, args);
            message = (string)args["message"];
            return (bool)args["success"];
        }

        private bool _AsyncRename(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)state;
            data["message"] = string.Empty;
            string message = string.Empty;

            // The status text shows the new name, not the path being renamed.
            async_cb("Renaming to..." + data["newname"]);

            var results = this._connection.Client.CallProcedure<bool>(
                (IDataRequest service) =>
                {
                    return service.Rename((string)data["path"], (string)data["newname"], out message);
                }
            );

            if (results.IsSuccess)
            {
                data["message"] = message;
                data["success"] = results.ResultData;
            }
            else
            {
                async_cb("Connection Failure.");
            }

            // As with the other workers, the result reflects transport success, and the rename
            // outcome sits in data["success"].
            return results.IsSuccess;
        }
    }
}
