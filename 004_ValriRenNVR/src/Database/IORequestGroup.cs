/*
 * Connects the index request handler for one database to the disk. The handler raises create and
 * delete events, and the handlers here do the file work through FileSystemIO. They report back by
 * setting Success on the shared event arguments. A blank database ID leaves
 * DatapathIndexRequestHandler null and only writes an error to the log.
 */
namespace ValriRen.NVR.Database
{
    using System;

    using ValriRen.NVR.Database.LowLevel;

    public class IORequestGroup : LoggingBase
    {
        public IndexIORequestHandler DatapathIndexRequestHandler { get; set; }
        private string _databaseid;
        public string DatabaseID { get { return _databaseid; } }

        private FileSystemIO _filesystem_io = new FileSystemIO();
        private Constants _constants = new Constants();

        public IORequestGroup(string databaseid)
        {
            _databaseid = string.Empty;
            if (!string.IsNullOrWhiteSpace(databaseid))
            {
                // The ID is stored exactly as given, but the handler receives a trimmed,
                // upper-cased copy, so DatabaseID and the handler's ID can differ in case and
                // spacing.
                _databaseid = databaseid;                
                databaseid = databaseid.Trim().ToUpper();
                DatapathIndexRequestHandler = new IndexIORequestHandler(databaseid);
                DatapathIndexRequestHandler.DeleteDataFile += DatapathIndexRequestHandler_DeleteDataFile;
                DatapathIndexRequestHandler.CreateDataFile += DatapathIndexRequestHandler_CreateDataFile;
            }
            else _WriteToLog(LogActivityType.Error, "Invaid Database ID, Database ID is null or empty.");
        }

        void DatapathIndexRequestHandler_CreateDataFile(object sender, IndexIORequestHandler.FileIODataFileEventArgs e)
        {
            // Only placeholder entries are created here. For any other file type Success keeps
            // whatever value the handler set, and the failure log below depends on that value.
            if (e.DataFileInformation.FileType == DatafileTypes.Placeholder)
            {
                if (string.IsNullOrEmpty(e.DataFileInformation.Datafilename))
                {
                    //  Can't save till we have a datafilename

                    e.DataFileInformation.FileType = DatafileTypes.Placeholder;
                    e.DataFileInformation.Codec = 0;
                    e.DataFileInformation.Datafilename = string.Empty;
                    e.DataFileInformation.StartTime = new DateTime(1900, 1, 1, 0, 0, 1);

                    e.DataFileInformation.FileSize = _constants.DATABASE.DATA_FILESIZE;
                    e.DataFileInformation.FrameSize = "NA";
                    e.DataFileInformation.TotalFrames = 0;
                    e.DataFileInformation.EndTime = new DateTime(1900, 1, 1, 0, 0, 1);

                    // GetNextDataFileName with a DatafileInfo assigns the entry's record ID and
                    // builds the name from this entry, so the default metadata above is set first.
                    string filename = _filesystem_io.GetNextDataFileName(e.DataPath, e.DataFileInformation); 
                    e.DataFileInformation.Datafilename = filename;
                }

                string full_pathname = System.IO.Path.Combine(e.DataPath, e.DataFileInformation.Datafilename);
                // CreateEmptyDataFile preallocates the file at the standard data size, which is
                // the shape IsDataFilePlaceHolder later recognises.
                e.Success = _filesystem_io.CreateEmptyDataFile(full_pathname);
            }

            if (!e.Success)
            {
                _WriteToLog(LogActivityType.Error, "CreateDataPath", "Failed to create data file  name :" + e.DataFileInformation.Datafilename);
            }
        }

        void DatapathIndexRequestHandler_DeleteDataFile(object sender,  IndexIORequestHandler.FileIODataFileEventArgs e)
        {
            // A file that is already gone counts as deleted, because DeleteFile returns true when
            // nothing exists at the path.
            e.Success = _filesystem_io.DeleteFile(System.IO.Path.Combine(e.DataPath, e.DataFileInformation.Datafilename));


            _WriteToLog(e.Success ? LogActivityType.DebugData : LogActivityType.Error, "index_io_request_DeleteDataFile", "name : " + e.DataFileInformation.Datafilename +  ", type : " + e.DataFileInformation.FileType.ToString() + ", result : " + e.Success.ToString());
        }
    }

}
