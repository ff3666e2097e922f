using ValriRen.NVR.Logging;
using ValriRen.NVR.UI.ClientServerCommon;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;

namespace AlraNia
{
    /// <summary>
    /// Camera statistics UI helper for the local camera
    /// </summary>
    public class LocalCameraStatisticsUIHelper : IChannelStatisticsUIHelper
    {
        /// <summary>
        /// The cameras
        /// </summary>
        public Dictionary<int, string> CameraNames { get; set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalCameraStatisticsUIHelper()
            : base()
        {
            // The dictionary starts empty; callers fill CameraNames before the GUI builds its drop
            // down list from GetChannels.
            CameraNames = new Dictionary<int, string>();
        }
        
        /// <summary>
        /// Get the channels (cameras)
        /// </summary>
        /// <returns>A dictionary of channels (cameras), GUI will display a drop down list built from these</returns>
        public Dictionary<int, string> GetChannels()
        {
            // The live dictionary is returned, not a copy, so later changes to CameraNames show up
            // in the channel list.
            return CameraNames;
        }

        /// <summary>
        /// Get the statistics for a channel (cameras)
        /// </summary>
        /// <param name="camera_id">The camera id</param>
        /// <returns>A dictionary of the statistics</returns>
        public Dictionary<string, string> GetChannelStatistics(string camera_id)
        {
            // The statistics come from the static table log, keyed by the camera id as a string.
            return Log.StaticTableLog.GetAsDictionaryToString(camera_id);
        }
    }
}
