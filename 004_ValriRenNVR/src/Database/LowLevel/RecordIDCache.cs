/*
 * Hands out unused record IDs per datapath, with datapath keys compared ignoring case. On first
 * use of a datapath, the IDs already on disk are read through V2DataFileFormat into Existing. New
 * IDs come from a batch of up to 100,000 free values between 1 and 49,999,999, rebuilt whenever
 * the batch runs empty. All public access goes through one lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Database.LowLevel
{
    public static class RecordIDCache
    {
        static StringComparer comparer = StringComparer.OrdinalIgnoreCase;
        static Dictionary<string, RecordID> _recordid = new Dictionary<string, RecordID>(comparer);
        
        //***

        public static void AddNewFormatAndLegacyRecordID(string datapath, List<int> legacyid)
        {
            lock (_recordid)
            {
                if (!_recordid.ContainsKey(datapath))
                {
                    _ReadExisting(datapath);
                }
                // Legacy IDs join Existing, so Exists reports them and the next rebuilt batch
                // leaves them out.
                _recordid[datapath].Existing.AddRange(legacyid);
            }
        }
        public static bool GetNextRecordID(string datapath, out int id)
        {
            id = 0;
            lock (_recordid)
            {
                if (!_recordid.ContainsKey(datapath))
                {
                    _ReadExisting(datapath);
                }

                id = _GetNextDataFileID(_recordid[datapath]);
            }
            return id != 0;
        }

        private static void _ReadExisting(string datapath)
        {
            V2DataFileFormat dffv2 = new V2DataFileFormat();
            _recordid[datapath] = new RecordID();
            _recordid[datapath].Existing.AddRange(dffv2.FindDataFileID(datapath));

        }

        private static int _GetNextDataFileID(RecordID recordid)
        {
            //***
            int id = -1;
            if (recordid.Available.Count == 0)
            {
                // Example: Existing {1, 2, 4} gives Available 3, 5, 6 and so on in ascending
                // order, up to 100,000 values.
                recordid.Available.AddRange(System.Linq.Enumerable.Range(1, 49999999).Except(recordid.Existing).Take(100000).ToList());
            }
            if (recordid.Available.Count > 0)
            {
                // The lowest free value is taken and moved to Existing, so one batch never hands
                // out the same ID twice.
                id = recordid.Available[0];
                recordid.Existing.Add(id);
                recordid.Available.Remove(id);
            }
            //***
            return id;
        }
        
        public static bool Exists(string datapath, int id)
        {
            bool ret = false;
            lock (_recordid)
            {
                if (!_recordid.ContainsKey(datapath))
                {
                    _ReadExisting(datapath);
                }

                ret = _recordid[datapath].Existing.Contains(id);
            }
            return ret;
        }

        private class RecordID
        {
            public List<int> Existing { get; set; }
            public List<int> Available { get; set; }
            public RecordID()
            {
                // Both lists reserve room for 15,000,000 ints up front for each datapath.
                int capacity = 15000000;
                Existing = new List<int>(capacity);
                Available = new List<int>(capacity);
            }
        }
    }

}
