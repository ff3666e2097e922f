/*
 * Keeps day tables per datapath: datapaths come from a callback, files go through an injected file
 * manager, and dates and tables can be queried across all datapaths or for one.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Caching;

namespace ValriRen.NVR.VideoDatabase
{
  public interface IDescreteDatapathDayTableManager
  {
    void SetGetDatapathsCallback(Func<List<DatapathInformation>> cb);
    void SetFileManager( IDaytableFilemanager filemanager );
    /// <summary>
    /// Takes a data id and datafile info; removal below takes a date and a nullable id.
    /// </summary>
    void UpdateDayTable( long dataid, DatafileInfo dfi );
    void RemoveDatapathDaytable( DateTime date, long? dataid);
    void Process();
    List<DateTime> GetDates();
    List<DateTime> GetDates(string datapath);
    bool GetDayTable( DateTime date, out DayTable daytable );
    bool GetDayTable( string datapath, DateTime date, out DayTable daytable );
    /// <summary>
    /// Replaces a datapath's tables with the given list.
    /// </summary>
    void OverwriteDayTable( string datapath, List<DayTable> dt );
  }

}
