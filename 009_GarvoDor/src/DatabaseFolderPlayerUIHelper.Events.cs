/*
 * Declares the two frame events this helper re-raises from its folder player.
 * _player_BeforeGotFrame forwards BeforeGotFrame as it is, and _player_GotFrame clears the busy
 * flag before forwarding GotFrame.
 */
using System;
using System.Windows;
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
    public partial class DatabaseFolderPlayerUIHelper
    {
        #region Implementation of the IPlayerUIHelper Interface
        /// <summary> 
        /// Main event which returns the bitmaps as they are playing
        /// </summary>
        public event EventHandler<SearchFrameInformationArgs> GotFrame;

        /// <summary>
        /// Raised with the same sender and arguments the player gave, before the matching GotFrame.
        /// </summary>
        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        #endregion Implementation of IPlayerUIHelper Interface
    }
}
