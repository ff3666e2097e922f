/*
 * Reads the day table collection, one day table by id, and datafile info by data id.
 */
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase
{
  public interface IVideoDatabaseAccess {
    DayTableCollection GetDayTableCollection();
    bool LoadDayTable( long id, out DayTable dt );
    IOResult FindData( long dataid, out DatafileInfo datafileInfo );
  }
}
