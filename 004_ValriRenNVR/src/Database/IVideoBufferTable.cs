/*
 * Same shape as the data file table, but its records are image property bags.
 */
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database
{
    public interface IVideoBufferTable
    {
        long Add(BasicPropertyBag image_properties);
        void Delete(long key);
        BasicPropertyBag FindNext();
        long GetRecordCount();
    }
}
