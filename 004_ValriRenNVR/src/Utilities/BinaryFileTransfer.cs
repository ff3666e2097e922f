/*
 * Runs many chunked downloads and uploads at once, each keyed by a string file id, with one
 * BinaryFileAccess per transfer held in a reader or writer dictionary beside per-id byte counters,
 * sizes, file names and buffer sizes. A download starts with ReadFirst, which opens the file and
 * returns the first chunk and the chunk count, continues with ReadNext and ends with CloseRead; an
 * upload goes WriteFirst, WriteNext, CloseWrite. Opening, continuing and closing a transfer stamp
 * its id in a timed table, and when that table raises TimeExpired for an id, both its read and
 * write state are dropped and any file recorded for the upload is deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ValriRen.NVR.Networking;

using ValriRen.Utilities.CustomCollections;

namespace ValriRen.NVR.Utilities
{
    public class BinaryFileTransfer
    {
        public int DefaultBufferSize { get; set; }
        /// <summary>
        /// Copied into the timed table only in the constructor, so assigning it later does not
        /// change the table's ExpirationTime.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Readers and writers sit in separate dictionaries but share one id space in the counter,
        /// size and name tables and in the timed table, so one id used for both is cleaned up
        /// together on expiry.
        /// </summary>
        private Dictionary<string, BinaryFileAccess> _readers = new Dictionary<string, BinaryFileAccess>();
        private Dictionary<string, BinaryFileAccess> _writers = new Dictionary<string, BinaryFileAccess>();
        /// <summary>
        /// Keyed by file id and written with 0 on each activity; the code only subscribes to its
        /// TimeExpired event and never reads the values.
        /// </summary>
        private TimedHashTable _timeout = new TimedHashTable();
        /// <summary>
        /// Cumulative bytes handed out or written per id, compared by the IsReadComplete and
        /// IsWriteComplete checks.
        /// </summary>
        private Dictionary<string, long> _reader_bytesread = new Dictionary<string, long>();
        private Dictionary<string, long> _writer_bytes_written = new Dictionary<string, long>();
        private Dictionary<string, long> _file_size = new Dictionary<string, long>();
        private Dictionary<string, string> _filename = new Dictionary<string, string>();
        /// <summary>
        /// Per-id chunk length from SetFileTransferBufferSize; ids with no entry fall back to
        /// DefaultBufferSize.
        /// </summary>
        private Dictionary<string, int> _buffersize = new Dictionary<string, int>();

        /// <summary>
        /// _sync_read covers the reader table and buffer-size lookups, _sync_file_size covers sizes
        /// and file names; each remaining lock covers one dictionary or the timed table.
        /// </summary>
        private object _sync_read = new object();
        private object _sync_write = new object();
        private object _sync_timeout = new object();
        private object _sync_readbytes = new object();
        private object _sync_writebytes = new object();
        private object _sync_file_size = new object();



        public BinaryFileTransfer()
        {
            DefaultBufferSize = 2000;
            // The 15-minute default is handed to the timed table on the next line.
            Timeout = new TimeSpan(0, 15, 0);
            _timeout.ExpirationTime = Timeout;
            _timeout.TimeExpired += _timeout_TimeExpired;
        }

        #region Synced Internal Methods

        private void _SetFileBufferSize(string fileid, int buffer_size)
        {
            // Zero or negative sizes are ignored, leaving DefaultBufferSize in force.
            if (buffer_size > 0)
            {
                lock (_sync_read)
                {
                    _buffersize[fileid] = buffer_size;
                }
            }
        }

        private int _GetFileBufferSize(string fileid)
        {
            int buffer_size = DefaultBufferSize;
            lock (_sync_read)
            {
                if(_buffersize.ContainsKey(fileid))
                    buffer_size = _buffersize[fileid];
            }
            return buffer_size;
        }

        private void _SetFileSize(string fileid, long size)
        {
            lock (_sync_file_size)
            {
                _file_size[fileid] = size;
            }
        }

        private void _SetFileName(string fileid, string filename)
        {
            lock (_sync_file_size)
            {
                _filename[fileid] = filename;
            }
        }

        private long _GetFileSize(string fileid)
        {
            long size=0;

            lock (_sync_file_size)
            {
                if (_file_size.ContainsKey(fileid))
                    size = _file_size[fileid];
            }

            return size;
        }

        /// <summary>
        /// Creates the counter at 0 on first use; empty ids are ignored.
        /// </summary>
        private void _IncrementReadBytes(string fileid, int length)
        {
            if (!string.IsNullOrEmpty(fileid))
            {
                lock (_sync_readbytes)
                {
                    if (!_reader_bytesread.ContainsKey(fileid))
                        _reader_bytesread[fileid] = 0;

                    _reader_bytesread[fileid] += length;
                }
            }
        }

        /// <summary>
        /// Returns 0 for an empty or unknown id, and also after CloseRead, because _RemoveRead
        /// deletes the counter.
        /// </summary>
        public long GetReadLength(string fileid)
        {
            long len=0;
            if (!string.IsNullOrEmpty(fileid))
            {
                lock (_sync_readbytes)
                {
                    if (_reader_bytesread.ContainsKey(fileid))
                    {
                        len = _reader_bytesread[fileid];
                    }
                }
            }

            return len;
        }

        /// <summary>
        /// Upload counterpart of GetReadLength with debug tracing; returns 0 once CloseWrite has
        /// removed the counter.
        /// </summary>
        public long GetWriteLength(string fileid)
        {
            long len = 0;
            if (!string.IsNullOrEmpty(fileid))
            {
                Debug.WriteLine("GetWriteLength, fileid:" + fileid);
                lock (_sync_writebytes)
                {
                    if (_writer_bytes_written.ContainsKey(fileid))
                    {
                        len = _writer_bytes_written[fileid];
                        Debug.WriteLine("GetWriteLength, length saved : " + len.ToString());
                    }

                    else
                        Debug.WriteLine("fileid not found");
                }
            }

            return len;
        }

        private void _IncrementWriteBytes(string fileid, int length)
        {
            if (!string.IsNullOrEmpty(fileid))
            {
                lock (_sync_writebytes)
                {
                    if (!_writer_bytes_written.ContainsKey(fileid))
                        _writer_bytes_written[fileid] = 0;

                    _writer_bytes_written[fileid] += length;
                }
            }
        }


        #endregion


        /// <summary>
        /// Compares bytes written with the size passed in, not the size stored by WriteFirst: 4500
        /// written against 4500 is complete, while after CloseWrite the count is gone and only 0
        /// matches.
        /// </summary>
        public bool IsWriteComplete(string fileid, long file_size)
        {
            Debug.WriteLine("Entered IsWriteComplete file id : " + fileid + " , file size : " + file_size.ToString());
            bool isComplete = false;
            isComplete = GetWriteLength(fileid) == file_size;
            return isComplete;
        }

        /// <summary>
        /// Every byte returned is counted, so a chunk fetched twice by position adds twice and the
        /// total can pass the file size.
        /// </summary>
        public bool IsReadComplete(string fileid,long file_size)
        {
            bool isComplete = false;
            isComplete = GetReadLength(fileid) == file_size;
            return isComplete;
        }

        #region Timeout Management

        private void _timeout_TimeExpired(object sender, TimedHashTable.TimeExpiredEventArgs e)
        {
            // The id is cleared as both reader and writer with delete set, so an idle upload loses
            // its partial file, while one already closed by CloseWrite has no name left and keeps
            // it.
            _RemoveRead((string)e.Key);
            _RemoveWrite((string)e.Key,true);
        }

        #endregion

        #region Download file chunk by chunk

        /// <summary>
        /// Only takes effect when called before ReadFirst with the same caller-chosen id, because
        /// ReadFirst copies the size into the reader once; ids generated by ReadFirst can't be
        /// preset.
        /// </summary>
        public void SetFileTransferBufferSize(string fileid, int buffer_size)
        {
            _SetFileBufferSize(fileid, buffer_size);
        }

        public FindFirstInformation ReadFirst(string filename)
        {
            return ReadFirst(filename, string.Empty);
        }
        public FindFirstInformation ReadFirst(string filename, string fileid)
        {
            FindFirstInformation result = new FindFirstInformation();
            result.Success = false;
            result.ErrorMessage = "File Not Found";

            bool goahead = true;

            // An empty id gets a generated one; an id already held by a reader is refused rather
            // than replacing the open reader.
            if (string.IsNullOrEmpty(fileid))
                result.FindID = _GetFileID();
            else
            {
                if (!_ReaderIDExists(fileid))
                    result.FindID = fileid;
                else
                    goahead = false;
            }

            if(goahead)
            { 
                BinaryFileAccess proc = new BinaryFileAccess();
                result.Success = proc.StartRead(filename);
                if (result.Success)
                {
                    result.FileSize = proc.FileSize;

                    _SetFileSize(result.FindID,result.FileSize);

                    proc.BufferSize = _GetFileBufferSize(result.FindID);

                    // Rounds up: 4500 bytes with 2000-byte chunks gives 3 chunks, the last holding
                    // 500; an empty file gives 0 chunks and an empty first chunk that still counts
                    // as success.
                    result.Chunks = (int)Math.Ceiling((double) result.FileSize /(double) proc.BufferSize);

                    byte[] data;
                    // The first chunk is returned at once, so a following sequential ReadNext
                    // continues with chunk 1.
                    if (proc.Read(out data))
                    {
                        result.FileData = data;
                        
                        lock (_sync_read)
                        {
                            // The reader is stored only after its first read succeeds; otherwise
                            // it is closed and the id gets no reader.
                            _readers[result.FindID] = proc;
                        }
                        result.ErrorMessage = string.Empty;

                        _IncrementReadBytes(result.FindID,result.FileData.Length);
                    }
                    else
                    {
                        result.Success = false;
                        result.ErrorMessage = proc.ErrorMessage;
                        proc.StopRead();
                    }
                }
                else
                    result.ErrorMessage = proc.ErrorMessage;

                // Stamped even when opening failed, so a failed id still enters the timed table.
                _RegisterActivity(result.FindID);
            }
            else
            {
                result.ErrorMessage = "Invalid File ID. Already Exists";
                result.Success = false;
            }
            return result;
        }

        private void _RegisterActivity(string fileid)
        {
            lock (_sync_timeout)
            {
                if (!string.IsNullOrEmpty(fileid))
                    _timeout[fileid] = 0;
            }
        }

        private string _GetFileID()
        {
            // Takes the first 8 hex digits of a new GUID; the result is not checked against ids
            // already in use.
            return Guid.NewGuid().ToString().Substring(0,8);
        }

        // chunk_position (position of the requested chunk in the file (using the chunk size), not the actual bytes position in the file)
        public FindNextInformation ReadNext(int chunk_position,string fileid)
        {
            FindNextInformation result = new FindNextInformation();
            result.Success = false;
            result.ErrorMessage = "Request Unknown";
            if (!string.IsNullOrEmpty(fileid))
            {
                BinaryFileAccess proc = null;

                lock (_sync_read)
                {
                    if (_readers.ContainsKey(fileid))
                    {
                        proc = _readers[fileid];
                    }
                }

                // An unknown or closed id leaves Success false with the message Request Unknown.
                if (proc != null)
                {
                    byte[] data;
                    // -1 continues from the current position; any other value seeks to that chunk
                    // first, and later -1 reads continue after it.
                    if (chunk_position == -1)
                        result.Success = proc.Read(out data);
                    else
                        result.Success = proc.Read(chunk_position, out data);

                    if (result.Success)
                    {
                        result.FileData = data;
                        result.Success = true;
                        result.ErrorMessage = string.Empty;

                        _IncrementReadBytes(fileid, result.FileData.Length);
                    }
                    else
                    {
                        // Any read failure closes the reader and drops its counters and sizes, so
                        // the id must be reopened with ReadFirst.
                        result.ErrorMessage = proc.ErrorMessage;
                        _RemoveRead(fileid);
                    }
                }
            }
            else
            {
                result.ErrorMessage = "File ID Missing";
            }

            // Called even for an empty id, which _RegisterActivity ignores, and for unknown ids,
            // which then enter the timed table.
            _RegisterActivity(fileid);

            return result;
        }

        public FindNextInformation ReadNext(string fileid)
        {
            return ReadNext(-1,fileid);
        }

        /// <summary>
        /// Closes the reader, then drops its byte count, buffer size and file size; the name table
        /// is left to _RemoveWrite, and repeated calls find nothing and do nothing.
        /// </summary>
        private void _RemoveRead(string fileid)
        {
            if (!string.IsNullOrEmpty(fileid))
            {
                lock (_sync_read)
                {
                    if (_readers.ContainsKey(fileid))
                    {
                        BinaryFileAccess proc = _readers[fileid];
                        proc.StopRead();
                        _readers.Remove(fileid);
                    }
                }

                lock (_sync_readbytes)
                {
                    if (_reader_bytesread.ContainsKey(fileid))
                        _reader_bytesread.Remove(fileid);
                    if (_buffersize.ContainsKey(fileid))
                        _buffersize.Remove(fileid);
                }

                lock (_sync_file_size)
                {
                    if (_file_size.ContainsKey(fileid))
                        _file_size.Remove(fileid);
                }
            }
        }

        /// <summary>
        /// Closes the writer and drops its count and size; with delete set it removes the file
        /// recorded by WriteFirst, ignoring deletion errors.
        /// </summary>
        private void _RemoveWrite(string fileid,bool delete)
        {
            if (!string.IsNullOrEmpty(fileid))
            {
                lock (_sync_write)
                {
                    if (_writers.ContainsKey(fileid))
                    {
                        BinaryFileAccess proc = _writers[fileid];
                        proc.StopWrite();
                        _writers.Remove(fileid);
                    }
                }

                lock (_sync_writebytes)
                {
                    if (_writer_bytes_written.ContainsKey(fileid))
                        _writer_bytes_written.Remove(fileid);
                }

                lock (_sync_file_size)
                {
                    if (_file_size.ContainsKey(fileid))
                        _file_size.Remove(fileid);

                    if (_filename.ContainsKey(fileid))
                    {
                        if (delete)
                        {
                            if (!string.IsNullOrEmpty(_filename[fileid]))
                            {
                                if (File.Exists(_filename[fileid]))
                                {
                                    try
                                    {
                                        File.Delete(_filename[fileid]);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                        // The name entry goes either way, so no later call for this id can delete
                        // the file.
                        _filename.Remove(fileid);
                    }
                }
            }
        }
        #endregion

        #region Upload file chunk by chunk
        public FindFirstInformation WriteFirst(string filename, byte[] data,bool overwrite)
        {
            return WriteFirst(filename, data, overwrite, string.Empty);
        }
        public FindFirstInformation WriteFirst(string filename, byte[] data, bool overwrite,string fileid)
        {
            return WriteFirst(filename, data, overwrite,fileid,0);

        }
        public FindFirstInformation WriteFirst(string filename, byte[] data, bool overwrite,string fileid,long file_size)
        {
            FindFirstInformation result = new FindFirstInformation();
            result.Success = false;
            // FileData is empty for uploads; FileSize echoes the caller's expected size, 0 when
            // not given.
            result.FileData = new byte[0];
            result.FileSize = file_size;
            if (string.IsNullOrEmpty(fileid))
                result.FindID = _GetFileID();
            else
            {
                // An id already held by a writer yields an empty FindID, which the check below
                // turns into the Already Exists error.
                if (!_WriterIDExists(fileid))
                    result.FindID = fileid;
                else
                    result.FindID = string.Empty;
            }
            if (!string.IsNullOrEmpty(result.FindID))
            {
                BinaryFileAccess proc = new BinaryFileAccess();
                result.Success = proc.StartWrite(filename, overwrite);
                if (!result.Success)
                {
                    result.ErrorMessage = proc.ErrorMessage;
                    proc.StopWrite();
                }
                else
                {
                    lock (_sync_write)
                    {
                        // Stored before the first write because WriteNext looks the writer up by
                        // id.
                        _writers[result.FindID] = proc;
                    }

                    // If this write fails, WriteNext has already closed and removed the writer.
                    FindNextInformation res = WriteNext(result.FindID, data);
                    result.Success = res.Success;
                    if (!result.Success)
                        result.ErrorMessage = res.ErrorMessage;
                    else
                    {
                        // Size and name are recorded only after the first chunk is written; the
                        // name is what expiry or CloseWrite with delete later removes.
                        _SetFileSize(result.FindID, file_size);
                        _SetFileName(result.FindID, filename);
                    }
                }

                _RegisterActivity(result.FindID);
            }
            else
            {
                result.ErrorMessage = "Invalid File ID. Already Exists";
                result.Success = false;
            }
            return result;
        }

        private bool _ReaderIDExists(string fileid)
        {
            bool found = false;

            lock (_sync_read)
            {
                found = _readers.ContainsKey(fileid);
            }

            return found;
        }
        private bool _WriterIDExists(string fileid)
        {
            bool found = false;

            lock (_sync_write)
            {
                found = _writers.ContainsKey(fileid);
            }
            return found;
        }
        /// <summary>
        /// Appends data to the open upload and adds its length to the running count.
        /// </summary>
        public FindNextInformation WriteNext(string fileid, byte[] data)
        {
            FindNextInformation result = new FindNextInformation();
            result.Success = false;
            result.ErrorMessage = "Request Unknown";

            if (!string.IsNullOrEmpty(fileid))
            {
                BinaryFileAccess proc = null;
                lock (_sync_write)
                {
                    if (_writers.ContainsKey(fileid))
                    {
                        proc = _writers[fileid];
                    }
                }

                if (proc != null)
                {
                    result.Success = proc.Write(data);
                    if (!result.Success)
                    {
                        result.ErrorMessage = proc.ErrorMessage;

                        // A failed write closes the upload and deletes its recorded file, so the
                        // transfer must restart with WriteFirst.
                        _RemoveWrite(fileid, true);
                    }
                    else
                    {
                        result.ErrorMessage = string.Empty;
                        _IncrementWriteBytes(fileid, data.Length);
                    }
                }
                else
                {
                    result.ErrorMessage = "File Transfer id not found, " + fileid;
                }

                // Stamped for unknown ids too, which then enter the timed table.
                _RegisterActivity(fileid);
            }
            else
                result.ErrorMessage = "File ID Missing";

            return result;
        }


        public void CloseRead(string fileid)
        {
            if (!string.IsNullOrEmpty(fileid))
            {
                _RemoveRead(fileid);
                
                // Stamping after removal keeps the id in the timed table; on expiry the cleanup
                // finds no reader left.
                _RegisterActivity(fileid);
            }
        }

        public void CloseWrite(string fileid)
        {
            // Keeps the written file on disk by default.
            CloseWrite(fileid, false);
        }

        public void CloseWrite(string fileid, bool delete)
        {
            if (!string.IsNullOrEmpty(fileid))
            {
                _RemoveWrite(fileid, delete);

                _RegisterActivity(fileid);
            }
        }
        #endregion
    }
     
}
