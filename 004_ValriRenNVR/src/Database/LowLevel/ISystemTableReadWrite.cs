/*
 * Contract for reading, writing and deleting the system table at a datapath, creating instances,
 * and taking over an existing table under a new database and datapath ID. Two setters supply
 * callbacks for the next datapath ID and the database ID.
 */
using System.Xml.Serialization;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;
using System;

namespace ValriRen.NVR.Database.LowLevel
{
    public interface ISystemTableReadWrite
    {
        SystemTable Read(string datapath);
        bool Write(string datapath, SystemTable st);
        bool Delete(string datapath);
        ISystemTableReadWrite CreateInstance();
        bool TakeExisting(string datapath, string assign_database_id, int assign_datapath_id, out SystemTable st);
        void SetGetNextDatapathIDCallback(Func<int> cb);
        void SetGetDatabaseIDCallback(Func<string> cb);
    }
}
