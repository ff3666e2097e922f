/*
 * Finds the recorded datafile for a camera at a time, or the next one in a play direction,
 * returning its id, name, info and frame index; the bool reports success.
 */
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    public interface IDatafileLens
    {
        /// <summary>
        /// attempt_to_read_past_end reports a request beyond the recorded data.
        /// </summary>
        bool GetNextDatafile(string request_id, int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end);
        bool GetDatafile(string request_id, int camera_id, DateTime time, out long data_id, out string datafile_name, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out int position);
    }
}
