/*
 * Adds image property bags to the database and keeps a video buffer record, with add, remove by
 * the returned id, count and next-item reads.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;
using System.Windows;

namespace ValriRen.NVR.VideoDatabase
{
  public interface IVideoDatabaseHandler
  {
    IOResult AddToDatabase( BasicPropertyBag image_properties );
    long AddToVideBufferRecord( BasicPropertyBag image_properties );
    void RemoveFromVideoBufferRecord( long id );
    long GetVideoBufferRecordCount();
    BasicPropertyBag GetNextFromVideoBuffer();
  }
}
