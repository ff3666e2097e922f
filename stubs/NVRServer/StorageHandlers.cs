// Stand-in for the NVR server's storage: file transfers in both directions (the library's BinaryFileTransfer), the
// remote file browser (the library's LocalFileBrowserUIHelper, starting at the files setting), a file execution
// request (recorded, nothing runs) and the management of the video database's datapaths (SynchronousDatabaseHandler).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.FileFolderBrowser;
using ValriRen.NVR.Utilities;

namespace NVRServer
{
    public class StorageHandlers
    {
        #region Private Fields
        private NVRServerHost _host;
        private BinaryFileTransfer _transfer = new BinaryFileTransfer();
        private LocalFileBrowserUIHelper _browser = new LocalFileBrowserUIHelper();
        #endregion

        #region Constructor
        public StorageHandlers(NVRServerHost host)
        {
            _host = host;
            DataRequest r = host.Request;
            r.ReadFileFirstEvent += (filename, fileid) => _transfer.ReadFirst(_InFiles(filename), fileid);
            r.ReadFileNextByChunkEvent += (chunk_position, fileid) => _transfer.ReadNext(chunk_position, fileid);
            r.SetFileTransferBufferSizeEvent += _transfer.SetFileTransferBufferSize;
            r.CloseReadEvent += _transfer.CloseRead;
            r.WriteFileFirstEvent += (filename, data, overwrite, fileid, file_size) => _transfer.WriteFirst(_InFiles(filename), data, overwrite, fileid, file_size);
            r.WriteFileNextEvent += _transfer.WriteNext;
            r.IsWriteCompleteEvent += _transfer.IsWriteComplete;
            r.CloseWriteEvent += (fileid, delete) => _transfer.CloseWrite(fileid, delete);
            r.ExecuteFileEvent += _ExecuteFile;

            r.GetItemsEvent += _browser.GetItems;
            r.DeleteEvent += _browser.Delete;
            r.CreateFolderEvent += _browser.CreateFolder;
            r.RenameEvent += _browser.Rename;
            r.GetFirstAvailableNonOSFixedDriveEvent += () => host.Setting("files");
            r.GetFreeSpaceEvent += path => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;

            r.GetDatabaseIDEvent += _GetDatabaseID;
            r.GetDatapathsEvent += _GetDatapaths;
            r.GetSystemTableEvent += _GetSystemTable;
            r.GetMinimumStorageSpaceRequiredEvent += () => host.Constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE;
            r.BeginCreateDataPathEvent += _BeginCreateDataPath;
            r.BeginExpandDataPathEvent += _BeginExpandDataPath;
            r.DeleteDatapathEvent += datapath => _GetDatapaths().Where(d => _Is(d, datapath)).Select(d => host.Database.DeleteDatapath(d).IsSuccess).FirstOrDefault();
            r.IsValidDatapathEvent += datapath => host.Database.BasicDataPathValidation(datapath).IsSuccess;
            r.GetDBStatusInfoEvent += _GetDBStatusInfo;
        }
        #endregion

        #region Files
        /// <summary>
        /// Runs nothing: records the request and answers empty (success) when the file exists, else the reason.
        /// </summary>
        private string _ExecuteFile(string filename)
        {
            filename = _InFiles(filename);
            string reason = File.Exists(filename) ? string.Empty : "File not found: " + filename;
            _host.Record("ExecuteFile", filename + (reason.Length == 0 ? ": not run, the stand-in executes nothing" : ": " + reason));
            return reason;
        }

        /// <summary>
        /// A name that is not rooted (GarleZa's upload sends only the file name) is taken in the files area.
        /// </summary>
        private string _InFiles(string filename)
        {
            return Path.Combine(_host.Setting("files"), filename);
        }
        #endregion

        #region Database Management
        private List<DatapathInformation> _GetDatapaths()
        {
            List<DatapathInformation> datapaths;
            IOResult result = _host.Database.GetDatapaths(out datapaths);
            if (!result.IsSuccess)
                throw new InvalidOperationException("Datapaths not read: " + result.Message);
            return datapaths;
        }

        private static bool _Is(DatapathInformation datapath, string name)
        {
            return string.Equals(datapath.DatapathName, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The database id in the first datapath's system table; the server's own before any datapath exists.
        /// </summary>
        private string _GetDatabaseID()
        {
            DatapathInformation first = _GetDatapaths().FirstOrDefault();
            string database_id = _host.IOGroup.DatabaseID;
            if (first != null)
            {
                IOResult result = _host.Database.GetDatabaseID(first.DatapathName, out database_id);
                if (!result.IsSuccess)
                    throw new InvalidOperationException(result.Message);
            }
            return database_id;
        }

        private IndexIO.SystemTable _GetSystemTable(string datapath, out string error)
        {
            IOResult result = new DataPathReader(_host.IOGroup.DatapathIndexRequestHandler).GetSystemTable(datapath);
            error = result.IsSuccess ? string.Empty : result.Message;
            return result.GetDataProperty<IndexIO.SystemTable>(null);
        }

        private bool _BeginCreateDataPath(string location, int percentage_of_freespace, out string datapath, out string error)
        {
            IOResult result = _host.Database.CreateDataPath(location, percentage_of_freespace, out datapath);
            error = result.Message ?? string.Empty;
            _host.Record("BeginCreateDataPath", location + ", " + percentage_of_freespace + "% of the free space: " + (result.IsSuccess ? datapath : error));
            return result.IsSuccess;
        }

        private bool _BeginExpandDataPath(string datapath, long freespace_to_use, out string error)
        {
            IOResult result = _host.Database.ExpandDataPath(datapath, freespace_to_use);
            error = result.Message ?? string.Empty;
            _host.Record("BeginExpandDataPath", datapath + " by " + freespace_to_use + ": " + (result.IsSuccess ? "started" : error));
            return result.IsSuccess;
        }

        /// <summary>
        /// What the database overview shows: status (any datapath, none failing), and the newest datafile's datapath
        /// and end time.
        /// </summary>
        private Dictionary<string, string> _GetDBStatusInfo()
        {
            List<DatapathInformation> datapaths = _GetDatapaths();
            Dictionary<string, string> status = new Dictionary<string, string>();
            status["status"] = (datapaths.Count > 0 && datapaths.All(d => d.LastResult.IsSuccessOrNotSet)).ToString();
            DateTime last_write = DateTime.MinValue;
            foreach (DatapathInformation datapath in datapaths)
            {
                IndexIO.DatafileInfo[] datafiles;
                if (_host.Database.FindData(datapath.DatapathName, out datafiles).IsSuccess)
                {
                    foreach (IndexIO.DatafileInfo datafile in datafiles.Where(f => f.EndTime > last_write))
                    {
                        last_write = datafile.EndTime;
                        status["lastwriteto"] = datapath.DatapathName;
                        status["lastwritetime"] = last_write.ToString(_host.Constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
                    }
                }
            }
            return status;
        }
        #endregion
    }
}
