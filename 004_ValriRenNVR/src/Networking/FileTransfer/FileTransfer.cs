using ValriRen.NVR.Utilities;
using ValriRen.Utilities.StringManipulation;
using ValriRen.WCF.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ValriRen.NVR.Networking.FileTransfer
{
    /// <summary>
    /// Downloads one remote file in chunks onto a local file. Results are reported through
    /// TransferProgress and TransferComplete. An instance handles only one download at a time,
    /// guarded by _download_in_progress.
    /// </summary>
    public class FileDownload : ITransfer
    {
        #region Public Properties
        public string ReferenceID { get; set; }
        /// <summary>
        /// Maximum number of attempts per chunk, not extra retries. With the default of 10, a chunk
        /// is tried at most 10 times.
        /// </summary>
        public int MaximumRetriesOnTransferError { get; set; }
        #endregion

        #region Events
        public event TransferProgressDelegate TransferProgress;
        public event TransferCompletedDelegate TransferComplete;
        #endregion

        #region Private Fields
        private WCFClientHelper<IDataRequest> _client;
        private BinaryFileTransfer _bt = new NVR.Utilities.BinaryFileTransfer();
        private object _queued_state = null;
        private bool _download_in_progress = false;
        /// <summary>
        /// Read and written under _sync_cancel, because Cancel can be called from a thread other
        /// than the worker.
        /// </summary>
        private bool _cancel = false;
        private object _sync_cancel = new object();
        private TransferRate _transfer_rate = new TransferRate();
        #endregion

        #region Public Methods
        public FileDownload()
        {
            ReferenceID = string.Empty;
            _client = new WCFClientHelper<IDataRequest>();
            MaximumRetriesOnTransferError = 10;
        }

        public void Cancel()
        {
            lock (_sync_cancel) { _cancel = true; }
        }

        /// <summary>
        /// Does nothing while a download is running. A null FileDetail or an empty RemoteFilename
        /// drops the request without raising any event. If start_immediately is false, the state is
        /// only stored until QueueStart is called.
        /// </summary>
        public void Start(FileTransferDetails progress, int buffer_size, bool start_immediately)
        {
            // This is read without a lock, and _DownloadFile sets it only once it is running on
            // the pool thread. Two quick calls to Start can therefore both pass this check.
            if (!_download_in_progress)
            {
                ReferenceID = progress.ID;
                NVR.Networking.FileTransfer.TransferStateInformation state = new NVR.Networking.FileTransfer.TransferStateInformation();
                _queued_state = null;
                state.FileDetail = progress;
                state.Connection = progress.Connection;
                state.BufferSize = buffer_size;
                if (state.FileDetail != null &&
                    !string.IsNullOrEmpty(state.FileDetail.RemoteFilename))
                {
                    if (start_immediately)
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(_ThreadProcDownloadFile), state);
                    }
                    else
                    {
                        _queued_state = state;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the stored download synchronously on the calling thread, so this call blocks until
        /// the transfer finishes.
        /// </summary>
        public void QueueStart()
        {
            if (!_download_in_progress)
            {
                if (_queued_state != null)
                {
                    _download_in_progress = true;
                    _ThreadProcDownloadFile(_queued_state);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Example: 50 of 200 bytes gives 25. The result is capped at 100. A file_size of 0 makes a
        /// float division that gives NaN or infinity, not an exception.
        /// </summary>
        private int _CalcPercentage(long file_size, long progress)
        {
            int retValue = (int)((float)progress / (float)file_size * 100);
            if (retValue > 100) retValue = 100;
            return retValue;
        }

        private bool _IsCancelled()
        {
            bool retValue = false;
            lock (_sync_cancel) { retValue = _cancel; }
            return retValue;
        }

        private FindFirstInformation _RemoteReadFileFirst(string filename, string referenceid)
        {
            FindFirstInformation retValue = new FindFirstInformation();
            ServiceResult<FindFirstInformation> result = _client.CallProcedure<FindFirstInformation>(service => service.ReadFileFirst(filename, referenceid));
            if (result.IsSuccess) retValue = result.ResultData;
            else
            {
                retValue.Success = false;
                retValue.ErrorMessage = "Remote Read ERROR : " + result.ExtendedMessage;
            }
            return retValue;
        }

        private FindNextInformation _RemoteReadFileNext(string fileid)
        {
            // -1 is passed as the chunk position for a read by id alone.
            return _RemoteReadFileNext(-1, fileid);
        }

        /// <summary>
        /// Retries only when the call status is not RequestFailure, and stops early if the client has
        /// lost its connection. With 10 attempts and repeated non-fatal errors, the service is
        /// called 10 times and the last error is returned.
        /// </summary>
        private FindNextInformation _RemoteReadFileNext(int chunk_position, string fileid)
        {
            FindNextInformation retValue = new FindNextInformation();

            int retry_count = MaximumRetriesOnTransferError;
            while (retry_count > 0)
            {
                bool retry = false;
                retry_count -= 1;

                ServiceResult<FindNextInformation> result = _client.CallProcedure<FindNextInformation>(service => service.ReadFileNextByChunk(chunk_position, fileid));
                if (result.IsSuccess)
                {
                    retValue = result.ResultData;
                    if (retValue.Success) retValue.ErrorMessage = string.Empty;
                }
                else
                {
                    // RequestFailure is treated as final, so only other failure kinds are retried.
                    if (result.Result != ServiceResultType.RequestFailure) retry = true;
                    retValue.Success = false;
                    retValue.ErrorMessage = "Remote Read ERROR : " + result.ExtendedMessage + "_client : " + _client.ErrorMessage;
                }

                // Setting the counter to 0 is the only way out of the loop other than running out
                // of attempts.
                if (retValue.Success) retry_count = 0;
                if (!retValue.Success)
                {
                    if (!retry) retry_count = 0;
                    else
                    {
                        if (!_client.IsConnected())
                        {
                            retry_count = 0;
                            retValue.ErrorMessage = "Connection Failed On Retry, " + _client.ErrorMessage;
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Deletes the partial local file on failure. The early failure paths pass string.Empty as
        /// the filename, so nothing is deleted there. The in-progress flag is cleared only after
        /// the completion handler returns.
        /// </summary>
        private void _DoDownloadComplete(bool success, string error_message, string destination_filename, string reference_id)
        {
            if (!success) _DeleteFile(destination_filename);
            if (TransferComplete != null)
            {
                TransferCompleteEventArgs args = new TransferCompleteEventArgs();
                args.Success = success;
                args.FileName = destination_filename;
                args.RefernceID = reference_id;

                args.FileSize = _transfer_rate.FileSize;
                if (!args.Success) args.ErrorMessage = error_message;
                else args.ErrorMessage = "Download Successfull";

                // Forced to 100 so the final rate is worked out over the whole file, even when the
                // transfer failed.
                _transfer_rate.PercentageDone = 100;
                args.TransferRate = _transfer_rate.GetRate();

                TransferComplete(this, args);
            }
            // Cleared after the event handler runs, so a handler that calls Start again from
            // inside TransferComplete will be ignored.
            _download_in_progress = false;
        }

        private void _DeleteFile(string destination_filename)
        {
            if (!string.IsNullOrEmpty(destination_filename))
            {
                try
                {
                    if (File.Exists(destination_filename))
                    {
                        File.Delete(destination_filename);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public bool IsTransferring()
        {
            return _download_in_progress;
        }

        /// <summary>
        /// Stops any exception from escaping onto the pool thread. An exception thrown mid-transfer
        /// means TransferComplete is never raised and _download_in_progress stays true.
        /// </summary>
        private void _ThreadProcDownloadFile(object state)
        {
            try
            {
                _DownloadFile(state);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A size of 0 or below leaves the server default in place. The result is not checked, so a
        /// failure here does not stop the download.
        /// </summary>
        private void _RequestSetBufferSize(string fileid, int buffer_size)
        {
            if (buffer_size > 0)
            {
                ServiceResult result = _client.CallProcedure(service => service.SetFileTransferBufferSize(fileid, buffer_size));
            }
        }

        /// <summary>
        /// Sequence: connect, set the buffer size, read the first chunk and its header, write the
        /// local file, read chunks 1 to Chunks, check the size, close both ends, then report. Every
        /// exit path calls _DoDownloadComplete exactly once.
        /// </summary>
        private void _DownloadFile(object state)
        {
            _download_in_progress = true;
            // Reset without the lock, so a Cancel made before the worker starts is lost.
            _cancel = false;

            NVR.Networking.FileTransfer.TransferStateInformation transfer_state = (NVR.Networking.FileTransfer.TransferStateInformation)state;
            // A client supplied with the connection replaces the instance's own client and is
            // reused afterwards. Otherwise the default client is pointed at the host and port.
            if (transfer_state.Connection.Client != null) _client = transfer_state.Connection.Client;
            else
            {
                _client.IPAddress = transfer_state.FileDetail.Connection.Host;
                _client.Port = transfer_state.FileDetail.Connection.Port;
                _client.ServiceName = NVR.Utilities.General.WCFServiceName();
            }

            Debug.WriteLine(DateTime.Now.ToString() + "Connecting..");

            Debug.WriteLine("Setting custom buffer size : " + transfer_state.BufferSize.ToString());
            if (_client.IsConnected()) _RequestSetBufferSize(transfer_state.FileDetail.ID, transfer_state.BufferSize);

            if (_client.IsConnected())
            {
                Debug.WriteLine(DateTime.Now.ToString() + "Connected");

                Debug.WriteLine(DateTime.Now.ToString() + "Read first");

                FindFirstInformation first_read = _RemoteReadFileFirst(transfer_state.FileDetail.RemoteFilename, transfer_state.FileDetail.ID);

                Debug.WriteLine(DateTime.Now.ToString() + "done read first");

                // An empty first chunk is treated as a read failure, so zero-byte files cannot be
                // downloaded.
                if (first_read.Success && first_read.FileData.Length != 0)
                {
                    Debug.WriteLine("File Size : " + first_read.FileSize.ToString());
                    // Timing starts after the first remote read, so connection setup is not
                    // counted in the rate.
                    _transfer_rate.StartTime = DateTime.Now;
                    Debug.WriteLine(DateTime.Now.ToString() + "write first");
                    FindFirstInformation write_first_result = _bt.WriteFirst(transfer_state.FileDetail.LocalFilename, first_read.FileData, true, transfer_state.FileDetail.ID);
                    Debug.WriteLine(DateTime.Now.ToString() + "done write first");
                    if (write_first_result.Success)
                    {

                        Debug.WriteLine(DateTime.Now.ToString() + " entering TransferProgress delegate");
                        TransferProgressEventArgs args = new TransferProgressEventArgs();
                        if (TransferProgress != null)
                        {
                            // The file size for the rate is set only when a progress handler is
                            // attached. Without one, the completion event reports whatever
                            // FileSize the rate object already held.
                            _transfer_rate.FileSize = first_read.FileSize;
                            args.RefernceID = transfer_state.FileDetail.ID;
                            args.FileSize = first_read.FileSize;
                            args.PercentageDone = _CalcPercentage(first_read.FileSize, _bt.GetWriteLength(first_read.FindID));
                            _transfer_rate.PercentageDone = args.PercentageDone;
                            args.TransferRate = _transfer_rate.GetRate();
                            args.TimeRemaining = _transfer_rate.GetTimeRemaining();
                            TransferProgress(this, args);
                        }
                        Debug.WriteLine(DateTime.Now.ToString() + " exited TransferProgress delegate");
                        FindNextInformation read_next_info = new FindNextInformation();
                        read_next_info.Success = true;

                        // The first reply already carried chunk 0 of the data.
                        int chunk = 1; //skip first chunk because read first obviously included the first chunk along with file information
                        int total_chunks = first_read.Chunks;
                        Debug.WriteLine("Total Chunks : " + total_chunks.ToString());
                        while (read_next_info.Success && chunk <= total_chunks)
                        {
                            Debug.WriteLine(DateTime.Now.ToString() + " starting readnext");
                            Debug.WriteLine("chunk # :  " + chunk.ToString() + " of " + total_chunks.ToString());
                            read_next_info = _RemoteReadFileNext(chunk, first_read.FindID);
                            Debug.WriteLine(DateTime.Now.ToString() + " exited readnext, result : " + read_next_info.Success.ToString());
                            // Cancellation is checked after each chunk is read, so the chunk
                            // already fetched is thrown away.
                            if (read_next_info.Success && !_IsCancelled())
                            {
                                if (read_next_info.FileData.Length != 0)
                                {
                                    Debug.WriteLine(DateTime.Now.ToString() + " write next, data len : " + read_next_info.FileData.Length.ToString());
                                    FindNextInformation write_next_result = _bt.WriteNext(write_first_result.FindID, read_next_info.FileData);
                                    if (write_next_result.Success)
                                    {
                                        if (TransferProgress != null)
                                        {
                                            args.RefernceID = transfer_state.FileDetail.ID;
                                            args.PercentageDone = _CalcPercentage(first_read.FileSize, _bt.GetWriteLength(write_first_result.FindID));
                                            _transfer_rate.PercentageDone = args.PercentageDone;
                                            string rate = _transfer_rate.GetRate();
                                            // Until the rate object has enough data to return a
                                            // rate, the bytes written so far are shown instead.
                                            args.TransferRate = (rate == "Unknown" ? SizeMeasurementToStringConversions.FileSizeToString(_bt.GetWriteLength(write_first_result.FindID)) + " Downloaded..." : rate);
                                            args.TimeRemaining = _transfer_rate.GetTimeRemaining();
                                            TransferProgress(this, args);
                                        }
                                        chunk++;
                                    }
                                    else
                                    {
                                        read_next_info.Success = false;
                                        read_next_info.ErrorMessage = "Local Write ERROR : " + write_next_result.ErrorMessage;
                                    }
                                }
                                else
                                {
                                    // An empty chunk ends the loop without an error message. The
                                    // size check below then decides whether the download
                                    // succeeded.
                                    read_next_info.Success = false;
                                }
                            }
                            else
                            {
                                // A remote error keeps Success false and adds a prefix to the
                                // message, which ends the loop.
                                if (!_IsCancelled())
                                {
                                    read_next_info.ErrorMessage = "Remote Read ERROR : " + read_next_info.ErrorMessage;
                                }
                                else
                                {
                                    read_next_info.Success = false;
                                    read_next_info.ErrorMessage = "User Cancelled Download";
                                }
                            }
                        }
                        // Success depends only on the written length matching FileSize, not on how
                        // the loop ended. A cancel that happens after the last chunk still reports
                        // success.
                        bool read_complete = _bt.IsWriteComplete(write_first_result.FindID, first_read.FileSize);
                        if (!read_complete && !_IsCancelled()) read_next_info.ErrorMessage = "READ ERROR : Read Incompleted, File Size Mismatch";

                        Debug.WriteLine("Read complete : " + read_complete.ToString() + ", size : " + first_read.FileSize.ToString());

                        // The remote handle is closed before the local one, and the result is
                        // ignored. Both are closed on every path that got past the first write.
                        ServiceResult close_result = _client.CallProcedure(service => service.CloseRead(first_read.FindID));
                        _bt.CloseWrite(write_first_result.FindID);
                        _DoDownloadComplete(read_complete, read_next_info.ErrorMessage, transfer_state.FileDetail.LocalFilename, transfer_state.FileDetail.ID);
                    }
                    else _DoDownloadComplete(false, "Local Write ERROR : " + write_first_result.ErrorMessage, string.Empty, transfer_state.FileDetail.ID);
                }
                else _DoDownloadComplete(false, "Remote Read ERROR : " + first_read.ErrorMessage, string.Empty, transfer_state.FileDetail.ID);
            }
            else _DoDownloadComplete(false, "Connection ERROR : " + _client.ErrorMessage, string.Empty, transfer_state.FileDetail.ID);
        }
        #endregion
    }

    /// <summary>
    /// Uploads a local file to the recorder in chunks, optionally asking for it to be executed
    /// after a successful upload. An instance handles only one upload at a time.
    /// </summary>
    public class FileUpload : ITransfer
    {
        #region Public Properties
        public string ReferenceID { get; set; }
        #endregion

        #region Events
        public event TransferProgressDelegate TransferProgress;
        public event TransferCompletedDelegate TransferComplete;
        #endregion

        #region Private Fields
        private WCFClientHelper<IDataRequest> _client;
        private BinaryFileTransfer _bt = new NVR.Utilities.BinaryFileTransfer();
        private object _queued_state = null;
        private bool _upload_in_progress = false;
        private bool _cancel = false;
        private object _sync_cancel = new object();
        private TransferRate _transfer_rate = new TransferRate();
        #endregion

        #region Public Methods

        public FileUpload()
        {
            // Sets the local read chunk size, and so the size of each WriteFileNext payload.
            _bt.DefaultBufferSize = 128000;
            ReferenceID = string.Empty;
            _client = new WCFClientHelper<IDataRequest>();
        }

        public void Cancel()
        {
            lock (_sync_cancel) { _cancel = true; }
        }

        private bool _IsCancelled()
        {
            bool retValue = false;
            lock (_sync_cancel) { retValue = _cancel; }
            return retValue;
        }

        /// <summary>
        /// Returns the transfer's ID, or string.Empty when the request was ignored because an
        /// upload was running or the local filename was missing. A null file_details throws before
        /// that check.
        /// </summary>
        public string Start(FileTransferDetails file_details, bool start_upload_immediately, bool execute)
        {
            ReferenceID = string.Empty;
            if (!_upload_in_progress)
            {
                NVR.Networking.FileTransfer.TransferStateInformation state = new NVR.Networking.FileTransfer.TransferStateInformation();
                _queued_state = null;
                state.FileDetail = file_details;
                state.Connection = file_details.Connection;
                state.Execute = execute;
                if (state.FileDetail != null &&
                    !string.IsNullOrEmpty(state.FileDetail.LocalFilename))
                {
                    ReferenceID = state.FileDetail.ID;
                    if (start_upload_immediately)
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(_ThreadProcUploadFile), state);
                    }
                    else
                    {
                        _queued_state = state;
                    }
                }
            }
            return ReferenceID;
        }

        /// <summary>
        /// Runs the stored upload on the calling thread and blocks until it finishes.
        /// </summary>
        public void QueueStart()
        {
            if (!_upload_in_progress)
            {
                if (_queued_state != null)
                {
                    _upload_in_progress = true;
                    _ThreadProcUploadFile(_queued_state);
                }
            }
        }

        private int _CalcPercentage(long file_size, long progress)
        {
            int retValue = (int)((float)progress / (float)file_size * 100);
            if (retValue > 100) retValue = 100;
            return retValue;
        }

        private FindFirstInformation _RemoteWriteFileFirst(string filename, byte[] data, bool overwrite, string referenceid, long file_size)
        {
            FindFirstInformation retValue = new FindFirstInformation();
            ServiceResult<FindFirstInformation> result = _client.CallProcedure<FindFirstInformation>(service => service.WriteFileFirst(filename, data, overwrite, referenceid, file_size));
            if (result.IsSuccess) retValue = result.ResultData;
            else
            {
                retValue.Success = false;
                retValue.ErrorMessage = "Remote Write ERROR : " + result.ExtendedMessage;
            }
            return retValue;
        }

        /// <summary>
        /// Sent once, with no retry, unlike a download chunk read. Any failure ends the upload.
        /// </summary>
        private FindNextInformation _RemoteWriteFileNext(string fileid, byte[] data)
        {
            FindNextInformation retValue = new FindNextInformation();
            ServiceResult<FindNextInformation> result = _client.CallProcedure<FindNextInformation>(service => service.WriteFileNext(fileid, data));
            if (result.IsSuccess) retValue = result.ResultData;
            else
            {
                retValue.Success = false;
                retValue.ErrorMessage = "Remote Write ERROR : " + result.ExtendedMessage;
            }
            return retValue;
        }

        private void _DoUploadComplete(bool success, string error_message, string destination_filename, string reference_id, bool execute)
        {
            if (TransferComplete != null)
            {
                TransferCompleteEventArgs args = new TransferCompleteEventArgs();
                args.RefernceID = reference_id;
                args.Success = success;
                args.FileName = destination_filename;
                // Execution is requested only when the upload succeeded.
                args.Execute = success ? execute : false;

                args.FileSize = _transfer_rate.FileSize;
                if (!args.Success) args.ErrorMessage = error_message;
                else args.ErrorMessage = "Upload Successfull";

                _transfer_rate.PercentageDone = 100;
                args.TransferRate = _transfer_rate.GetRate();

                TransferComplete(this, args);
            }
            _upload_in_progress = false;

        }
        public bool IsTransferring()
        {
            return _upload_in_progress;
        }

        /// <summary>
        /// A blank filename falls back to the stored upload's remote name. This works only while
        /// _queued_state is set, otherwise the service gets the blank name. Returns true only when
        /// the call succeeds and the service replies with an empty string.
        /// </summary>
        public bool ExecuteFile(string filename)
        {
            bool retValue = false;
            if (string.IsNullOrWhiteSpace(filename))
            {

                if (_queued_state != null)
                {
                    filename = ((NVR.Networking.FileTransfer.TransferStateInformation)_queued_state).FileDetail.RemoteFilename;
                }
            }
            ServiceResult<string> result = _client.CallProcedure<string>(service => service.ExecuteFile(filename));
            if (result.IsSuccess) retValue = string.IsNullOrEmpty(result.ResultData);
            return retValue;
        }


        /// <summary>
        /// Does the upload work directly, with no exception guard around it. An exception here
        /// escapes onto the pool thread or back to the QueueStart caller.
        /// </summary>
        private void _ThreadProcUploadFile(object state)
        {
            _upload_in_progress = true;
            _cancel = false;

            NVR.Networking.FileTransfer.TransferStateInformation transfer_state = (NVR.Networking.FileTransfer.TransferStateInformation)state;
            if (transfer_state.Connection.Client != null)
            {
                _client = transfer_state.Connection.Client;
            }
            else
            {
                _client.IPAddress = transfer_state.FileDetail.Connection.Host;
                _client.Port = transfer_state.FileDetail.Connection.Port;
                _client.ServiceName = NVR.Utilities.General.WCFServiceName();
            }

            if (_client.IsConnected())
            {
                FindFirstInformation first_read = _bt.ReadFirst(transfer_state.FileDetail.LocalFilename, transfer_state.FileDetail.ID);
                // An empty first read is treated as a failure, so zero-byte files cannot be
                // uploaded.
                if (first_read.Success && first_read.FileData.Length != 0)
                {
                    _transfer_rate.StartTime = DateTime.Now;
                    FindFirstInformation first_write = _RemoteWriteFileFirst(transfer_state.FileDetail.RemoteFilename, first_read.FileData, true, transfer_state.FileDetail.ID, first_read.FileSize);
                    if (first_write.Success)
                    {
                        TransferProgressEventArgs args = new TransferProgressEventArgs();
                        if (TransferProgress != null)
                        {
                            _transfer_rate.FileSize = first_read.FileSize;
                            args.RefernceID = transfer_state.FileDetail.ID;
                            args.FileSize = first_read.FileSize;
                            args.PercentageDone = _CalcPercentage(first_read.FileSize, _bt.GetReadLength(first_read.FindID));
                            _transfer_rate.PercentageDone = args.PercentageDone;
                            args.TransferRate = _transfer_rate.GetRate();
                            args.TimeRemaining = _transfer_rate.GetTimeRemaining();
                            TransferProgress(this, args);
                        }

                        FindNextInformation read_next_info = new FindNextInformation();
                        read_next_info.Success = true;
                        // The loop ends on a local read failure, a remote write failure, an empty
                        // chunk (which marks end of file) or a cancel.
                        while (read_next_info.Success)
                        {
                            read_next_info = _bt.ReadNext(first_read.FindID);
                            if (read_next_info.Success && !_IsCancelled())
                            {
                                if (read_next_info.FileData.Length != 0)
                                {
                                    FindNextInformation write_next_result = _RemoteWriteFileNext(first_write.FindID, read_next_info.FileData);
                                    if (write_next_result.Success)
                                    {
                                        if (TransferProgress != null)
                                        {
                                            args.RefernceID = transfer_state.FileDetail.ID;
                                            args.FileSize = first_read.FileSize;
                                            args.PercentageDone = _CalcPercentage(first_read.FileSize, _bt.GetReadLength(first_read.FindID));
                                            _transfer_rate.PercentageDone = args.PercentageDone;
                                            args.TransferRate = _transfer_rate.GetRate();
                                            args.TimeRemaining = _transfer_rate.GetTimeRemaining();
                                            TransferProgress(this, args);
                                        }
                                    }
                                    else
                                    {
                                        read_next_info.Success = false;
                                        read_next_info.ErrorMessage = "Remote Write ERROR : " + write_next_result.ErrorMessage;
                                    }
                                }
                                else
                                {
                                    read_next_info.Success = false;
                                }
                            }
                            else
                            {
                                if (!_IsCancelled())
                                {
                                    read_next_info.ErrorMessage = "Local Read ERROR : " + read_next_info.ErrorMessage;
                                }
                                else
                                {
                                    read_next_info.Success = false;
                                    // The same text as the download's cancel message, here
                                    // reported for an upload.
                                    read_next_info.ErrorMessage = "User Cancelled Download";
                                }
                            }
                        }

                        // The remote side checks the received size. If that call fails the result
                        // is false, and the upload is reported as failed.
                        bool write_complete = _RemoteIsWriteComplete(first_write.FindID, first_read.FileSize);
                        // The second argument is true when the write is incomplete. The remote
                        // side then handles the partial file, which the local code does not
                        // delete.
                        ServiceResult close_result = _client.CallProcedure(service => service.CloseWrite(first_write.FindID, !write_complete));
                        _bt.CloseRead(first_read.FindID);
                        _DoUploadComplete(write_complete, read_next_info.ErrorMessage, transfer_state.FileDetail.LocalFilename, transfer_state.FileDetail.ID, transfer_state.Execute);
                    }
                    else _DoUploadComplete(false, "Local Write ERROR : " + first_write.ErrorMessage, string.Empty, transfer_state.FileDetail.ID, transfer_state.Execute);
                }
                else _DoUploadComplete(false, "Local Read ERROR : " + first_read.ErrorMessage, string.Empty, transfer_state.FileDetail.ID, transfer_state.Execute);
            }
            else _DoUploadComplete(false, "Connection ERROR : " + _client.ErrorMessage, string.Empty, transfer_state.FileDetail.ID, transfer_state.Execute);
        }

        /// <summary>
        /// The error set on retValue is never returned. Callers see only false.
        /// </summary>
        private bool _RemoteIsWriteComplete(string referenceid, long file_size)
        {
            FindFirstInformation retValue = new FindFirstInformation();
            bool written = false;
            ServiceResult<bool> result = _client.CallProcedure<bool>(service => service.IsWriteComplete(referenceid, file_size));
            if (result.IsSuccess) written = result.ResultData;
            else
            {
                retValue.Success = false;
                retValue.ErrorMessage = "Remote Write ERROR : " + result.ExtendedMessage;
            }
            return written;
        }

    }
    #endregion

    public class TransferProgressEventArgs : System.EventArgs
    {
        public long FileSize { get; set; }
        public int PercentageDone { get; set; }
        public string RefernceID { get; set; }
        public string TransferRate { get; set; }
        public string TimeRemaining { get; set; }
    }

    /// <summary>
    /// Execute defaults to false, and the upload completion sets it to true only when the upload
    /// succeeded.
    /// </summary>
    public class TransferCompleteEventArgs : System.EventArgs
    {
        #region Constructors
        public TransferCompleteEventArgs()
        {
            Execute = false;
        }
        #endregion

        #region Public Properties
        public long FileSize { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string FileName { get; set; }
        public string RefernceID { get; set; }
        public bool Execute { get; set; }
        public string TransferRate { get; set; }
        #endregion
    }

    /// <summary>
    /// ID is used as the transfer reference and is passed to the remote service. LocalFilename is
    /// required for uploads and RemoteFilename for downloads.
    /// </summary>
    public class FileTransferDetails
    {
        #region Public Properties
        public ConnectionInformation Connection { get; set; }
        public string ID { get; set; }
        public string RemoteFilename { get; set; }
        public string LocalFilename { get; set; }
        #endregion
    }
}
