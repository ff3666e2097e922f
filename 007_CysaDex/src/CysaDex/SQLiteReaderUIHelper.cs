/*
 * Adapters that give the log viewer one interface, whether logs are read on this machine or over
 * remote procedure calls. The local SQLite reader sends each Find to a new data-access object. The
 * two remote readers each hold a RemoteProcedureCalls built from an owner window and a connection,
 * and forward every call with its arguments unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValriRen.NVR.Logging;
using static ValriRen.NVR.LoggingBase;
using ValriRen.NVR.LogReader;
using ValriRen.RemoteAccess;
using ValriRen.NVR.Networking;

namespace CysaDex
{
  public class LocalLogSQLiteReaderUIHelper : ILogSQLReader
  {
    public List<LogDataModel> Find(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, Int32 page_index, Int32 page_size)
    {
            // A new data-access object is made on every call. Nothing is cached between pages.
            return new ValriRen.NVR.Database.SQLiteLoggingDataAccess().Find(start_time, end_time, order_direction, field, filter, custom_query, page_index, page_size);
    }
  }

    public class RemoteLogFolderStructureReaderUIhelper : ILogFolderStructureReader
    {
        private RemoteProcedureCalls _RPC;

        public RemoteLogFolderStructureReaderUIhelper(Window owner, ConnectionInformation connection)
        {
            // The RemoteProcedureCalls object is created first. The connection's Client is filled
            // in afterwards, and only when it is still null; an existing Client is kept.
            this._RPC = new RemoteProcedureCalls(owner, connection);

            if (connection.Client == null)
                connection.Client = ClientBuilder.Build(connection);
        }

        public List<FolderInfo> GetApplicationLogFolderInfo()
        {
            return this._RPC.GetApplicationLogFolderInfo();
        }

        public List<FolderInfo> GetDebugLogFolderInfo()
        {
            return this._RPC.GetDebugLogFolderInfo();
        }

        public List<LogActivity> ReadParseLogFile(List<FileItem> file_items)
        {
            return this._RPC.ReadParseLogFile(file_items);
        }

        /// <summary>
        /// Overload that names a single log file by full path instead of a list of file items.
        /// </summary>
        public List<LogActivity> ReadParseLogFile(string full_filename)
        {
            return this._RPC.ReadParseLogFile(full_filename);
        }
    }

  public class RemoteLogSQLiteReaderUIHelper : ILogSQLReader
  {
    private RemoteProcedureCalls _RPC;

    public RemoteLogSQLiteReaderUIHelper(Window owner, ConnectionInformation connection)
    {
      this._RPC = new RemoteProcedureCalls(owner, connection);
    
      if (connection.Client == null)
            connection.Client = ClientBuilder.Build(connection);
    }
    public List<LogDataModel> Find(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, Int32 page_index, Int32 page_size)
    {
      // Paging, ordering, filter and custom query are all passed through to the remote
      // ReadSQLiteLogs call as given.
      return this._RPC.ReadSQLiteLogs(start_time, end_time, order_direction, field, filter, custom_query, page_index, page_size);
    }
  }
}
