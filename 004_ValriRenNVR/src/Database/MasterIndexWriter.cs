/*
 * Write side of the master index of data paths. It adds and removes data paths and records
 * selection results in the static MasterIndexCache, which the constructor initializes for the
 * database. Commit is static and forwards to MasterIndexCache.Commit, so it doesn't depend on any
 * one writer instance.
 */
namespace ValriRen.NVR.Database
{
    using System.Collections.Generic;

    using ValriRen.NVR.Database.LowLevel;

    public class MasterIndexWriter : LoggingBase
    {
        public MasterIndexWriter(string database_id)
        {
            MasterIndexCache.InitializeIndex(database_id);
        }

        public IOResult AddNewDataPath(string datapath)
        {
            IOResult iores = new IOResult();

            DatapathInformation dpi = new DatapathInformation(datapath);
            int id;
            // Differs from AddExistingDataPath only in building a new DatapathInformation from the
            // path and passing false rather than true as the third argument. On success, the ID
            // from the cache becomes the result's data property.
            iores.Set( MasterIndexCache.Add(dpi, out id, false));
            
            if (iores.IsSuccess)
                iores.SetDataProperty(id);
            
            _WriteToLog(LogActivityType.DebugData, "AddNewDataPath", "Result : " + iores.IsSuccess.ToString());

            return iores;
        }


        public IOResult AddExistingDataPath(DatapathInformation dpi)
        {
            IOResult iores = new IOResult();

            int id;
            iores.Set(MasterIndexCache.Add(dpi, out id, true));

            if (iores.IsSuccess)
                iores.SetDataProperty(id);

            _WriteToLog(LogActivityType.DebugData, "AddExistingDataPath", "Result : " + iores.IsSuccess.ToString());

            return iores;
        }

        public void RemoveDataPath(DatapathInformation dpi)
        {
            MasterIndexCache.Remove(dpi);
            // Logs "null" in place of a missing path name so the message still reads clearly.
            _WriteToLog(LogActivityType.DebugData, "RemoveDataPath", "Result : " + string.Format("Removing datapath id:{0}, path:{1}", dpi.ID, !string.IsNullOrEmpty(dpi.DatapathName) ? dpi.DatapathName : "null"));
            
        }
        /// <summary>
        /// Hands the result for the given datapath ID to the cache.
        /// </summary>
        public void SetSelectedDatapathResult(int datapath_id, IOResult result)
        {
            MasterIndexCache.SetSelectedResult(datapath_id, result);
        }

        public static void Commit()
        {
            MasterIndexCache.Commit();
        }    
    }
}
