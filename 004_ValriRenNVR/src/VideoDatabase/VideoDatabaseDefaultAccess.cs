/*
 * Serves video database lookups for IVideoDatabaseAccess. Each call creates a new
 * SynchronousDatabaseHandler or VideoDatabaseHandler over the IORequestGroup given at construction
 * and returns that handler's result. No handler is kept between calls, so the request group is the
 * only state the calls share.
 */
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase
{
    public class CameraRecordCatalog
    {
        public long DataID { get; set; }
        public DayTable.CameraRecord CameraRecord { get; set; }
        public string DataFilePath { get; set; }
        public DatafileInfo DataFileInformation { get; set; }

        /// <summary>
        /// Only the data ID and camera record are set here; DataFilePath and DataFileInformation
        /// stay null until a caller fills them.
        /// </summary>
        public CameraRecordCatalog(long dataid, DayTable.CameraRecord camerarecord)
        {
            DataID = dataid;
            CameraRecord = camerarecord;
        }
    }

    public class VideoDatabaseDefaultAccess : IVideoDatabaseAccess
    {
        #region Private Variables
        private IORequestGroup _iogroup;
        #endregion
        #region Constructor
        public VideoDatabaseDefaultAccess(IORequestGroup iogroup)
        {
            _iogroup = iogroup;
        }
        #endregion
        #region Public Methods
        public IOResult FindData(long dataid, out DatafileInfo datafileInfo)
        {
            SynchronousDatabaseHandler sdh = new SynchronousDatabaseHandler(_iogroup);
            return sdh.FindData(dataid, out datafileInfo);
        }
        /// <summary>
        /// Gets a day table collection by loading all the day tables and returning all the day table collection information,
        /// NOW ALREADY DEPRECATED AS WE NO LONGER NEED TO LOAD A WHOLE COLLECTION.
        /// </summary>
        /// <returns></returns>
        public DayTableCollection GetDayTableCollection()
        {
            VideoDatabaseHandler vdth = new VideoDatabaseHandler(_iogroup);
            DayTableCollection result = vdth.DayTableCollection;

            // A null collection from the handler is replaced by an empty one, so this method does
            // not return null.
            if (result == null) result = new DayTableCollection();
            return result;
        }
        public bool LoadDayTable(long id, out DayTable dt)
        {
            VideoDatabaseHandler vdth = new VideoDatabaseHandler(_iogroup);
            return vdth.LoadDayTable(id, out dt);
        }
        #endregion
    }
}
