/*
 * Supplies per-channel statistics as name-value strings; channels are keyed by int, but statistics
 * are requested by a string id.
 */
using ValriRen.NVR.DeviceDiscovery;
using System.Collections.Generic;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public interface IChannelStatisticsUIHelper
    {
        Dictionary<string, string> GetChannelStatistics(string camera_id);
        Dictionary<int, string> GetChannels();
    }
}
