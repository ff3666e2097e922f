/*
 * Rebuilds the per-day index of video data in memory and writes it back through
 * VideoDatabaseHandler. LoadDayTablesFromDisk fills the shared day-table dictionary, collection
 * and id counter from storage. RemoveAnyNotInList then prunes data ids that are absent from a
 * given list. SaveDataFileinfoToDayTable adds entries to the day table for each file's start date
 * and merges any extra day tables this produces with the stored table for their date. CommitToDisk
 * persists the counter, the collection and every table in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR
{
	[Serializable]
	public class DummyLoggingBase : LoggingBase
	{
	}
}

namespace ValriRen.NVR.VideoDatabase
{
	public class VideoDatabaseDayTableRebuilder :
		DummyLoggingBase
	{
		/// <summary>
		/// Tables keyed by id; the collection maps dates to these ids, and _daytable_count is the
		/// last id handed out by _SaveDayTable or _SaveDayTableCollection.
		/// </summary>
		Dictionary<long, DayTable> _daytables = new Dictionary<long, DayTable>();
		DayTableCollection _daytable_collection = new DayTableCollection();
		DayTable _current_daytable = null;
		long _daytable_count = 0;

		public bool CommitToDisk(IORequestGroup iogroup)
		{
			bool success = false;

			VideoDatabaseHandler dbio = new VideoDatabaseHandler(iogroup);

			success = dbio.SaveDaytableCollection(_daytable_count, _daytable_collection);
			// The day tables are saved even if the collection save failed; the result reports
			// failure if either save failed.
			success = dbio.SaveDayTables(_daytables) && success;

			return success;
		}

		public bool LoadDayTablesFromDisk(IORequestGroup iogroup, out List<long> data_ids, out Dictionary<long, List<long>> daytableid_to_dataids, bool exit_on_first_error)
		{
			bool success = false;

			data_ids = new List<long>();
			daytableid_to_dataids = new Dictionary<long, List<long>>();

			VideoDatabaseHandler dbio = new VideoDatabaseHandler(iogroup);


			DayTableCollection tmp_daytable_collection = null;

			success = dbio.LoadDayTableCollection(out tmp_daytable_collection);

			if (success)
			{
				_daytable_collection = tmp_daytable_collection;
				// A collection with no dates counts as a failed load, so nothing further is read.
				success = _daytable_collection.GetDates().Length > 0;

			}

			if (success)
			{
				// Taking the stored count makes later ids continue after those already on disk.
				_daytable_count = dbio.GetTableCount();
			}

			if (success)
			{
				DateTime[] dates = _daytable_collection.GetDates();
				for (int i = 0; i < dates.Length; ++i)
				{
					List<long> daytable_ids = _daytable_collection.GetDayTableID(dates[i]);

					if (daytable_ids.Count > 0)
					{

						DayTable daytable = null;

						// Only the first id listed for a date is loaded; any others for that date
						// are ignored.
						if (dbio.LoadDayTable(daytable_ids[0], out daytable))
						{
							_daytables[ daytable_ids[0] ] = daytable;

							List<long> dataids = daytable.GetDataIDs();

							data_ids.AddRange(dataids);

							daytableid_to_dataids[daytable.DataID.Value] = dataids;
						}
						else
						{
							success = false;
							_WriteToLog(LogActivityType.Error, "LoadDayTablesFromDisk", "Corresponding daytable not found in index");
						}

					}


					// Without exit_on_first_error the remaining dates are still loaded, but the
					// result stays false.
					if (exit_on_first_error && !success)
					{
						break;
					}
				}


			}



			return success;
		}

		/// <summary>
		/// Example: tables hold {1,2,3} and {4} and the match list is {2,4}; ids 1 and 3 are
		/// removed from the first table and [1,3] is returned. Each surplus id is removed only from
		/// the first table containing it that is also in _daytables.
		/// </summary>
		public List<long> RemoveAnyNotInList(IORequestGroup iogroup, List<long> dataid_list_to_match, Dictionary<long, List<long>> daytableid_to_dataids)
		{
			List<long> id_list_1 = new List<long>();

			List<long> removed_list = new List<long>();

			foreach (List<long> dataid_list in daytableid_to_dataids.Values)
			{
				id_list_1.AddRange(dataid_list);
			}

			List<long> excepted_list = Enumerable.Except<long>(id_list_1, dataid_list_to_match).ToList<long>();

			foreach (long id in excepted_list)
			{
				foreach( KeyValuePair<long, List<long>> kvp in daytableid_to_dataids)
				{
					if (kvp.Value.Contains(id))
					{
						if ( _daytables.ContainsKey(kvp.Key) )
						{
							_daytables[kvp.Key].Remove(id);
							removed_list.Add(id);
							break;
						}
					}
				}

			}

			// Emptied tables leave the collection but stay in _daytables, so CommitToDisk still
			// saves them.
			foreach (DayTable daytable in _daytables.Values)
			{
				if (!daytable.DayHasData())
				{
					_daytable_collection.Remove(daytable.DataID.Value);
				}
			}

			return removed_list;
		}

		bool _LoadDayTable(long id, out DayTable daytable)
		{
			bool success = false;

			daytable = null;

			// The current table is checked first, so it is found even before _SaveDayTable has
			// stored it.
			if (_current_daytable != null && id == _current_daytable.DataID.Value)
			{
				daytable = _current_daytable;
			}
			else
			{
				if (_daytables.ContainsKey(id))
					daytable = _daytables[id];
			}

			success = daytable != null;

			return success;
		}



		bool _SetCurrentDayTable(DateTime date)
		{
			bool success = false;

			// Tables are compared by calendar day, so any time within the same date keeps the
			// cached table.
			if (_current_daytable != null)
			{
				if (_current_daytable.Date != date.Date)
					_current_daytable = null;
			}

			if (_current_daytable == null)
			{
				if (_daytable_collection.HasDayTableID(date))
				{
					long id = _daytable_collection.GetDayTableID(date)[0];

					success = _LoadDayTable(id, out _current_daytable);

					if (success)
						_current_daytable.DataID = id;
				}

				// With no stored table for the date, a new one is created and given a fresh id.
				if (!success)
				{
					_current_daytable = new DayTable();

					success = _SaveDayTable(_current_daytable);
				}
			}

			return success;
		}

		bool _SaveDayTable(DayTable daytable)
		{
			bool success = true;

			// Example: with the counter at 7, a table without an id gets 8 and the counter becomes
			// 8. Tables that already have an id just replace the entry under that id.
			if (!daytable.DataID.HasValue)
			{
				_daytable_count++;

				daytable.DataID = _daytable_count;

				_daytable_count = daytable.DataID.Value;
			}

			_daytables[daytable.DataID.Value] = daytable;

			return success;
		}

		bool _SaveDayTableCollection(DayTableCollection daytable_collection)
		{
			bool success = true;

			// The collection draws its id from the same counter as the day tables.
			if (!daytable_collection.DataID.HasValue)
			{
				_daytable_count++;

				daytable_collection.DataID = _daytable_count;
			}

			return success;
		}

		public bool SaveDataFileinfoToDayTable( long data_id, DatafileInfo dfi)
		{
			return _SaveDataFileinfoToDayTable(data_id, dfi);
		}

		bool _SaveDataFileinfoToDayTable(long? data_id, DatafileInfo dfi)
		{
			// to be called for each DatafileInfo

			_WriteToLog(LogActivityType.DebugData, "_SaveDataFileinfoToDayTable", "Saving DatafileInfo to day table : " + dfi.ToString());
			

			bool success = false;

			// The return value is ignored; afterwards _current_daytable is either the stored table
			// for the start date or a new one.
			_SetCurrentDayTable(dfi.StartTime);

			List<DayTable> daytables;
			_current_daytable.Add(dfi.CameraNumber, dfi.StartTime, dfi.EndTime, data_id.Value, out daytables);

			_WriteToLog(LogActivityType.DebugData, "_SaveDataFileinfoToDayTable", "Currently loaded daytable : " + _current_daytable.ToString());

			_WriteToLog(LogActivityType.DebugData, "_SaveDataFileinfoToDayTable", "Additional daytables after adding datafileinfoto current : " + daytables.Count.ToString());


			// Appending the current table lets the loop below save it and register it in the
			// collection too.
			daytables.Add(_current_daytable);

			for (int i = 0; i < daytables.Count; ++i)
			{
				_WriteToLog(LogActivityType.DebugData, "_SaveDataFileinfoToDayTable", "Additional daytable #" + (i + 1).ToString() + ", " + daytables[i].ToString());

				if (daytables[i].Date != _current_daytable.Date)
				{
					List<long> daytable_ids = _daytable_collection.GetDayTableID(daytables[i].Date.Value);

					if (daytable_ids.Count > 0)
					{
						DayTable daytable;

						if (_LoadDayTable(daytable_ids[0], out daytable))
						{
							if (daytables[i].Date == daytable.Date)
							{
								// The stored table's entries are merged in, and the stored id is
								// reused so saving replaces that table instead of allocating a new
								// id.
								daytables[i].Add(daytable);

								daytables[i].DataID = daytable.DataID.Value;
							}
						}
					}

				}

				success = _SaveDayTable(daytables[i]);

				if(success)
				{
					_daytable_collection.Add(daytables[i].DataID.Value, daytables[i]);

					success = _SaveDayTableCollection(_daytable_collection);

					if (!success)
					{
						_WriteToLog(LogActivityType.Error, "_SaveDataFileinfoToDayTable", "failed to save daytable collection"); 
					}
				}
				else
				{
					_WriteToLog(LogActivityType.Error, "_SaveDataFileinfoToDayTable", "failed to save current daytable, date : " + daytables[i].Date.ToString()); 
				}

			}

			// Only the result for the last table in the list, the current one, is returned.
			return success;
		}

	}
}
