using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.DatabaseIO;

namespace ValriRen.NVR.VideoDatabase
{
  public interface IVideoDatabaseAccess {
    DayTableCollection GetDayTableCollection();
    bool LoadDayTable( long id, out DayTable dt );
    /// <summary>
    /// Reports through IOResult, unlike LoadDayTable, which returns bool.
    /// </summary>
    IOResult FindData( long dataid, out DatafileInfo datafileInfo );
  }
}
