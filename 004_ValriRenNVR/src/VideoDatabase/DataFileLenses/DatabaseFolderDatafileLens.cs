/*
 * Serves datafiles and day tables straight from a folder database; the base lens gets no IO
 * request group. Lookups locate a datafile through the base _GetNextDatafile and _GetDatafile,
 * then LoadIndex turns the data id into a file in the folder, reads its frame index and parses its
 * name into DatafileInfo. Day tables are read through a DayTableFileManager on the same folder.
 * The day table collection is loaded once and kept, and indexes are not cached.
 */
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    public class DatabaseFolderDatafileLens : DatafileLens , IDatafileLens
    {
        /// <summary>
        /// Reads the day table collection and single day tables from the folder given to the
        /// constructor.
        /// </summary>
        private IDaytableFilemanager _filemanager;
        /// <summary>
        /// Set only after a successful load; never cleared or reloaded afterwards.
        /// </summary>
        private DayTableCollection _dtc = null;
        private string _folder = string.Empty;

        /// <summary>
        /// Extracts data from files in a folder database
        /// </summary>
        /// <param name="folder"></param>
        public DatabaseFolderDatafileLens(string folder) : base(null)
        {
            _folder = folder;
            _filemanager = new DayTableFileManager(folder);
         
        }

        /// <summary>
        /// Same steps as the caching lens, without cache or read-ahead: the base result is replaced
        /// by the index loaded from the folder.
        /// </summary>
        public override bool GetNextDatafile(string request_id, int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            bool success = false;
            success = _GetNextDatafile(request_id, camera_id, time, direction, out vindex, out datafile_name, out data_id, out datafile_info, out attempt_to_read_past_end);
            if (success)
            {
                success = LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
            }
            return success;
        }

        /// <summary>
        /// Gets datafile name based on time
        /// </summary>
        /// <param name="time"></param>
        public override bool GetDatafile(string request_id, int camera_id , DateTime time, out long data_id, out string datafile_name , out DatafileInfo dfi ,out VideoFileFrameIndexTable vindex ,out int position)
        {
            bool success = false;
            success = _GetDatafile(request_id, camera_id,time, out datafile_name, out data_id, out dfi, out vindex, out position);
            if (success)
            {
                success = LoadIndex(data_id ,out vindex, out datafile_name,out dfi);
                if (success)
                {
                    // Position is the first frame at or after time, falling back to 0.
                    if (!vindex.GetEqualOrGreaterThanPosition(time, out position)) position = 0;
                }
            }
            return success;
        }

        public override bool LoadIndex(long data_id,  out VideoFileFrameIndexTable vindex,  out string datafile_name , out DatafileInfo datafile_info)
        {
            bool success = false;
            // Outputs are set first so that every failure returns null or empty values.
            vindex = null;
            datafile_name = string.Empty;
            datafile_info = null;

            int camera_id, offset_data_id;
            // The data id is split into a camera id and an offset id; only the offset id is used
            // to find the file.
            ValriRen.NVR.Utilities.General.ConvertFromDataID(data_id, out camera_id, out offset_data_id);
            V2DataFileFormat datafileformat = new V2DataFileFormat();
            datafile_name = datafileformat.FindDataFile(this._folder, offset_data_id);
            // An empty or null name means no datafile was found, and the result is false.
            success = !string.IsNullOrEmpty(datafile_name);

            if (success)
            {
                // The found name is joined to the folder to form the path used for reading.
                datafile_name = Path.Combine(this._folder, datafile_name);
                success = GetIndexFromFile(datafile_name, out vindex);
            if (success)
                {
                    // The index alone is not enough for success: the file name must also parse
                    // into DatafileInfo.
                    success = datafileformat.ParseDataFilename(datafile_name, out datafile_info , false);
                }
            }
            return success;
        }

        /// <summary>
        /// True only when the collection has the date and at least one day table id; when there are
        /// several ids the first is loaded. On failure dt is a new, empty DayTable.
        /// </summary>
        public override bool GetDayTable(DateTime date, out DayTable dt)
        {
            bool success = false;
            dt = new DayTable();
            DayTableCollection dtc = _GetDayTableCollection(_filemanager, _folder);
            if (dtc.Exists(date.Date))
            {
                List<long> ids = dtc.GetDayTableID(date);
                if (ids.Count > 0)
                {
                    success = _filemanager.LoadDayTable(ids[0], out dt);
                }
            }
            return success;
        }

        /// <summary>
        /// Gets day table collection based on start path
        /// </summary>
        private DayTableCollection _GetDayTableCollection(IDaytableFilemanager dtf, string datapath)
        {
            // The first successful load is kept in _dtc and reused after that. A failed load
            // returns an empty collection that is not kept, so the next call tries loading again.
            DayTableCollection dtc = null;
            if (this._dtc != null) dtc = _dtc;
            if (dtc == null)
            {
                if (dtf.LoadDayTableCollection(out dtc)) _dtc = dtc; //cache day table collection
                else dtc = new DayTableCollection();
            }
            return dtc;
        }

    }
}
