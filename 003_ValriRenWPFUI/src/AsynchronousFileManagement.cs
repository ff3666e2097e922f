/*
 * Runs file and debug-log operations against the video clip server behind a modal progress dialog.
 * Each public method packs its inputs into a fresh AsynchronousFileManagementStateinfo and hands
 * that object, the matching private _Do worker and caption text to a ProgressSplash. It then
 * returns the result of ShowDialog. The worker gets the same state object as an untyped argument,
 * builds its own WCFClientHelper for IClipStatus from the VideoClipServer settings, calls one
 * service operation, and posts status text through the supplied delegate with BeginInvoke. Data
 * comes back only through the shared state object: the Files list for listings and the State slot
 * for the debug flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Net;
using System.ServiceModel;

using ValriRen.WCF.Utilities;
using VideoClipBuilder.Common;

using ValriRen.Server.Divis;
using DialogResult = System.Windows.Forms.DialogResult;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Holds no fields, so nothing carries over from one call to the next; each call builds its own
    /// state object, dialog and service helper.
    /// </summary>
    public class AsynchronousFileManagement
    {
        /// <summary>
        /// Carrier passed as the object argument of each ProgressSplashCallback; the public method
        /// fills it before opening the dialog, the worker casts it back and writes results into it,
        /// and the public method reads those results after ShowDialog returns.
        /// </summary>
        private class AsynchronousFileManagementStateinfo
        {
            private DivisHighLevelAPI.ConnectionParameters _serverInfo;
            /// <summary>
            /// Left null by the debug-log and debug-status methods, whose workers never read it;
            /// only the listing and deletion paths set it.
            /// </summary>
            private List<FileDateItem> _files;
            /// <summary>
            /// Untyped result slot; only the debug-status query uses it, storing a boxed bool that
            /// GetServerDebugStatus unboxes.
            /// </summary>
            private object _state;

            public DivisHighLevelAPI.ConnectionParameters ServerInfo
            {
                get { return _serverInfo; }
                set { _serverInfo = value; }
            }

            public List<FileDateItem> Files
            {
                get { return _files; }
                set { _files = value; }
            }

            public object State
            {
                get { return _state; }
                set { _state = value; }
            }
        }

        /// <summary>
        /// Holds just a file name, either one returned by the server's GetFiles or the one chosen
        /// for deletion.
        /// </summary>
        public class FileDateItem : Object
        {
            private string _filename;

            public string FileName
            {
                get { return _filename; }
                set { _filename = value; }
            }
        }

        /// <summary>
        /// The out list is created here and the same instance is stored in the state, so names the
        /// worker adds land in the caller's list by reference.
        /// </summary>
        public bool GetFileListing(Window MainWindow, DivisHighLevelAPI.ConnectionParameters server_info, out List<FileDateItem> files)
        {
            AsynchronousFileManagementStateinfo async_state = new AsynchronousFileManagementStateinfo();

            async_state.ServerInfo = server_info;
            files = new List<FileDateItem>();
            async_state.Files = files;

            ProgressSplash.ProgressSplashInitArgs progressArgs = new ProgressSplash.ProgressSplashInitArgs(MainWindow,
                                                                                                           WindowStartupLocation.CenterOwner,
                                                                                                           "[File List] Please Wait...",
                                                                                                           "Connecting...");

            ProgressSplash splash = new ProgressSplash();

            splash.Callback = new ProgressSplash.ProgressSplashCallback(_DoGetFileListing, async_state, progressArgs);

            // ShowDialog returns a nullable bool, and reading Value throws
            // InvalidOperationException if it is null, so the dialog has to end with a definite
            // result.
            bool bResult = splash.ShowDialog().Value;

            // On a false result files is not reset and still refers to the shared list, which is
            // empty unless the worker added names before an exception was thrown.
            if (bResult) files = async_state.Files;

            return bResult;
        }

        /// <summary>
        /// Wraps the single name in a one-item list because _DoDeleteFile reads only Files[0].
        /// </summary>
        public bool DeleteFile(Window MainWindow, DivisHighLevelAPI.ConnectionParameters server_info, string filename)
        {
            AsynchronousFileManagementStateinfo async_state = new AsynchronousFileManagementStateinfo();

            async_state.ServerInfo = server_info;
            async_state.Files = new List<FileDateItem>();

            FileDateItem file = new FileDateItem();
            file.FileName = filename;
            async_state.Files.Add(file);

            ProgressSplash.ProgressSplashInitArgs progressArgs = new ProgressSplash.ProgressSplashInitArgs(MainWindow,
                                                                                                           WindowStartupLocation.CenterOwner,
                                                                                                           "[File Delete] Please Wait...",
                                                                                                           "Connecting...");

            ProgressSplash splash = new ProgressSplash();

            splash.Callback = new ProgressSplash.ProgressSplashCallback(_DoDeleteFile, async_state, progressArgs);

            bool bResult = splash.ShowDialog().Value;

            return bResult;
        }

        /// <summary>
        /// Files stays null here; _DoCopyDebugFiles uses only ServerInfo, and success or failure is
        /// reported solely through the returned bool.
        /// </summary>
        public bool CopyDebugFiles(Window MainWindow, DivisHighLevelAPI.ConnectionParameters server_info)
        {
            AsynchronousFileManagementStateinfo async_state = new AsynchronousFileManagementStateinfo();

            async_state.ServerInfo = server_info;

            ProgressSplash.ProgressSplashInitArgs progressArgs = new ProgressSplash.ProgressSplashInitArgs(MainWindow,
                                                                                                           WindowStartupLocation.CenterOwner,
                                                                                                           "[Debug Copy] Please Wait...",
                                                                                                           "Connecting...");

            ProgressSplash splash = new ProgressSplash();

            splash.Callback = new ProgressSplash.ProgressSplashCallback(_DoCopyDebugFiles, async_state, progressArgs);

            bool bResult = splash.ShowDialog().Value;

            return bResult;
        }

        /// <summary>
        /// Like CopyDebugFiles, fills only ServerInfo and gets its answer solely from the dialog's
        /// return value.
        /// </summary>
        public bool DeleteDebugFiles(Window MainWindow, DivisHighLevelAPI.ConnectionParameters server_info)
        {
            AsynchronousFileManagementStateinfo async_state = new AsynchronousFileManagementStateinfo();

            async_state.ServerInfo = server_info;

            ProgressSplash.ProgressSplashInitArgs progressArgs = new ProgressSplash.ProgressSplashInitArgs(MainWindow,
                                                                                                           WindowStartupLocation.CenterOwner,
                                                                                                           "[Debug Delete] Please Wait...",
                                                                                                           "Connecting...");

            ProgressSplash splash = new ProgressSplash();

            splash.Callback = new ProgressSplash.ProgressSplashCallback(_DoDeleteDebugFiles, async_state, progressArgs);

            bool bResult = splash.ShowDialog().Value;

            return bResult;
        }

        public bool GetServerDebugStatus(Window MainWindow, DivisHighLevelAPI.ConnectionParameters server_info, out bool enabled)
        {
            AsynchronousFileManagementStateinfo async_state = new AsynchronousFileManagementStateinfo();

            async_state.ServerInfo = server_info;

            ProgressSplash.ProgressSplashInitArgs progressArgs = new ProgressSplash.ProgressSplashInitArgs(MainWindow,
                                                                                                           WindowStartupLocation.CenterOwner,
                                                                                                           "[Debug Status] Please Wait...",
                                                                                                           "Connecting...");

            ProgressSplash splash = new ProgressSplash();

            splash.Callback = new ProgressSplash.ProgressSplashCallback(_DoGetDebugStatus, async_state, progressArgs);

            // Preset to false so the out parameter is assigned on every path, including a false
            // dialog result.
            enabled = false;

            bool bResult = splash.ShowDialog().Value;

            // The unboxing cast needs a bool in State; the worker stores false before doing
            // anything else, so State is not null once it has run.
            if (bResult) enabled = (bool)async_state.State;

            return bResult;
        }

        /// <summary>
        /// Reports only whether the toggle call went through, not the resulting setting; call
        /// GetServerDebugStatus afterwards to learn it.
        /// </summary>
        public bool ToggleServerDebugStatus(Window MainWindow, DivisHighLevelAPI.ConnectionParameters server_info)
        {
            AsynchronousFileManagementStateinfo async_state = new AsynchronousFileManagementStateinfo();

            async_state.ServerInfo = server_info;

            ProgressSplash.ProgressSplashInitArgs progressArgs = new ProgressSplash.ProgressSplashInitArgs(MainWindow,
                                                                                                           WindowStartupLocation.CenterOwner,
                                                                                                           "[Debug Status] Please Wait...",
                                                                                                           "Connecting...");

            ProgressSplash splash = new ProgressSplash();

            splash.Callback = new ProgressSplash.ProgressSplashCallback(_DoToggleDebugStatus, async_state, progressArgs);

            bool bResult = splash.ShowDialog().Value;

            return bResult;
        }

        /// <summary>
        /// Returns true when GetFiles returned a non-empty array without an exception, even if
        /// every entry was null or empty and nothing was added to the list.
        /// </summary>
        private bool _DoGetFileListing(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool bResult = false;
            string strFeedback = "FATAL ERROR: 00012, Required Paramater Not Set.";

            AsynchronousFileManagementStateinfo async_state = (AsynchronousFileManagementStateinfo)state;

            strFeedback = "Retreiving File List...";
            // BeginInvoke starts the delegate asynchronously and does not wait for it, so this
            // method carries on while the status text is being delivered.
            async_cb.BeginInvoke(strFeedback, null, null);

            // A new helper for every call, configured from the VideoClipServer entry of the
            // connection parameters; every worker repeats these same four settings.
            WCFClientHelper<IClipStatus> _serviceHelper = new WCFClientHelper<IClipStatus>();

            _serviceHelper.IPAddress = async_state.ServerInfo.VideoClipServer.IPAddress;
            _serviceHelper.Port = async_state.ServerInfo.VideoClipServer.Port;
            _serviceHelper.ServiceName = async_state.ServerInfo.VideoClipServer.ServiceName;
            _serviceHelper.ConnectionRetries = 0;

            // When not connected the try block is skipped, bResult stays false and only the
            // failure message below is posted.
            if (_serviceHelper.IsConnected())
            {
                try
                {
                    // A null array here would throw on Length inside the try and end as an
                    // ordinary failure.
                    string[] files = _serviceHelper.TheService.GetFiles();

                    if (files.Length > 0)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            // Null or empty names are skipped; for example {"a.mp4", "", null,
                            // "b.mp4"} adds two items and still returns true.
                            if (!String.IsNullOrEmpty(files[i]))
                            {
                                FileDateItem file = new FileDateItem();
                                file.FileName = files[i];
                                async_state.Files.Add(file);
                            }
                        }

                        bResult = true;
                        strFeedback = "Finished.";
                    }
                    else
                    {
                        // An empty array counts as failure, so "No Files Found" is posted and then
                        // followed by the generic failure message below.
                        bResult = false;
                        strFeedback = "No Files Found";
                    }

                    async_cb.BeginInvoke(strFeedback, null, null);
                }
                catch (Exception)
                {
                }
            }

            // Every false outcome, whether no connection, an exception or an empty listing, posts
            // this message last.
            if (!bResult)
            {
                strFeedback = "Failed to retreive file list.";
                async_cb.BeginInvoke(strFeedback, null, null);
            }

            return bResult;
        }

        /// <summary>
        /// Deletes only the first entry of async_state.Files; any further entries are ignored.
        /// </summary>
        private bool _DoDeleteFile(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool bResult = false;
            string strFeedback = "ERROR: No File Selected.";

            AsynchronousFileManagementStateinfo async_state = (AsynchronousFileManagementStateinfo)state;

            // With an empty list no connection is attempted and the initial "No File Selected"
            // text is what gets posted.
            if (async_state.Files.Count > 0)
            {
                strFeedback = "Deleting File : " + async_state.Files[0].FileName;
                async_cb.BeginInvoke(strFeedback, null, null);

                WCFClientHelper<IClipStatus> _serviceHelper = new WCFClientHelper<IClipStatus>();

                _serviceHelper.IPAddress = async_state.ServerInfo.VideoClipServer.IPAddress;
                _serviceHelper.Port = async_state.ServerInfo.VideoClipServer.Port;
                _serviceHelper.ServiceName = async_state.ServerInfo.VideoClipServer.ServiceName;
                _serviceHelper.ConnectionRetries = 0;

                // If the connection fails, strFeedback still holds the "Deleting File" text, so
                // that same text is posted again and false is returned.
                if (_serviceHelper.IsConnected())
                {
                    try
                    {
                        // The service's own bool decides success, and an exception is reported
                        // with the same text as a false return.
                        bResult = _serviceHelper.TheService.DeleteFile(async_state.Files[0].FileName);

                        if (bResult)
                            strFeedback = "File Deleted Successfully.";
                        else
                            strFeedback = "Failed To Delete File.";
                    }
                    catch (Exception)
                    {
                        strFeedback = "Failed To Delete File.";
                    }
                }
            }

            // One final post covers all outcomes: no file selected, no connection, or the service
            // result.
            async_cb.BeginInvoke(strFeedback, null, null);

            return bResult;
        }

        /// <summary>
        /// Asks the server to run CopyDebugLogs and ends in one of three ways: success text,
        /// strError for a false return or an exception, or "Connection Failure." when no connection
        /// is made.
        /// </summary>
        private bool _DoCopyDebugFiles(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            string strError = "Failed To Copy Debug Files.";
            bool bResult = false;
            string strFeedback = "Connecting...";

            AsynchronousFileManagementStateinfo async_state = (AsynchronousFileManagementStateinfo)state;

            async_cb.BeginInvoke(strFeedback, null, null);

            WCFClientHelper<IClipStatus> _serviceHelper = new WCFClientHelper<IClipStatus>();

            _serviceHelper.IPAddress = async_state.ServerInfo.VideoClipServer.IPAddress;
            _serviceHelper.Port = async_state.ServerInfo.VideoClipServer.Port;
            _serviceHelper.ServiceName = async_state.ServerInfo.VideoClipServer.ServiceName;
            _serviceHelper.ConnectionRetries = 0;

            if (_serviceHelper.IsConnected())
            {
                strFeedback = "Copying Debug Files...";
                async_cb.BeginInvoke(strFeedback, null, null);

                try
                {
                    bResult = _serviceHelper.TheService.CopyDebugLogs();

                    if (bResult)
                        strFeedback = "Debug Files Copied Successfully.";
                    else
                        strFeedback = strError;
                }
                catch (Exception)
                {
                    strFeedback = strError;
                }
            }
            else
                strFeedback = "Connection Failure.";

            // The final status is posted once on every path, after the "Copying Debug Files..."
            // message when a connection was made.
            async_cb.BeginInvoke(strFeedback, null, null);

            return bResult;
        }

        /// <summary>
        /// Follows the same pattern as _DoCopyDebugFiles but calls DeleteDebugLogs, with the same
        /// three endings and the same false default.
        /// </summary>
        private bool _DoDeleteDebugFiles(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool bResult = false;
            string strError = "Failed To Delete Debug Files.";
            string strFeedback = "Connecting...";

            AsynchronousFileManagementStateinfo async_state = (AsynchronousFileManagementStateinfo)state;

            async_cb.BeginInvoke(strFeedback, null, null);

            WCFClientHelper<IClipStatus> _serviceHelper = new WCFClientHelper<IClipStatus>();

            _serviceHelper.IPAddress = async_state.ServerInfo.VideoClipServer.IPAddress;
            _serviceHelper.Port = async_state.ServerInfo.VideoClipServer.Port;
            _serviceHelper.ServiceName = async_state.ServerInfo.VideoClipServer.ServiceName;
            _serviceHelper.ConnectionRetries = 0;

            if (_serviceHelper.IsConnected())
            {
                strFeedback = "Deleting Debug Files...";
                async_cb.BeginInvoke(strFeedback, null, null);

                try
                {
                    bResult = _serviceHelper.TheService.DeleteDebugLogs();

                    if (bResult)
                        strFeedback = "Debug Files Deleted Successfully.";
                    else
                        strFeedback = strError;
                }
                catch (Exception)
                {
                    strFeedback = strError;
                }
            }
            else
                strFeedback = "Connection Failure.";

            async_cb.BeginInvoke(strFeedback, null, null);

            return bResult;
        }

        /// <summary>
        /// Succeeds whenever the query does not throw; the flag goes into State rather than the
        /// return value, so a server reporting debug as off still yields true.
        /// </summary>
        private bool _DoGetDebugStatus(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            string strError = "Failed To Get Debug Status.";
            bool bResult = false;
            string strFeedback = "Connecting...";

            AsynchronousFileManagementStateinfo async_state = (AsynchronousFileManagementStateinfo)state;

            // Set first so State holds a boxed bool even when the connection or the query fails
            // before the real value is stored.
            async_state.State = false;

            async_cb.BeginInvoke(strFeedback, null, null);

            WCFClientHelper<IClipStatus> _serviceHelper = new WCFClientHelper<IClipStatus>();

            _serviceHelper.IPAddress = async_state.ServerInfo.VideoClipServer.IPAddress;
            _serviceHelper.Port = async_state.ServerInfo.VideoClipServer.Port;
            _serviceHelper.ServiceName = async_state.ServerInfo.VideoClipServer.ServiceName;
            _serviceHelper.ConnectionRetries = 0;

            if (_serviceHelper.IsConnected())
            {
                strFeedback = "Getting Debug Status...";
                async_cb.BeginInvoke(strFeedback, null, null);

                try
                {
                    // Stored boxed in the object slot; GetServerDebugStatus casts it back to bool
                    // only after a true dialog result.
                    async_state.State = _serviceHelper.TheService.GetServerDebugStatus();
                    bResult = true;

                    strFeedback = "Queried Debug Status Successfully.";
                }
                catch (Exception)
                {
                    strFeedback = strError;
                }
            }
            else
                strFeedback = "Connection Failure.";
                
            async_cb.BeginInvoke(strFeedback, null, null);

            return bResult;
        }

        /// <summary>
        /// Unlike the copy and delete workers, success here means only that ToggleServerDebugStatus
        /// returned without throwing, since the call yields no value to check.
        /// </summary>
        private bool _DoToggleDebugStatus(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            string strError = "Failed To Toggle Debug Status.";
            bool bResult = false;
            string strFeedback = "Connecting...";

            AsynchronousFileManagementStateinfo async_state = (AsynchronousFileManagementStateinfo)state;

            async_cb.BeginInvoke(strFeedback, null, null);

            WCFClientHelper<IClipStatus> _serviceHelper = new WCFClientHelper<IClipStatus>();

            _serviceHelper.IPAddress = async_state.ServerInfo.VideoClipServer.IPAddress;
            _serviceHelper.Port = async_state.ServerInfo.VideoClipServer.Port;
            _serviceHelper.ServiceName = async_state.ServerInfo.VideoClipServer.ServiceName;
            _serviceHelper.ConnectionRetries = 0;

            if (_serviceHelper.IsConnected())
            {
                strFeedback = "Toggling Debug Status...";
                async_cb.BeginInvoke(strFeedback, null, null);

                try
                {
                    _serviceHelper.TheService.ToggleServerDebugStatus();
                    bResult = true;

                    strFeedback = "Debug Status Toggled Successfully.";
                }
                catch (Exception)
                {
                    strFeedback = strError;
                }
            }
            else
                strFeedback = "Connection Failure.";

            async_cb.BeginInvoke(strFeedback, null, null);

            return bResult;
        }
    }
}
