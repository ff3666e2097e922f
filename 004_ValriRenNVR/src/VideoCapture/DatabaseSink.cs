/*
 * Acts as a pipeline stage that registers each finished video file with a database while letting
 * frames continue downstream. Execute, on the pipeline thread, records a buffer entry for each
 * non-empty output file and queues the frame. A 10 ms timer callback takes one queued item per
 * tick, or an entry read from the database's video buffer when the queue is empty, and adds it to
 * the database. The two sides share the queue, a status flag, the last write time and a bag of
 * "database_" properties that Execute copies into every frame it passes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.VideoCapture
{
    public class DatabaseSink : ImageOperationBase
    {
        private IVideoDatabaseHandler _video_database = null;
        /// <summary>
        /// Created at construction; it fires first after 10 ms and then every 10 ms, and each tick
        /// handles at most one item.
        /// </summary>
        private Timer _t = null;
        /// <summary>
        /// Holds 1 while a tick is working; ticks that find it set return at once instead of
        /// overlapping.
        /// </summary>
        private int _is_busy = 0;
        private ConcurrentQueue<ImageData> _queue_inbound = new ConcurrentQueue<ImageData>();
        /// <summary>
        /// Filled by the timer from the "database_" properties of the last successful add, and
        /// merged into each frame by Execute.
        /// </summary>
        private BasicPropertyBag _last_entry_info = new BasicPropertyBag();
        /// <summary>
        /// Holds its initial value until the first successful add; read and written under lock
        /// (this), like _dbstatus.
        /// </summary>
        private DateTime _dblastwrite = new DateTime(1900, 1, 1);
        private bool _dbstatus = true;
        /// <summary>
        /// Counts output files found empty and deleted; published on every frame.
        /// </summary>
        private long zero_length_file_count = 0;

        public DatabaseSink(IVideoDatabaseHandler video_db_handler)
        {
            FilterName = "DatabaseSink";
            _video_database = video_db_handler;
            _t = new Timer(_t_cb);
            _t.Change(10, 10);
        }

        void _SetDBStatus(bool status)
        {
            lock (this)
                _dbstatus = status;
        }

        bool _GetDBStatus()
        {
            bool status = false;
            lock (this)
                status = _dbstatus;
            return status;
        }

        DateTime _GetDBLastWrite()
        {
            DateTime dt = new DateTime();
            lock (this)
                dt = _dblastwrite;
            return dt;
        }

        void _SetDBLastWrite()
        {
            lock (this)
                _dblastwrite = DateTime.Now;
        }

        protected override void Execute(ImageData image_data)
        {
            // The published queue length shows how many frames still wait for their database
            // write.
            image_data.Properties.Set("buffercount_" + FilterName + "DBInbound", _queue_inbound.Count);

            image_data.Properties.Set("database_status", _GetDBStatus());
            image_data.Properties.Add(_last_entry_info, false);

            if (image_data.Properties.Exists(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME))
            {
                // When the frame names an output file, its in-memory data is cut to zero length
                // before the frame moves on, so only the file on disk carries the content.
                if (image_data.Data.CanRead)
                    if (image_data.Data.Length > 0)
                        image_data.Data.SetLength(0);
                FileSystemIO fi = new FileSystemIO();
                long filesize = fi.GetFileSize(image_data.Properties.GetAsString(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, string.Empty));
                // A file with content gets a buffer record first, and the record's ID travels with
                // the frame so the timer can delete the record after the add succeeds.
                if (filesize > 0)
                {
                    long id = _video_database.AddToVideBufferRecord(image_data.Properties);
                    image_data.Properties.Set(_constants.DATABASE.VIDEO_BUFFERING.BUFFER_DB_ID, id);
                    image_data.Properties.Set(_constants.DATABASE.VIDEO_BUFFERING.FILESIZE, filesize);
                    _queue_inbound.Enqueue(image_data);
                }
                else
                {
                    // An empty file is deleted and its name moved to the "_zerolength" key, so
                    // later stages no longer see an output filename.
                    fi.DeleteFile(image_data.Properties.Get<string>(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, string.Empty));
                    image_data.Properties.Set(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME + "_zerolength", image_data.Properties.GetAsString(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, string.Empty));
                    WriteToDebugErrorLog("FFMPEG", "Zero length outputfile : " + image_data.Properties.GetAsString(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, string.Empty));
                    image_data.Properties.Remove(_constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME);
                    zero_length_file_count++;
                }
            }

            image_data.Properties.Set("database_zerolengthfilecount", zero_length_file_count);
            image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.DB_LASTWRITETIME, _GetDBLastWrite());
            base.Execute(image_data);
        }

        private void _t_cb(object state)
        {
            // CompareExchange sets the flag to 1 only if it was 0, so one tick enters and the
            // others skip.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                try
                {
                BasicPropertyBag bp = null;
				ImageData i;
				// Frames queued by Execute come first; only when the queue is empty is a record
				// read back from the database buffer, and an ID of -1 there means it holds
				// nothing.
				if (_queue_inbound.TryDequeue(out i))
                    bp = i.Properties;
                if (bp == null)
                {
                    bp = _video_database.GetNextFromVideoBuffer();
                    if (bp.Get<long>(_constants.DATABASE.VIDEO_BUFFERING.BUFFER_DB_ID, -1) == -1)
                        bp = null;
                }

                if (bp != null)
                {
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "Passing to database, " + bp.Get<string>("vfile_outputname", string.Empty));
                    sw.Start();
                    IOResult sts = _video_database.AddToDatabase(bp);
                    // add_time covers only the add call; the later inbound figure also includes
                    // removing the buffer record and copying properties.
                    long add_time = sw.ElapsedMilliseconds;
                    _SetDBStatus(sts.IsSuccess);
                    if (_GetDBStatus() == false)
                    {
                        _WriteToLog(LoggingBase.LogActivityType.Error, "_video_database.Add", sts.Message);
                        System.Diagnostics.Debug.WriteLine("_video_database.Add ERROR " + sts.Message);
                    }

                    // On failure the buffer record is kept, so the entry stays in the video
                    // buffer; on success it is deleted by the ID that Execute stored.
                    if (sts.IsSuccess)
                    {
                        long id = bp.Get<long>(_constants.DATABASE.VIDEO_BUFFERING.BUFFER_DB_ID, -1);
                        if (id != -1)
                        {
                            _video_database.RemoveFromVideoBufferRecord(id);
                        }
                    }

                    if (sts.IsSuccess)
                    {
                        _SetDBLastWrite();
                        System.Collections.Generic.List<string> names = bp.GetNames();
                        foreach (string name in names)
                        {
                            // Only properties with the "database_" prefix are copied, so each
                            // later frame carries the prefixed values of the last entry written.
                            if (name.StartsWith("database_"))
                            {
                                _last_entry_info.Set(name, bp.Get(name));
                            }
                        }
                        _last_entry_info.Set("database_dbhandleraddtime", add_time);
                        _last_entry_info.Set("database_inboundsinktime", sw.ElapsedMilliseconds);
                    }
                }
                }
                catch (Exception ex)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "_t_cb", ex.Message);
                }
                finally
                {
                    // The flag is released last, also after an exception, so later ticks still run.
                    _is_busy = 0;
                }
            }
        }
    }
}
