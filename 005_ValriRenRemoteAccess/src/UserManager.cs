/*
 * Runs user account operations against a remote service, most of them on a worker while a modal
 * progress dialog is shown over OwnerWindow. Client must be set before any call because every
 * worker uses it, and only the connection-information GetUser overload has a path that runs
 * without a window. Public methods pass their inputs to the worker as the dialog's state object
 * and read results back from the same dictionary or list after the worker fills it. Each worker
 * calls TheService or CallProcedure, reports failures through the callback and turns any exception
 * into a false status.
 */
using System;
using System.Collections.Generic;

using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.ProgressUI;
using System.Windows;
using ValriRen.WCF.Utilities;
using ValriRen.NVR.UserAccess;

namespace ValriRen.RemoteAccess
{
    public class UserManager
    {
        public WCFClientHelper<IDataRequest> Client { get; set; }
        public Window OwnerWindow { get; set; }

        public bool Add(UserInformation user)
        {
            // The bool returned by ShowDialog is taken as the outcome of the add.
            return AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncAdd, user);
        }

        private bool _AsyncAdd(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool status = false;
            UserInformation user = (UserInformation)state;

            async_cb("Adding User : " + user.Username);
            try
            {
                // When the client is not connected, status stays false and no failure message is
                // shown.
                if (Client.IsConnected())
                {
                    status = Client.TheService.AddUser(user);
                    // A reachable server that refuses the user gives false with its own message,
                    // distinct from the connection failure text below.
                    if (status == false)
                    {
                        async_cb("Failed To Add User : " + user.Username);
                    }
                }
            }
            catch (Exception)
            {
                async_cb("Connection Failed");
                status = false;
            }

            return status;
        }

        public List<UserInformation> GetUsers()
        {
            List<UserInformation> users = new List<UserInformation>();
            // The worker fills this list in place and the dialog's result is ignored, so a failed
            // fetch returns an empty list rather than null.
            AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncGetUsers, users);
            return users;
        }

        private bool _AsyncGetUsers(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool status = false;
            List<UserInformation> dest_list = (List<UserInformation>)state;

            async_cb("Getting List Of Users...");
            List<UserInformation> users = new List<UserInformation>();
            try
            {
                if (Client.IsConnected())
                {
                    users = Client.TheService.GetUsers();
                    status = true;
                }
            }
            catch (Exception)
            {
                async_cb("Connection Failed");
                status = false;
            }

            if (status)
            {
                // Users are copied into the caller's list only after the call returned, so the
                // list stays empty on any failure.
                dest_list.AddRange(users);
            }

            return status;
        }

        public bool IsAnyAdminUserLeft(string ignore_this_username)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["ignore_this_username"] = ignore_this_username;
            // True requires both a successful dialog and a server answer of true; any failure
            // reads as no admin left.
            bool ret_val = AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncIsAnyAdminUserLeft, dict);
            if (ret_val)
            {
                // "result" is written only when the worker's status is true, so it is read only
                // after a true dialog result.
                ret_val = (bool)dict["result"];
            }
            return ret_val;
        }

        private bool _AsyncIsAnyAdminUserLeft(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool status = false, ret_val = false;
            Dictionary<string, object> dict = (Dictionary<string, object>)state;

            async_cb("Checking User List...");
            
            try
            {
                if (Client.IsConnected())
                {
                    ret_val = Client.TheService.IsAnyAdminUserLeft((string)dict["ignore_this_username"]);
                    dict["result"] = ret_val;
                    status = true;
                }
            }
            catch (Exception)
            {
                async_cb("Connection Failed");
                status = false;
            }

            return status;
        }

        public void Remove(string username)
        {
            // The dialog's result is discarded, so the caller is not told whether the removal
            // happened.
            AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncRemove, username);
        }

        private bool _AsyncRemove(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool status = false;
            string username = (string)(state);

            async_cb("Removing User : " + username);

            try
            {
                if (Client.IsConnected())
                {
                    // RemoveUser's result is not used; success here means only that the call did
                    // not throw.
                    Client.TheService.RemoveUser(username);
                    status = true;
                }
            }
            catch (Exception)
            {
                async_cb("Connection Failed");
                status = false;
            }

            return status;
        }

        public bool Update(string find_username, UserInformation user)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["find_username"] = find_username;
            // Both values travel in one dictionary because the worker receives a single state
            // object.
            dict["user"] = user;

            return AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncUpdate, dict);
        }

        private bool _AsyncUpdate(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool status = false;
            Dictionary<string, object> dict = (Dictionary<string, object>)(state);

            async_cb("Updating User : " + (string)dict["find_username"]);

            try
            {
                if (Client.IsConnected())
                {
                    status = Client.TheService.UpdateUser((string)dict["find_username"], (UserInformation)dict["user"]);
                }
            }
            catch (Exception)
            {
                async_cb("Connection Failed");
                status = false;
            }

            return status;
        }

        public void ReloadCurrentUserAtServer()
        {
            // No state is needed, so null is passed.
            AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncReloadCurrentUserAtServer, null);
        }

        private bool _AsyncReloadCurrentUserAtServer(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool status = false;

            async_cb("Updating Server...");
            try
            {
                if (Client.IsConnected())
                {
                    Client.TheService.ReloadCurrentUserAtServer();
                    status = true;
                }
            }
            catch (Exception)
            {
                async_cb("Connection Failed");
                status = false;
            }

            return status;
        }

        public bool GetUser(string username, string password, out UserInformation user)
        {
            user = null;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["username"] = username;
            dict["password"] = password;
            dict["user"] = null;
            // The subtitle here is the fixed literal shown as is, whereas the other overload
            // inserts the real host.
            bool ret_val = AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncGetUser, dict, "Please Wait, Connecting...", "Connecting to...ipaddress");
            if (ret_val)
            {
                user = (UserInformation)dict["user"];
            }
            return ret_val;
        }

        public bool GetUser(ConnectionInformation connection_info, out UserInformation user)
        {
            user = null;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["username"] = connection_info.User.Username;
            dict["password"] = connection_info.User.Password;
            dict["user"] = null;
            bool ret_val = false;
            
            // Without an owner window, the worker runs directly on the calling thread with a null
            // callback, which _AsyncGetUser checks before each report.
            if(OwnerWindow != null)
            {
                ret_val = AsyncProgressDialog.ShowDialog(OwnerWindow, this._AsyncGetUser, dict, "Please Wait, Connecting...", "Connecting to..." + connection_info.Host);
            }
            else
            {
                ret_val = this._AsyncGetUser(dict, null);
            }
            
            if (ret_val)
            {
                user = (UserInformation)dict["user"];
            }
            
            return ret_val;
        }
        
        private bool _AsyncGetUser(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool status = false;
            Dictionary<string, object> dict = (Dictionary<string, object>)state;

            // The client's retry count is saved, set to 3 for this login call and restored
            // afterwards, so other calls keep their own setting.
            int number_of_attempts = this.Client.ConnectionRetries;
            this.Client.ConnectionRetries = 3;
            var results = this.Client.CallProcedure<UserInformation>(
                (IDataRequest service) =>
                {
                    return service.GetUser((string)dict["username"]);
                }
            );

            this.Client.ConnectionRetries = number_of_attempts;
            if (results.IsSuccess)
            {
                if (results.ResultData != null)
                {
                    // The password is checked here on the client by comparing the entered text
                    // with the password the server returned for that username.
                    if ((string)dict["password"] == results.ResultData.Password)
                    {
                        // A correct password is still refused without the RemoteAccess authority,
                        // and a separate message says so.
                        if (results.ResultData.IsAuthorized(UserAuthority.RemoteAccess))
                        {
                            dict["user"] = results.ResultData;
                            status = true;
                        }
                        else if (async_cb != null)
                        {
                            async_cb("User Not Authorized For Remote Access");
                        }
                    }
                    else if (async_cb != null)
                    {
                        async_cb("Invalid Username or Password");
                    }
                }
                else if (async_cb != null)
                {
                    async_cb("Invalid Username or Password");
                }
            }
            else
            {
                // Only a communication failure records ErrorMessage on the client, prefixed with
                // "Communication Error, "; other failure kinds leave it unchanged.
                if (results.Result == ServiceResultType.CommunicationFailure)
                {
                    this.Client.ErrorMessage = "Communication Error, " + results.ExtendedMessage;
                }

                if (async_cb != null)
                {
                    // The failure text names the endpoint as host:port, then adds the extended
                    // message on a new line.
                    async_cb("Failed To Connect To " + this.Client.IPAddress + ":" + this.Client.Port.ToString() + System.Environment.NewLine + results.ExtendedMessage);
                }
            }

            return status;
        }
    }
}
