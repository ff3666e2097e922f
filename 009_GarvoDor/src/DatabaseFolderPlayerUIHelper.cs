/*
 * Loads a recording folder into a new LocalDatabaseFolderPlayer, which every other member of this
 * partial class then uses through _player. With an owner window the load runs through a
 * cancellable progress dialog; without one it runs directly on the calling thread. Each load
 * detaches this helper's frame handlers from the previous player and attaches them to the new one.
 * The busy flag also declared here is shared with the frame-event code.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Database;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System.Windows.Controls;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities.UI;
using ValriRen.NVR.Logging;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UserAccess;
using ValriRen.Utilities.StringManipulation;

namespace GarvoDor
{
    public partial class DatabaseFolderPlayerUIHelper : ValriRen.NVR.VideoDatabase.IPlayerUIHelper, IFileOrFolderPlayerActions, IFolderPlayerUIHelperActions
    {
        #region Public Provide Interface 
        /// <summary>
        /// Returns the dialog's outcome or, without a window, the direct result of _AsyncLoadFile,
        /// which is true once the player is constructed.
        /// </summary>
        public bool LoadFolder(Window owner_window, string folder)
        {
            bool result = false;

            if (owner_window != null)
            {
                // The folder travels to _AsyncLoadFile as the dialog's State object.
                result = AsyncProgressDialog.ShowDialog
                    (new ProgressDialogInitArgs()
                    {
                        SupportsCancellation = true,
                        State = folder,
                        WindowSize = new System.Windows.Size(280, 330),
                        Owner = owner_window,
                        DisplayFailureMessage = true,
                        FailureMessage = "Failed To Process Folder",
                        DisplaySuccessMessage = false,
                        CancellationMessage = "Operation cancelled by user.",
                        Callback = _AsyncLoadFile,
                        DisplayCancellationMessage = true
                    } //  will assume that both messages ok and cancel have been handled.
                    );
            }
            else
            {
                // A null callback means no progress text is reported.
                result = _AsyncLoadFile(folder, null);
            }

            return result;
        }

        /// <summary>
        /// When loading a new file by way of Open, then you must detach and disconnect from your player.
        /// </summary>
        private bool _AsyncLoadFile(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            if (async_cb != null)
            {
                async_cb("Reading...");
            }

            // Detaching the old player stops it from raising frames through this helper after it
            // is replaced.
            if (_player != null)
            {
                _player.BeforeGotFrame -= new EventHandler<SearchFrameInformationArgs>(_player_BeforeGotFrame);
                _player.GotFrame -= new EventHandler<SearchFrameInformationArgs>(_player_GotFrame);
            }

            // state must be the folder path string, or the cast throws.
            _player = new LocalDatabaseFolderPlayer((string)state);

            // Removing before adding keeps at most one subscription of each handler on the new
            // player.
            _player.BeforeGotFrame -= new EventHandler<SearchFrameInformationArgs>(_player_BeforeGotFrame);
            _player.GotFrame -= new EventHandler<SearchFrameInformationArgs>(_player_GotFrame);

            _player.BeforeGotFrame += new EventHandler<SearchFrameInformationArgs>(_player_BeforeGotFrame);
            _player.GotFrame += new EventHandler<SearchFrameInformationArgs>(_player_GotFrame);

            bool result = true;

            return result;
        }

        #endregion Public Provide Interface 

        /// <summary>
        /// Null until LoadFolder runs; replaced on every load.
        /// </summary>
        private LocalDatabaseFolderPlayer _player;
        /// <summary>
        /// Held as a long so Interlocked can exchange and read it; zero means not busy.
        /// </summary>
        private long _is_busy;
    }
}
