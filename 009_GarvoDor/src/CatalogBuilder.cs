/*
 * Builds a catalog of one camera's recorded segments over a time range, keyed by data ID. The
 * range is walked day by day through the day-table collection. Within each day, segments are
 * followed link by link with GetNextDataID, each starting from the end time of the previous batch,
 * until a segment starts after the range end. Each entry gets its data file path and file details
 * from the supplied data file references. A progress event is raised for every day visited and
 * once more when the walk finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.VideoDatabase;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Utilities;

namespace GarvoDor
{
    /// <summary>
    /// Holds no per-call state except the settings below, so one instance can run several
    /// CreateCatalogIndex calls in turn; ID is copied into every progress message it raises.
    /// </summary>
    public class CatalogBuilder
    {
        #region Method Variables and Reusable Instances
        private Constants _constants = new Constants();
        #endregion Method Variables and Reusable Instances

        #region Properties
        public string ID {get; set;}        
        #endregion Properties

        #region Events
        /// <summary>
        /// Raised once per day visited with Completed false and a time-based percentage, then once
        /// at the end with Completed true, Percentage 100 and the final success flag.
        /// </summary>
        public event EventHandler<VideoCatalogBuilder.CatalogProgressEventArgs> CatalogProgress;
        #endregion Events

        #region Public Exposed Interface

        /// <summary>
        /// StartDateMustExist defaults to true, so by default the first lookup must find a segment
        /// at exactly the start time or the result is false.
        /// </summary>
        public CatalogBuilder(string reference_id)
        {
            this.ID = reference_id;
            this.StartDateMustExist = true;
        }

        /// <summary>
        /// The result can only become true on the first pass, where temp_search_time still equals
        /// start. After that a missing data file reference, an unconvertible reference or a day
        /// table absent from daytable_record can only turn it false. If the start day has no day
        /// table ID, it stays false.
        /// </summary>
        public bool CreateCatalogIndex(int camera_id, DateTime start, DateTime end, out Dictionary<long, CameraRecordCatalog> catalog, 
                                        DayTableCollection daytable_collection, Dictionary<long, DayTable> daytable_record,
                                        Dictionary<long, DataFileReference> datafile_references)
        {
            bool result = false;
            catalog = new Dictionary<long, CameraRecordCatalog>();

            // Example: start at 10:15 on day one and end at 09:00 on day three. Passes run at
            // 10:15, then midnight of day two, then midnight of day three. Midnight of day four is
            // past end plus 1 ms, so the loop stops.
            DateTime temp_search_time = start;
            // If it is greater of not exist exit and finish
            while (temp_search_time <= end.AddMilliseconds(1) && !_Cancelled())
            {
                // The day being scanned is saved here because temp_search_time is moved to segment
                // end times below. Stepping from a segment that ends after midnight would
                // otherwise skip the following day.
                DateTime day_search_time = temp_search_time;
                if (CatalogProgress != null)
                {
                    VideoCatalogBuilder.CatalogProgressEventArgs message = new VideoCatalogBuilder.CatalogProgressEventArgs();
                    message.Completed = false;
                    message.CurrentTime = temp_search_time;
                    message.EndTime = end;
                    message.ID = ID;
                    message.StartTime = start;
                    message.Success = true;
                    message.Message = "Building catalog from date range.";
                    message.Percentage = General.CalculateTimePercentage(start, end, temp_search_time);
                    CatalogProgress(this, message);
                }

                List<long> daytable_ids = daytable_collection.GetDayTableID(temp_search_time);
                if (daytable_ids.Count > 0)
                {
                    long daytable_id = daytable_ids[0];    //  will only contain 1 

                    DayTable dt;
                    if (_LoadDayTable(daytable_id, daytable_record, out dt))
                    {

                        List<long> data_ids = new List<long>();
                        // True only on the first pass: every later pass starts at midnight after
                        // start's date, which is always later than start.
                        if (temp_search_time == start)
                        {
                            data_ids = dt.GetDataIDs(camera_id, temp_search_time.Hour, temp_search_time.Minute, temp_search_time.Second, temp_search_time.Millisecond);
                            result = true;      //  change status to at lease 1 match found

                            // In strict mode an exact hit at the start time is required. Otherwise
                            // a miss falls forward to the next segment after start.
                            if (StartDateMustExist)
                            {
                                result = (data_ids.Count > 0);
                            }
                            else
                            {
                                if (data_ids.Count == 0)
                                {
                                    data_ids = dt.GetNextDataID(camera_id, temp_search_time);
                                    result = (data_ids.Count > 0);
                                }
                            }
                        }
                        else
                        {
                            // Later days start at midnight and take the first segment after it.
                            data_ids = dt.GetNextDataID(camera_id, temp_search_time);
                        }

                        while (data_ids.Count > 0 && !_Cancelled())
                        {
                            // The batch is taken or dropped as a whole, based only on its last ID.
                            // That segment must start no later than 1 ms after end.
                            if (dt.GetCameraRecord(data_ids[data_ids.Count - 1]).StartTime <= end.AddMilliseconds(1))
                            {
                                for (int j = 0; j < data_ids.Count; j++)
                                {
                                    // Assigning by key means a data ID met twice replaces its
                                    // earlier entry instead of throwing.
                                    catalog[data_ids[j]] = new CameraRecordCatalog(data_ids[j], dt.GetCameraRecord(data_ids[j]));
                                    // A segment with no data file reference, or one that fails
                                    // conversion, is still kept in the catalog without file
                                    // details, but the overall result becomes false.
                                    if (datafile_references.ContainsKey(data_ids[j]))
                                    {
                                        catalog[data_ids[j]].DataFilePath = datafile_references[data_ids[j]].Filename;

                                        DatafileInfo dfi;
                                        if (_ConvertToDataFileInfo(datafile_references[data_ids[j]], out dfi))
                                        {
                                            catalog[data_ids[j]].DataFileInformation = dfi;
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                
                                    // This break leaves only the for loop; the outer while
                                    // re-checks cancellation before fetching more.
                                    if (_Cancelled())
                                    {
                                        break;
                                    }
                                }

                                // Continuing from the last segment's end time makes GetNextDataID
                                // return the segment that follows it. The next batch therefore
                                // never repeats this one.
                                temp_search_time = dt.GetCameraRecord(data_ids[data_ids.Count - 1]).EndTime;
                                data_ids = dt.GetNextDataID(camera_id, temp_search_time);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The collection lists a day table that the caller's daytable_record does
                        // not hold, so the whole range is abandoned rather than skipping the day.
                        result = false;
                        break;
                    }
                }

                temp_search_time = day_search_time.Date.AddDays(1);
            }

            // A run cancelled after an otherwise good walk is reported as failed.
            if (result)
            {
                result = !_Cancelled();
            }

            if (CatalogProgress != null)
            {
                VideoCatalogBuilder.CatalogProgressEventArgs message = new VideoCatalogBuilder.CatalogProgressEventArgs();
                message.Completed = true;
                message.CurrentTime = end;
                message.EndTime = end;
                message.ID = ID;
                message.StartTime = start;
                message.Success = result;
                // Cancellation wins over the success or failure wording.
                message.Message = _Cancelled() ? "Catalog Process Cancelled" : (result ? "Cataloging Completed Successfully" : "Cataloging Failed. Verify date range exists.");
                message.Percentage = 100;
                CatalogProgress(this, message);
            }

            return result;
        }
        #endregion Public Exposed Interface

        #region Private Helpers
        /// <summary>
        /// When false, a start time with no exact segment is accepted if a later segment exists on
        /// the start day.
        /// </summary>
        public bool StartDateMustExist { get; set; }

        /// <summary>
        /// Only looks the ID up in the caller's dictionary; dt is null and the result false when
        /// the ID is absent.
        /// </summary>
        private bool _LoadDayTable(long id, Dictionary<long, DayTable> daytable_record, out DayTable dt)
        {
            bool result = false;
            dt = null;
            if (daytable_record.ContainsKey(id))
            {
                dt = daytable_record[id];
                result = true;
            }

            return result;
        }

        /// <summary>
        /// StartTime and EndTime come from the first and last entries of the reference's time
        /// index, and FrameSize falls back to "640x480" when no "resolution" entry exists. The
        /// return value is true only when a "codec" entry exists; the file info is filled in either
        /// way.
        /// </summary>
        private bool _ConvertToDataFileInfo(DataFileReference dfr, out DatafileInfo dfi)
        {
            dfi = new DatafileInfo();
            dfi.Datafilename = dfr.Filename;
            dfi.StartTime = dfr.Index.TimeIndex[0];
            dfi.EndTime = dfr.Index.TimeIndex[dfr.Index.TimeIndex.Count - 1];
            dfi.TotalFrames = dfr.Index.TotalFrames;
            dfi.FrameSize = (dfr.Index.ExtendedData.ContainsKey("resolution") ? dfr.Index.ExtendedData["resolution"] : "640x480");
            dfi.CameraNumber = dfr.CameraID;

            bool result = dfr.Index.ExtendedData.ContainsKey("codec");
            if (result)
            {
                string codec = dfr.Index.ExtendedData["codec"];

                // Any codec text containing "H264" in any letter case maps to 1, anything else to
                // 0. Without a "codec" entry the field keeps its default.
                dfi.Codec = (byte)0;
                if (codec.ToUpper().Contains("H264"))
                {
                    dfi.Codec = (byte)1;
                }
            }



            dfi.FileType = DatafileTypes.Video;

            return result;
        }

        private bool _Cancelled()
        {
            return false;
        }
        #endregion Private Helpers
    }
}
