/*
 * Contract for a table of data file records: add returning a key, delete by key, iterate, count.
 */
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database
{
    public interface IDataFileInformationTable
    {
       
        long Add(DatafileInfo  dfileinfo);
        void Delete(long key);

        DatafileInfo FindNext();
        
        long GetRecordCount();
    }
}
