/*
 * Keeps one day-table collection per datapath and applies updates to it. Callers queue add and
 * remove requests, and Process drains both queues on a thread pool thread. The blocking and read
 * methods work directly. Data IDs are mapped to datapath names through a cache that is refilled
 * from the callback given to SetGetDatapathsCallback. SetFileManager and that callback must be set
 * before use, because the file manager is called without a null check. Every access to the
 * collections runs under _sync_datapaths. Monitor locks are reentrant, so the nested locks in the
 * helpers do not deadlock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
	public class DiscreteDatapathDayTableManager : IDescreteDatapathDayTableManager
	{
		private string _classname = "DiscreteDatapathDayTableManager";
		/// <summary>
		/// Cache keyed case-insensitively by datapath name. It holds only collections that the file
		/// manager loaded successfully.
		/// </summary>
		private Dictionary<string, DayTableCollection> _datapaths_daytablecollection;
		private StringComparer comparer = StringComparer.OrdinalIgnoreCase;

		public DiscreteDatapathDayTableManager()
		{
			_datapaths_daytablecollection = new Dictionary<string, DayTableCollection>(comparer);
		}

		private object _sync_datapaths = new object();
		private Dictionary<DateTime, List<long>> _daytable_removals = new Dictionary<DateTime, List<long>>();
		/// <summary>
		/// Maps a datapath ID to its name, filled lazily from the datapaths callback.
		/// </summary>
		private Dictionary<int, string> _datapaths = new Dictionary<int, string>();
		/// <summary>
		/// Splits the data ID into a datapath ID and a second part, and looks up only the datapath
		/// ID. On a miss the whole map is refreshed from the callback and looked up again. An ID
		/// that is still unknown yields an empty string.
		/// </summary>
		private string _GetDatapathName(long dataid)
		{
			string result = string.Empty;

			int did = 0;
			int iid = 0;
			General.ConvertFromDataID(dataid, out did, out iid);
			lock (_sync_datapaths)
			{
				if (_datapaths.ContainsKey(did)) result = _datapaths[did];
				if (string.IsNullOrEmpty(result))
				{
					var dps = _GetDatapaths();
					foreach (var dp in dps)
					{
						_datapaths[dp.ID] = dp.DatapathName;
					}
					if (_datapaths.ContainsKey(did)) result = _datapaths[did];
				}
			}
			return result;
		}

		private Func<List<DatapathInformation>> _GetDatapathsCallback = null;
		/// <summary>
		/// Returns a copy of the callback's list, or an empty list when no callback is set.
		/// </summary>
		private List<DatapathInformation> _GetDatapaths()
		{
			List<DatapathInformation> result = new List<DatapathInformation>();
			if (_GetDatapathsCallback != null)
			{
				result = new List<DatapathInformation>(_GetDatapathsCallback());
			}

			return result;
		}

		/// <summary>
		/// Pending additions; drained only by _Process.
		/// </summary>
		ConcurrentQueue<KeyValuePair<long, DatafileInfo>> _info_to_add = new ConcurrentQueue<KeyValuePair<long, DatafileInfo>>();
		/// <summary>
		/// Does nothing when the data ID maps to no known datapath. DayTable.Add fills a new table
		/// from the file's camera, start and end, and returns a remainder list. The new table is
		/// appended to that list, and every table in it is then handled on its own.
		/// </summary>
		private void _UpdateDayTable(long dataid, DatafileInfo dfi)
		{
			var datapath = _GetDatapathName(dataid);

			if (!string.IsNullOrEmpty(datapath))
			{
				lock (_sync_datapaths)
				{
					var daytable = new DayTable();
					List<DayTable> remainder;
					daytable.Add(dfi.CameraNumber, dfi.StartTime, dfi.EndTime, dataid, out remainder);
					remainder.Add(daytable);

					var dayman = _filemanager.CreateInstance(datapath);
					var dt_collection = _GetDayTableCollection(dayman, datapath);

					foreach (var dt in remainder)
					{
						// When the collection already has a table for this date, the first stored
						// one is merged in and its DataID is adopted. The save then replaces that
						// stored table instead of creating a second one for the same day.
						if (dt.Date.HasValue && dt_collection.Exists(dt.Date.Value))
						{
							var daytable_ids = dt_collection.GetDayTableID(dt.Date.Value);
							if (daytable_ids.Count > 0)
							{
								DayTable load;
								if (dayman.LoadDayTable(daytable_ids[0], out load))
								{
									dt.Add(load);
									dt.DataID = load.DataID;
								}
							}
						}

						// Tables without data are only logged and kept out of the collection. The
						// full list, including them, is still passed to SaveDayTable below.
						if (dt.DayHasData())
						{
							// A new ID is drawn only when no stored table was merged.
							if (!dt.DataID.HasValue) dt.DataID = dt_collection.GetNewDaytableID();

							try
							{
								dt_collection.Add(dt.DataID.Value, dt);
							}
							catch (Exception ex)
							{
								Log.WriteToDebugErrorLog("DiscreteDatapathDayTableManager", "_UpdateDayTable", ex.Message);
								Log.WriteToDebugErrorLog("DiscreteDatapathDayTableManager", "_UpdateDayTable",
													string.Format("remainder count:{0}, dataid hasvalue:{1}, date hasvalue:{2}, hasdata:{3}",
																	remainder.Count,
																	dt.DataID.HasValue,
																	dt.Date.HasValue,
																	dt.DayHasData()));
							}
						}
						else
						{
							Log.WriteToDebugErrorLog("DiscreteDatapathDayTableManager", "_UpdateDayTable", "Daytable has no data");
							Log.WriteToDebugErrorLog("DiscreteDatapathDayTableManager", "_UpdateDayTable",
												string.Format("remainder count:{0}, dataid hasvalue:{1}, date hasvalue:{2}, hasdata:{3}",
																remainder.Count,
																dt.DataID.HasValue,
																dt.Date.HasValue,
																dt.DayHasData()));
						}
					}

					dayman.SaveDayTable(remainder);

				}
			}
		}

		ConcurrentQueue<KeyValuePair<DateTime, long?>> _info_to_remove = new ConcurrentQueue<KeyValuePair<DateTime, long?>>();
		/// <summary>
		/// With a null data ID the whole day is removed from every datapath: the file is deleted
		/// and the entry is dropped from the collection. With a data ID, only that ID's datapath is
		/// searched. The first table for the date is loaded, the entry is removed and the table is
		/// saved back. If a data ID maps to no datapath, the list stays empty and nothing is done.
		/// </summary>
		private void _RemoveDatapathDaytable(DateTime date, long? dataid)
		{
			var datapath = dataid.HasValue ? _GetDatapathName(dataid.Value) : string.Empty;
			var datapaths = new List<string>();
			if (string.IsNullOrEmpty(datapath) && !dataid.HasValue)
			{
				var dps = _GetDatapaths();

				datapaths.AddRange(dps.Select(d => d.DatapathName).ToList());
			}
			else if (!string.IsNullOrEmpty(datapath))
			{
				datapaths.Add(datapath);
			}

			// The lock covers the whole foreach, because it is the single statement under it.
			lock (_sync_datapaths)
			foreach (var dp in datapaths)
			{
				var dayman = _filemanager.CreateInstance(dp);
				var dt_collection = _GetDayTableCollection(dayman, dp);
				var dt_ids = dt_collection.GetDayTableID(date);
				if (dt_ids.Count > 0)
				{
					if (!dataid.HasValue)
					{
						dayman.DeleteDayTable(dt_ids[0]);
						dt_collection.Remove(dt_ids[0]);
					}
					else
					{
						DayTable daytable;
						if (dayman.LoadDayTable(dt_ids[0], out daytable))
						{
							if (daytable.Exists(dataid.Value))
							{
								Log.WriteToDebugLog(_classname, "_RemoveDatapathDaytable", string.Format("[discrete] DELETING datapath : {0}, Dataid : {1}", dp, dataid.Value));
								Log.WriteToDebugLog(_classname, "_RemoveDatapathDaytable", "[discrete] FROM : " + daytable.GetCameraRecord(dataid.Value).ToString());
								daytable.Remove(dataid.Value);
								var dts = new List<DayTable>();
								dts.Add(daytable);
								dayman.SaveDayTable(dts);
							}
							else
							{
								Log.WriteToDebugLog(_classname, "_RemoveDatapathDaytable", string.Format("[discrete] NOTEXIST datapath : {0}, Dataid : {1}", dp, dataid.Value));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Merges the first stored table for the date from every datapath into one DayTable.
		/// Returns true if at least one load succeeded. Exists is checked with date.Date, while
		/// GetDayTableID receives the date as passed.
		/// </summary>
		public bool GetDayTable(DateTime date, out DayTable daytable)
		{
			bool result = false;

			daytable = new DayTable();
			var dps = _GetDatapaths();
			lock (_sync_datapaths)
			foreach (var dp in dps)
			{
				var dayman = _filemanager.CreateInstance(dp.DatapathName);
				var dt_collection = _GetDayTableCollection(dayman, dp.DatapathName);
				if (dt_collection.Exists(date.Date))
				{
					var daytable_ids = dt_collection.GetDayTableID(date);
					if (daytable_ids.Count > 0)
					{
						DayTable load;
						if (dayman.LoadDayTable(daytable_ids[0], out load))
						{
							daytable.Add(load);
							result = true;
						}
					}
				}

			}

			return result;
		}

		public bool GetDayTable(string datapath, DateTime date, out DayTable daytable)
		{
			var result = false;

			daytable = new DayTable();
			var dayman = _filemanager.CreateInstance(datapath);
			var dt_collection = _GetDayTableCollection(dayman, datapath);
			// The lock covers only the following if statement. The collection is fetched before
			// it, but that call takes the same lock itself.
			lock (_sync_datapaths)
			if (dt_collection.Exists(date.Date))
			{
				var daytable_ids = dt_collection.GetDayTableID(date);
				if (daytable_ids.Count > 0)
				{
					DayTable load;
					if (dayman.LoadDayTable(daytable_ids[0], out load))
					{
						daytable.Add(load);
						result = true;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// If the load fails, a new empty collection is returned but not cached. A later call
		/// therefore tries the load again and gets a different instance.
		/// </summary>
		private DayTableCollection _GetDayTableCollection(IDaytableFilemanager dtf, string datapath)
		{
			DayTableCollection result = null;
			lock (_sync_datapaths)
			{
				if (_datapaths_daytablecollection.ContainsKey(datapath)) result = _datapaths_daytablecollection[datapath];
				if (result == null)
				{
					if (dtf.LoadDayTableCollection(out result))
						_datapaths_daytablecollection[datapath] = result;
					else
						result = new DayTableCollection();
				}
			}
			
			return result;
		}

		public void SetGetDatapathsCallback(Func<List<DatapathInformation>> cb)
		{
			_GetDatapathsCallback = cb;
		}

		/// <summary>
		/// Only logs and queues the request. It takes effect on the next Process run.
		/// </summary>
		public void RemoveDatapathDaytable(DateTime date, long? dataid)
		{
			Log.WriteToDebugLog(_classname, "RemoveDatapathDaytable", "[discrete] remove request dataid :"+ (dataid.HasValue? dataid.Value.ToString():"whole day"));
			_info_to_remove.Enqueue(new KeyValuePair<DateTime, long?>(date, dataid));
		}

		IDaytableFilemanager _filemanager;
		public void SetFileManager(IDaytableFilemanager filemanager)
		{
			_filemanager = filemanager;
		}

		public void UpdateDayTable(long dataid, DatafileInfo dfi)
		{
			_info_to_add.Enqueue(new KeyValuePair<long, DatafileInfo>(dataid, dfi));
		}

		/// <summary>
		/// Runs the update at once on the caller's thread, bypassing the queue.
		/// </summary>
		public void UpdateDayTableBlocking(long dataid, DatafileInfo dfi)
		{
			_UpdateDayTable(dataid, dfi);
		}



		/// <summary>
		/// Busy flag, 0 or 1, switched with Interlocked so only one drain runs at a time.
		/// </summary>
		private int _is_busy = 0;
		public void Process()
		{
			System.Threading.ThreadPool.QueueUserWorkItem(_Process);
		}

		/// <summary>
		/// A call that finds a drain already running returns without work, and its items wait for a
		/// later Process call. The queue counts are read up front, so items queued during a drain
		/// also wait. Additions are applied before removals, so a removal queued in the same batch
		/// as an addition acts after it.
		/// </summary>
		private void _Process(object state)
		{
			if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
			{
				int count = _info_to_add.Count;
				for (int c = 0; c < count; c++)
				{
					KeyValuePair<long, DatafileInfo> info;
					if (_info_to_add.TryDequeue(out info))
					{
						_UpdateDayTable(info.Key, info.Value);
					}
				}

				count = _info_to_remove.Count;
				for (int c = 0; c < count; c++)
				{
					KeyValuePair<DateTime, long?> info;
					if (_info_to_remove.TryDequeue(out info))
					{
						_RemoveDatapathDaytable(info.Key, info.Value);
					}
				}

				_is_busy = 0;
			}
		}

		/// <summary>
		/// Concatenates the dates of every datapath. A day present on two datapaths appears twice.
		/// </summary>
		public List<DateTime> GetDates()
		{
			var dates = new List<DateTime>();

			var dps = _GetDatapaths();
			lock (_sync_datapaths)
			foreach (var dp in dps)
			{
				var dayman = _filemanager.CreateInstance(dp.DatapathName);
				var dt_collection = _GetDayTableCollection(dayman, dp.DatapathName);
				dates.AddRange(dt_collection.GetDates());
			}

			return dates;
		}

		public List<DateTime> GetDates(string datapath)
		{
			var dates = new List<DateTime>();

			var dayman = _filemanager.CreateInstance(datapath);
			var dt_collection = _GetDayTableCollection(dayman, datapath);
			lock (_sync_datapaths)
			dates.AddRange(dt_collection.GetDates());

			return dates;
		}

		/// <summary>
		/// Gives each dated table the stored ID for its date, or a new ID when none exists. It then
		/// saves the whole list. Tables without a date keep their DataID. The collection itself is
		/// not updated, and no lock is taken.
		/// </summary>
		public void OverwriteDayTable(string datapath, List<DayTable> dt)
		{
			var dayman = _filemanager.CreateInstance(datapath);
			var dt_collection = _GetDayTableCollection(dayman, datapath);

			foreach (var d in dt)
			{
				if (d.Date.HasValue)
				{
					var ids = dt_collection.GetDayTableID(d.Date.Value);
					if (ids.Count > 0)
						d.DataID = ids[0];
					else
						d.DataID = dt_collection.GetNewDaytableID();
				}
			}

			dayman.SaveDayTable(dt);
		}
	}
}
