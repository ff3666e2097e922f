/*
 * Read side of the master index of data paths. Each call delegates to the static MasterIndexCache,
 * which the constructor initializes for the given database, and wraps the answer in an IOResult.
 */
namespace ValriRen.NVR.Database
{
    using System.Collections.Generic;

    using ValriRen.NVR.Database.LowLevel;

    public class MasterIndexReader : LoggingBase
    {
        public MasterIndexReader(string database_id)
        {
            MasterIndexCache.InitializeIndex(database_id);
        }

        public IOResult GetNextDatapath(out DatapathInformation dpi)
        {
            IOResult iores = new IOResult();

            //  This method has all validation abilities
            iores = MasterIndexCache.GetNext(out dpi);

            // NotSet counts as non-failure, so only an explicit failure from the cache is logged.
            if (!iores.IsSuccessOrNotSet)
                WriteToDebugErrorLog("GetNextDatapath", "Failure message : " + iores.Message);
            
            return iores;
        }

        public IOResult GetDatapathFromID(int id, out string datapath)
        {
            IOResult iores = new IOResult();

            iores.Set(MasterIndexCache.GetName(id, out datapath));


            return iores;
        }


        public IOResult GetDatapaths(out List<DatapathInformation> datapaths)
        {
            IOResult iores = new IOResult();

            datapaths = MasterIndexCache.GetDatapaths();


            // An empty list is still reported as success; only a debug message is written.
            if (datapaths.Count == 0)
                WriteToDebugLog("GetDatapaths", "No Datapaths found");

            iores.Set(true);

            return iores;
        }



        public IOResult GetNextDatapathID()
        {
            IOResult iores = new IOResult();

            iores.Set(true);
            // The next free ID is returned through the result's data property, so callers read it
            // with GetDataProperty.
            iores.SetDataProperty( MasterIndexCache.GetNextAvailableID(null));

            return iores;
        }
    }
}
