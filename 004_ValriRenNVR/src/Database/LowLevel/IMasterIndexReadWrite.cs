/*
 * Saves and loads the datapath list for a database ID; Load returns the list through an out
 * parameter and reports success.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.Database.LowLevel
{
    public interface IMasterIndexReadWrite
    {
        bool Save(string database_id, List<DatapathInformation> datapaths);
        bool Load(string database_id, out List<DatapathInformation> datapaths);
    }
}
