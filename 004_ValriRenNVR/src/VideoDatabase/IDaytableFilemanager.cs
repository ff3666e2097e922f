/*
 * Manages day table files by id; CreateInstance makes another manager for a given folder.
 */
using ValriRen.NVR.Database;
using System.Collections.Generic;

namespace ValriRen.NVR.VideoDatabase {
    public interface IDaytableFilemanager {
        bool LoadDayTableCollection( out DayTableCollection daytable_collection );
        void SaveDayTable( List<DayTable> dt );
        bool LoadDayTable( long id, out DayTable daytable );
        /// <summary>
        /// The id is nullable here, unlike in LoadDayTable.
        /// </summary>
        void DeleteDayTable( long? id );
        IDaytableFilemanager CreateInstance( string folder );
        string GetDayTableFolder();
    }
}
