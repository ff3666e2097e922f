namespace ValriRen.NVR.VideoDatabase
{
    using ValriRen.NVR.Database;
    using ValriRen.NVR.Database.LowLevel;
    using ValriRen.NVR.Utilities;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Builds a catalog of one camera's recorded clips over a date range, then fills in each clip's
    /// data file, raising CatalogProgress as it goes.
    /// </summary>
    public class VideoCatalogBuilder : LoggingBase
    {
        private Constants _constants = new Constants();

        /// <summary>
        /// Cancellation flag for the catalog process.
        /// </summary>
        private bool _cancel = false;

        /// <summary>
        /// Synchronization object for the cancellation flag.
        /// </summary>
        private object _sync_cancel = new object();

        /// <summary>
        /// Gets or sets reference ID to be passed back in the progress event argument to indentify the users request.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets a flag to signify the user requires the start or end date range to be a exact date match.  If not the match closest to the criteria is returned.
        /// </summary>
        public bool StartDateMustExist { get; set; }

        #region Progress Message
        /// <summary>
        /// Gets or sets a value to be passed into the progress argument as a prefix for find catalog progress messages.
        /// </summary>
        public string ProgressMessagePrefix { get; set; }

        /// <summary>
        /// Gets or sets a value to be passed into the progress argument as a suffix for find catalog progress messages.
        /// </summary>
        public string ProgressMessageSuffix { get; set; }
        #endregion

        /// <summary>
        /// A null request group leaves DatabaseAccessMethod unset, so it must be assigned before
        /// either catalog method is called.
        /// </summary>
        public VideoCatalogBuilder(string reference_id, IORequestGroup iorequest_group)
        {
            if (iorequest_group != null)
                this.DatabaseAccessMethod = new VideoDatabaseDefaultAccess(iorequest_group);

            ID = reference_id;
            // By default the exact start time must have data, or the first day gives no result.
            StartDateMustExist = true;

            ProgressMessagePrefix = string.Empty;
            ProgressMessageSuffix = string.Empty;
        }

        /// <summary>
        /// Gets or sets the database access method for gaining IO access.
        /// </summary>
        public IVideoDatabaseAccess DatabaseAccessMethod { get; set; }

        /// <summary>
        /// Requests cancellation of the search process.
        /// </summary>
        public void Cancel()
        {
            lock (_sync_cancel)
            {
                _cancel = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the cancellation process has been requested.
        /// </summary>
        /// <returns>True indicates a cancellation process has been requested.</returns>
        private bool _Cancelled()
        {
            bool cancelled = false;
            lock (_sync_cancel)
            {
                cancelled = _cancel;
            }
            return cancelled;
        }

        /// <summary>
        /// Builds an index of all video data ids matching the camera id and date range.
        /// </summary>
        /// <param name="camera_id">Identifier of the camera which to see the index.</param>
        /// <param name="start">Start date in which to base the catalog requirement.</param>
        /// <param name="end">End date in which is the maximum date of the catalog requirement.</param>
        /// <param name="dataid_catalog">The catalog result in a dictionary.</param>
        /// <returns>Returns true to indicate the index creation was successfull and the dataid_catalog list has been populated.</returns>
        public bool CreateCatalogIndex(int camera_id, DateTime start, DateTime end, out Dictionary<long, CameraRecordCatalog> dataid_catalog)
        {
            // Scans one day at a time from start to end. Within a day it takes each batch of data
            // ids and then asks for the next batch after that batch's latest end time.
            this._WriteToLog(LogActivityType.Information, "CreateCatalogIndex", "Starting, CameraID:" + camera_id.ToString() + ", start :" + start.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + ", end : " + end.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));

            // Clears a cancel left over from an earlier run. This write is made without the lock,
            // unlike Cancel and _Cancelled.
            _cancel = false;
            bool fndata_result = false;
            bool success = false;
            dataid_catalog = new Dictionary<long, CameraRecordCatalog>();
            CatalogProgressEventArgs progress;
            DateTime creation_time = start;

            // The extra millisecond lets a record starting exactly at end still be included.
            while (creation_time <= end.AddMilliseconds(1) && !_Cancelled())
            {
                // Send progress event.
                if (this.CatalogProgress != null)
                {
                    progress = new CatalogProgressEventArgs();
                    progress.Completed = false;
                    progress.CurrentTime = creation_time;
                    progress.EndTime = end;
                    progress.ID = ID;
                    progress.StartTime = start;
                    progress.Success = true;
                    progress.Message = ProgressMessagePrefix + "Building catalog from date range." + ProgressMessageSuffix;
                    progress.Percentage = Utilities.General.CalculateTimePercentage(start, end, creation_time);
                    this.CatalogProgress(this, progress);
                    // A handler can stop the scan by setting Cancel on the event argument; the
                    // loop condition then ends the scan.
                    if (progress.Cancel)
                        Cancel();
                }

                // This is reset on every day, and the start constraint below applies only on the
                // first day, the one whose date is start.Date.
                bool start_date_found = false;

                // Get day table ids.
                List<long> day_tableid = this.DatabaseAccessMethod.GetDayTableCollection().GetDayTableID(creation_time);

                this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "daytable ids found " + day_tableid.Count.ToString() + " for " + creation_time.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));

                if (day_tableid.Count > 0)
                {
                    // Return the first result as typically there is only one day table id per day.
                    long day_tableid_value = day_tableid[0];

                    DayTable day_table;
                    success = (bool)this.DatabaseAccessMethod.LoadDayTable(day_tableid_value, out day_table);

                    if (success)
                    {
                        List<long> dataids = new List<long>();

                        bool start_time_contstraint = false;
                        // Only the first day is queried at creation_time itself. Later days begin
                        // at midnight, because creation_time is moved to the next date at the
                        // bottom of the loop.
                        if (creation_time.Date == start.Date)
                        {
                            start_time_contstraint = start_date_found == false;
                            start_date_found = true;
                        }

                        if (start_time_contstraint)
                        {
                            dataids = day_table.GetDataIDs(camera_id, creation_time.Hour, creation_time.Minute, creation_time.Second, creation_time.Millisecond);

                            // With StartDateMustExist false and nothing at the exact time, the
                            // search falls back to the next recording after that time.
                            if (StartDateMustExist)
                            {
                                success = dataids.Count > 0;
                            }
                            else
                            {
                                if (dataids.Count == 0)
                                {
                                    dataids = day_table.GetNextDataID(camera_id, creation_time);

                                    success = dataids.Count > 0;
                                }
                            }
                        }
                        else
                            dataids = day_table.GetNextDataID(camera_id, creation_time);

                        // success reflects only the last day examined. It drives the final message
                        // and log level, while the return value comes from fndata_result.
                        if (!success)
                        {
                            this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "NO data ids found for camera id : " + camera_id.ToString() + ", date  " + creation_time.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
                        }
                        else
                        {
                            this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", dataids.Count.ToString() + " data ids found for camera id : " + camera_id.ToString() + ", date  " + creation_time.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
                        }

                        this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "Starting daytable query");

                        while (dataids.Count > 0 && !_Cancelled())
                        {
                            this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "DT Query Start time " + GetLowestDate(day_table, dataids).ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
                            this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "DT Query End time " + GetHighestDate(day_table, dataids).ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));

                            long last_id = dataids[dataids.Count - 1];

                            // Batches are taken in time order, so once the last id in a batch
                            // starts after end, nothing later can be in range.
                            if (day_table.GetCameraRecord(last_id).StartTime <= end.AddMilliseconds(1))
                            {
                                DateTime last_startdate = GetLowestDate(day_table, dataids);

                                fndata_result = true;
                                // Organise data ids.
                                for (int i = 0; i < dataids.Count; i++)
                                {
                                    this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "Adding catalog for id : " + dataids[i].ToString() + " start time : " + day_table.GetCameraRecord(dataids[i]).StartTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
                                    CameraRecordCatalog dataid_info = new CameraRecordCatalog(dataids[i], day_table.GetCameraRecord(dataids[i]));
                                    // Indexing rather than Add lets an id returned twice overwrite
                                    // its entry instead of throwing.
                                    dataid_catalog[dataids[i]] = dataid_info;

                                    if (_Cancelled())
                                    {
                                        break;
                                    }
                                }

                                // The next query starts at the latest end time of this batch, so
                                // the scan moves past every record just added.
                                creation_time = GetHighestDate(day_table, dataids);

                                bool start_new_query = false;
                                while (!start_new_query)
                                {
                                    dataids = day_table.GetNextDataID(camera_id, creation_time);

                                    if (dataids.Count > 0)
                                    {
                                        DateTime new_startdate = GetLowestDate(day_table, dataids);
                                        // When the same batch comes back, the cursor moves 1
                                        // second ahead and the query repeats. Clearing dataids
                                        // keeps the outer loop from ending while this retries.
                                        // Records inside that skipped second may be lost, which is
                                        // why an error is logged.
                                        if (new_startdate == last_startdate)
                                        {
                                            this._WriteToLog(LogActivityType.Error, "CreateCatalogIndex", "Daytable query GetNextDataID retreived the same data ids as last call. Error logged but processing will continue. Data may be missing");
                                            this._WriteToLog(LogActivityType.Error, "CreateCatalogIndex", "current time : " + creation_time.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
                                            this._WriteToLog(LogActivityType.Error, "CreateCatalogIndex", "start time : " + new_startdate.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + ", last start time retreived : " + last_startdate.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
                                            this._WriteToLog(LogActivityType.Error, "CreateCatalogIndex", "number of data ids found : " + dataids.Count.ToString());

                                            foreach (long id in dataids)
                                            {
                                                this._WriteToLog(LogActivityType.Error, "CreateCatalogIndex", "data id found : " + id.ToString());
                                            }

                                            dataids.Clear();
                                            creation_time = creation_time.AddSeconds(1);
                                        }
                                        else
                                            start_new_query = true;
                                    }
                                    else
                                        start_new_query = true;
                                }
                            }
                            else
                            {
                                dataids.Clear();
                                this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "Daytable query terminating, end time passed.");
                            }
                        }

                        this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "Finished daytable query");
                    }
                    else
                    {
                        success = false;

                        this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "Failed to load daytable for id " + day_tableid_value.ToString());
                    }
                }

                // The next day always starts at midnight, even when the batches above moved
                // creation_time past it, so the next date is searched from its start.
                creation_time = creation_time.Date.AddDays(1);
            }

            // The result is true only if at least one batch was catalogued and the run was not
            // cancelled.
            if(fndata_result)
                fndata_result = !_Cancelled();

            // Send progress event.
            if (this.CatalogProgress != null)
            {
                progress = new CatalogProgressEventArgs();
                progress.Completed = true;
                progress.CurrentTime = end;
                progress.EndTime = end;
                progress.ID = ID;
                progress.StartTime = start;
                progress.Success = fndata_result;
                progress.Message = _Cancelled() ? "Catalog Process Cancelled" : success ? "Cataloging Completed Successfully" : "Cataloging Failed. Verify date range exists.";
                progress.Percentage = 100;
                this.CatalogProgress(this, progress);

                this._WriteToLog(success ? LogActivityType.Information : LogActivityType.Error, "CreateCatalogIndex", progress.Message);
            }

            this._WriteToLog(LogActivityType.DebugData, "CreateCatalogIndex", "Method exsiting with result : " + fndata_result.ToString());

            return fndata_result;
        }

        public event EventHandler<CatalogProgressEventArgs> CatalogProgress;

        /// <summary>
        /// Read the lowest date from the supplied data ids.
        /// </summary>
        /// <param name="dt">Day table in which to access the meta information.</param>
        /// <param name="data_id">List of data ids form which to compare the dates..</param>
        /// <returns>Date of the lowest start date from the array.</returns>
        public DateTime GetLowestDate(DayTable dt, List<long> data_id)
        {
            List<DateTime> list = new List<DateTime>();
            for (int i = 0; i < data_id.Count; i++)
            {
                list.Add(dt.GetCameraRecord(data_id[i]).StartTime);
            }

            if (list.Count == 1)
                return list[0];
            else
            {
                list = this._SortAscending(list);
                return list[0];
            }
        }

        /// <summary>
        /// Read the highest date from the supplied data ids.
        /// </summary>
        /// <param name="dt">Day table in which to access the meta information.</param>
        /// <param name="data_id">List of data ids form which to compare the dates.</param>
        /// <returns>Date of the highest end date from the array.</returns>
        public DateTime GetHighestDate(DayTable dt, List<long> data_id)
        {
            List<DateTime> list = new List<DateTime>();
            for (int i = 0; i < data_id.Count; i++)
            {
                list.Add(dt.GetCameraRecord(data_id[i]).EndTime);
            }

            if (list.Count == 1)
                return list[0];
            else
            {
                list = this._SortDescending(list);
                return list[0];
            }
        }

        /// <summary>
        /// Locates the data file information and physical file path for each entry of the catalog.
        /// </summary>
        /// <param name="catalog">Collection of dataids to match the loocation with.  Collection to be appened by this method.</param>
        /// <returns>Boolean returned which signifies a success.</returns>
        public bool GetFileInformation(Dictionary<long, CameraRecordCatalog> catalog)
        {
            bool success = false;
            // Name of the property in the FindData result that holds the folder containing the
            // data file.
            string path = "datapath";
            this._WriteToLog(LogActivityType.Information, "GetFileInformation", "Searching database index for file information");

            Database.LowLevel.IndexIO.DatafileInfo file_info;
            int no_completed = 0;
            foreach (long dataid in catalog.Keys)
            {
                if (this._Cancelled())
                {
                    break;
                }

                // process dataid.
                IOResult result = this.DatabaseAccessMethod.FindData(catalog[dataid].DataID, out file_info);
                success = result.IsSuccess;

                // do a 1 second retry.
                if (!success)
                {
                    // A single retry after one second, for data that may not yet be indexed.
                    Thread.Sleep(1000);
                    result = this.DatabaseAccessMethod.FindData(catalog[dataid].DataID, out file_info);
                    success = result.IsSuccess;
                }
                
                if (success)
                {
                    catalog[dataid].DataFilePath = (string)result.Properties.Get<string>(path, string.Empty);
                    catalog[dataid].DataFileInformation = file_info;

                    // Without a folder path, DataFilePath stays empty rather than holding only the
                    // file name.
                    if (!string.IsNullOrWhiteSpace(catalog[dataid].DataFilePath))
                        catalog[dataid].DataFilePath = Path.Combine(catalog[dataid].DataFilePath, catalog[dataid].DataFileInformation.Datafilename);
                }

                if (!success)
                {
                    break;
                }
                else
                {
                    no_completed++;

                    // Send progress event.
                    if (this.CatalogProgress != null)
                    {
                        CatalogProgressEventArgs progress = new CatalogProgressEventArgs();
                        progress.Completed = false;
                        progress.ID = ID;
                        progress.Success = true;
                        progress.Message = "Getting file information for the catalog.";
                        // For example, 3 of 12 entries done gives 25 percent, assuming the helper
                        // divides the second argument by the first.
                        progress.Percentage = ValriRen.Utilities.Math.Percentage.CalculatePercentage(catalog.Count, no_completed);
                        this.CatalogProgress(this, progress);
                        if (progress.Cancel)
                            Cancel();
                    }
                }
            }

            // A cancel between entries leaves success true from the last entry, so it is checked
            // again here.
            if (success)
                success = !this._Cancelled();

            // Send progress event.
            if (this.CatalogProgress != null)
            {
                CatalogProgressEventArgs progress = new CatalogProgressEventArgs();
                progress.Completed = true;
                progress.ID = ID;
                progress.Success = success;
                progress.Message = this._Cancelled() ? "Get File Information Process Cancelled" : success ? "Get File Information Process Completed Successfully" : "Get File Information Process Failed";
                progress.Percentage = 100;
                this.CatalogProgress(this, progress);

                this._WriteToLog(success ? LogActivityType.Information : LogActivityType.Error, "GetFileInformation", progress.Message);
            }

            return success;
        }

        /// <summary>
        /// Sorts a catalog dictionary into a list of ascending order.
        /// </summary>
        /// <param name="dataid_catalog">Dictionary to sort by start time stamp.</param>
        /// <returns>A list of CameraRecordCatalog in ascending order by start time stamp.</returns>
        public List<CameraRecordCatalog> SortAscending(Dictionary<long, CameraRecordCatalog> dataid_catalog)
        {
            return this._Sort(dataid_catalog, true);
        }

        /// <summary>
        /// Sorts a catalog dictionary into a list of descending order.
        /// </summary>
        /// <param name="dataid_catalog">Dictionary to sort by start time stamp.</param>
        /// <returns>A list of CameraRecordCatalog in descending order by start time stamp.</returns>
        public List<CameraRecordCatalog> SortDescending(Dictionary<long, CameraRecordCatalog> dataid_catalog)
        {
            return this._Sort(dataid_catalog, false);
        }

        /// <summary>
        /// Sorts a catalog dictionary into a list of ascending or descending order.
        /// </summary>
        /// <param name="dataid_catalog">Dictionary to sort by start time stamp.</param>
        /// <param name="ascending">Boolean flag to sort ascending or descending.</param>
        /// <returns>A list of CameraRecordCatalog in either ascending or descending order by start time stamp.</returns>
        private List<CameraRecordCatalog> _Sort(Dictionary<long, CameraRecordCatalog> dataid_catalog, bool ascending)
        {
            List<CameraRecordCatalog> list = new List<CameraRecordCatalog>();
            List<DateTime> ordered = new List<DateTime>();
            foreach (CameraRecordCatalog item in dataid_catalog.Values)
            {
                ordered.Add(item.CameraRecord.StartTime);
            }

            if (ascending)
                ordered = this._SortAscending(ordered);
            else
                ordered = this._SortDescending(ordered);

            for (int i = 0; i < ordered.Count; i++)
            {
                foreach (CameraRecordCatalog item in dataid_catalog.Values)
                {
                    if (ordered[i] == item.CameraRecord.StartTime)
                    {
                        list.Add(item);
                        break;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Sorts a DateTime list in ascending order.
        /// </summary>
        /// <param name="list">DateTime list to sort.</param>
        /// <returns>A DateTime list sorted in ascending order.</returns>
        private List<DateTime> _SortAscending(List<DateTime> list)
        {
            // Sorts the caller's list in place and returns that same list.
            list.Sort((a, b) => a.CompareTo(b));
            return list;
        }

        /// <summary>
        /// Sorts a DateTime list in descending order.
        /// </summary>
        /// <param name="list">DateTime list to sort.</param>
        /// <returns>A DateTime list sorted in descending order.</returns>
        private List<DateTime> _SortDescending(List<DateTime> list)
        {
            list.Sort((a, b) => b.CompareTo(a));
            return list;
        }

        #region Custom EventArg Class
        /// <summary>
        /// Eventargs class for the get catalog event.
        /// </summary>
        public class CatalogProgressEventArgs : ValriRen.NVR.Utilities.ProgressEventArgs
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="CatalogProgressEventArgs"/> class.
            /// </summary>
            public CatalogProgressEventArgs()
            {
                this.Completed = false;
                this.Success = true;
                this.Cancel = false;
            }
            public string ID { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public DateTime CurrentTime { get; set; }
            public bool Completed { get; set; }
            public bool Success { get; set; }
            public bool Cancel { get; set; }
        }
        #endregion
    }
}
