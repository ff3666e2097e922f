/*
 * Loads, saves and deletes day tables by file name under the root folder set by SetRootFolder.
 */
using ValriRen.NVR.Database;

namespace ValriRen.NVR.VideoDatabase
{
    public interface IDayTableReadWrite {
        void SetRootFolder( string folder );
        DayTable  LoadDayTable( string filename );
        bool SaveDayTable( string filename, DayTable dt );
        void DeleteDayTable( string filename );
        string GetFolderName();
    }
}
