using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ValriRen.Utilities.XML.Binary;
using System.Collections;

namespace ValriRen.NVR.VideoCapture.VideoIndexing
{
    /// <summary>
    /// This is the index table Class.
    /// </summary>
    [Serializable]
    public class VideoFileFrameIndexTable
    {
        // Frame and timing specific properties.
        public int TotalFrames { get; set; }
        public decimal DurationInSeconds { get; set; }
        public int FPS { get; set; }
        public int CameraID { get; set; }
        public List<DateTime> TimeIndex { get; set; }

        // Versioning for backwards compatability.
        public int IndexVersion { get; set; }
        /// <summary>
        /// The version is written in header slot 4, and FromStringArray reads slot 6 only when it
        /// is above 1.
        /// </summary>
        private const int INDEX_VERSION = 2;    // remember to increment this if a new field is added

        // Additional data fields
        private const string DATETIME_FORMAT = "yyyyMMddHHmmssfff";
        private string _record_delimiter = Encoding.ASCII.GetString(new byte[] { 3 });

        // header order
        // 0-frame count, 1-duration in seconds, 2-fps, 3-camera id, 4-index version, 5-flat bookmarks, 6-flat extended data, 10 and beyond-time index
        private int _reserved_header_info_count = 10;

        // extended data
        public Dictionary<string, string> ExtendedData { get; set; }
        private char[] _extendeddata_delimiter_key = new char[] { (char)2 };
        private char[] _extendeddata_delimiter_entry = new char[] { (char)3 };

        private string[] _bookmarks = new string[0];
        private const string INDEX_FILENAME = "VideoFile.idx";

        /// <summary>
        /// Constructor
        /// </summary>
        public VideoFileFrameIndexTable()
        {
            TimeIndex = new List<DateTime>();
            IndexVersion = INDEX_VERSION;
            ExtendedData = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns a position.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool GetEqualOrGreaterThanPosition(DateTime time, out int position)
        {
            bool returnVal = false;
            position = 0;
            for (int i = 0; i < TimeIndex.Count; ++i)
            {
                // Linear scan that returns the first match, which is the earliest frame at or
                // after the time only while TimeIndex stays in ascending order.
                if (TimeIndex[i] >= time)
                {
                    position = i;
                    returnVal = true;
                    break;
                }
            }
            return returnVal;
        }

        public bool GetEqualOrLessThanPosition(DateTime time, out int position)
        {
            bool returnVal = false;
            position = 0;
            // Scans from the end, so it returns the last frame at or before the time; position
            // stays 0 and the result is false when no frame matches.
            for (int i = TimeIndex.Count - 1; i >= 0; --i)
            {
                if (TimeIndex[i] <= time)
                {
                    position = i;
                    returnVal = true;
                    break;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Removes index and time values up to that index.
        /// </summary>
        /// <param name="index_start"></param>
        public void RemoveBeginningToIndex(int index_start)
        {
            // Removes the first index_start entries, so the entry that was at index_start becomes
            // entry 0. TotalFrames is not changed, so Validate fails until the caller updates it.
            if(TimeIndex.Count > index_start)
            {
                TimeIndex.RemoveRange(0, index_start);
            }
        }
        public void RemoveAfterIndexToEnd(int index_end)
        {
            if(TimeIndex.Count > index_end)
            {
                // Keeps entries 0 through index_end. With 10 entries and index_end 6, it removes 3
                // entries starting at 7.
                TimeIndex.RemoveRange(index_end+1, TimeIndex.Count- index_end - 1);
            }
        }

        public List<KeyValuePair<int, DateTime>> GetTimes(DateTime start, DateTime end)
        {
            List<KeyValuePair<int, DateTime>> returnList = new List<KeyValuePair<int, DateTime>>();
            for (int i = 0; i < TimeIndex.Count; i++)
            {
                if (TimeIndex[i] >= start && TimeIndex[i] <= end)
                {
                    KeyValuePair<int, DateTime> dt = new KeyValuePair<int, DateTime>(i, TimeIndex[i]);
                    returnList.Add(dt);
                }
            }
            return returnList;
        }

        public void AddBookmarks(IList bookmark_list)
        {
            // Replaces any earlier bookmarks instead of adding to them.
            _bookmarks = new string[bookmark_list.Count];
            for (int i = 0; i < bookmark_list.Count; i++)
                _bookmarks[i] = bookmark_list[i].ToString();
            // Taking an IList keeps this generic: a List of Strings,
            // a String[] array, an ArrayList, etc. can all be passed in.
        }

        public string[] GetBookmarks()
        {
            return _bookmarks;
        }

        /// <summary>
        /// validates the data to make sure it complies with the class requirements
        /// </summary>		
        public bool Validate()
        {
            bool returnVal = false;
            if (TotalFrames > 0 && DurationInSeconds > (decimal)0 && FPS > 0 && TimeIndex.Count > 0)
            {
                if (TotalFrames == TimeIndex.Count)
                {
                    // Exact decimal match is required, so 300 frames at 30 FPS must carry a
                    // duration of exactly 10; a rounded duration makes the table fail validation,
                    // and it can then be neither saved nor appended.
                    if (DurationInSeconds == (decimal)TotalFrames / (decimal)FPS)
                    {
                        returnVal = true;
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Turns the data into a byte array.
        /// </summary>
        /// <param name="data"></param>
        public bool ToByteArray(out byte[] data)
        {
            bool returnVal = false;
            string[] sindex = new string[0];
            data = new byte[0];
            returnVal = ToStringArray(out sindex);
            if (returnVal)
            {
                Serialize s = new Serialize();
                data = s.ToArray(sindex);
            }
            return returnVal;
        }

        /// <summary>
        /// Gets the data from a byte array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool FromByteArray(byte[] data)
        {
            bool returnVal = false;
            if (data.Length > 0)
            {
                Serialize s = new Serialize();
                // The payload must deserialize to a string array; any other type makes the cast
                // throw.
                string[] sindex = (string[])s.FromArray(data);
                returnVal = FromStringArray(sindex);
            }
            return returnVal;
        }

        /// <summary>
        /// Saves the class data to disk
        /// </summary>
        /// <param name="folder"></param>
        public bool Save(string folder)
        {
            bool returnVal = false;
            byte[] data = new byte[0];
            if (ToByteArray(out data))
            {
                Serialize s = new Serialize();
                returnVal = s.ToDisk(Path.Combine(folder, INDEX_FILENAME), data, true);
            }
            return returnVal;
        }

        /// <summary>
        /// Loads the data into this class from disk.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public bool Load(string folder)
        {
            bool returnVal = false;

            Serialize s = new Serialize();
            object o = s.FromDisk(Path.Combine(folder, INDEX_FILENAME));
            if (o != null)
            {
                byte[] data = (System.Byte[])o;
                returnVal = FromByteArray(data);
            }

            return returnVal;
            
        }

        /// <summary>
        /// Turns the data into a String array
        /// </summary>
        /// <param name="sindex"></param>
        public bool ToStringArray(out string[] sindex)
        {
            bool returnVal = false;
            sindex = new string[0];

            if (Validate())
            {
                // Array holds the 10 reserved header slots and then one slot per frame, so a
                // 300-frame index gives 310 strings; slots 7 to 9 are left unset.
                sindex = new string[_reserved_header_info_count + TimeIndex.Count];
                sindex[0] = TotalFrames.ToString();
                sindex[1] = DurationInSeconds.ToString();
                sindex[2] = FPS.ToString();
                sindex[3] = CameraID.ToString();
                sindex[4] = IndexVersion.ToString();
                sindex[5] = _FlattenBookmarks();
                sindex[6] = _FlattenExtendedData();

                for (int i = 0; i < TimeIndex.Count; i++)
                {
                    sindex[_reserved_header_info_count + i] = TimeIndex[i].ToString(DATETIME_FORMAT);
                }

                returnVal = true;
            }

            return returnVal;
        }

        /// <summary>
        /// Make a string of the bookmarks.
        /// </summary>
        /// <returns></returns>
        private string _FlattenBookmarks()
        {
            StringBuilder sb = new StringBuilder(string.Empty);

            for (int i = 0; i < _bookmarks.Length; i++)
                sb.Append(_bookmarks[i] + _record_delimiter);

            return sb.ToString();
        }

        /// <summary>
        /// Breaks up the string of the bookmarks.
        /// </summary>
        /// <param name="flat_bookmarks"></param>
        private void _ParseBookmarks(string flat_bookmarks)
        {
            _bookmarks = new string[0];
            // Each bookmark is followed by the delimiter and empty pieces are discarded, so an
            // empty bookmark is lost on reload.
            if (!string.IsNullOrEmpty(flat_bookmarks))
                _bookmarks = flat_bookmarks.Split(new string[] { _record_delimiter }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Makes sting of the Extended Data
        /// </summary>
        /// <returns></returns>
        private string _FlattenExtendedData()
        {
            string flat_data = string.Empty;

            List<string> remove_key = new List<string>();
            foreach (string key in ExtendedData.Keys)
            {
                if (ExtendedData[key] == null)
                    remove_key.Add(key);
            }

            // Null values become empty strings, because ASCII encoding of a null value would fail
            // when the entry is written out below.
            for (int i = 0; i < remove_key.Count; i++)
                ExtendedData[remove_key[i]] = string.Empty;

            foreach (string key in ExtendedData.Keys)
            {
                if (!string.IsNullOrEmpty(flat_data))
                    flat_data += _extendeddata_delimiter_entry[0].ToString();

                // Base64 keeps the key and value free of the delimiter characters 2 and 3. Going
                // through ASCII turns any non-ASCII character into a question mark.
                string akey = Convert.ToBase64String(Encoding.ASCII.GetBytes(key));
                string avalue = Convert.ToBase64String(Encoding.ASCII.GetBytes(ExtendedData[key]));
                flat_data += akey + _extendeddata_delimiter_key[0].ToString() + avalue;
            }
            return flat_data;
        }

        /// <summary>
        /// Breaks up string of the Extended Data.
        /// </summary>
        /// <param name="flat_extendeddata"></param>
        private void _ParseExtendedData(string flat_extendeddata)
        {
            // Parsing stops at the first entry that does not split into exactly a key and a value,
            // so any entries after a malformed one are dropped.
            string[] array = flat_extendeddata.Split(_extendeddata_delimiter_entry);
            for (int i = 0; i < array.Length; i++)
            {
                string[] keyvalue = array[i].Split(_extendeddata_delimiter_key);
                if (keyvalue.Length == 2)
                {
                    // grab the data and convert it back to ASCII.
                    string key = Encoding.ASCII.GetString(Convert.FromBase64String(keyvalue[0]));
                    string value = Encoding.ASCII.GetString(Convert.FromBase64String(keyvalue[1]));

                    // assign the data to our extended properties.
                    if (!string.IsNullOrEmpty(key))
                    {
                        ExtendedData[key] = value;
                    }
                }
                else
                    return;
            }
        }

        /// <summary>
        /// Gets data from a String Array.
        /// </summary>
        /// <param name="sindex"></param>
        public bool FromStringArray(string[] sindex)
        {
            bool returnVal = false;

            if (sindex != null)
            {
                if (sindex.Length > _reserved_header_info_count) // assumes 10 items in the array, because we have  header.
                {
                    TotalFrames = Convert.ToInt32(sindex[0]);
                    DurationInSeconds = Convert.ToDecimal(sindex[1]);
                    FPS = Convert.ToInt32(sindex[2]);
                    CameraID = Convert.ToInt32(sindex[3]);
                    IndexVersion = Convert.ToInt32(sindex[4]);
                    _ParseBookmarks(sindex[5]);

                    // Version 1 data has no extended data in slot 6, so that slot is only read
                    // when the version is above 1.
                    if (IndexVersion > 1) // to be backwards compatible we need to check this to see if the new data fields exists.
                        _ParseExtendedData(sindex[6]);

                    // Reads TotalFrames timestamps starting at slot 10, so the array must hold at
                    // least 10 + TotalFrames entries or the indexing throws.
                    for (int i = 0; i < TotalFrames; i++)
                    {
                        DateTime dt;
                        // Timestamps are appended to the existing TimeIndex, so calling this on a
                        // table that already holds entries leaves more entries than TotalFrames
                        // and Validate then returns false.
                        returnVal = _TryParseDataTime(sindex[i + _reserved_header_info_count], out dt);
                        if (returnVal)
                            TimeIndex.Add(dt);
                        else
                            break;
                    }

                    if (returnVal)
                        returnVal = Validate();
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Tries to parse the DateTime value.
        /// </summary>
        /// <param name="sdatetime"></param>
        /// <param name="datetime"></param>
        /// <returns></returns>
        private bool _TryParseDataTime(string sdatetime, out DateTime datetime)
        {
            bool returnVal = false;
            datetime = new DateTime();
            // Only the exact 17-character layout of DATETIME_FORMAT is accepted; any other length,
            // or an out-of-range field caught below, returns false with a default DateTime.
            if (sdatetime.Length == 17)
            {
                try
                {
                    datetime = new DateTime(Convert.ToInt32(sdatetime.Substring(0, 4)),	// Year
                        Convert.ToInt32(sdatetime.Substring(4, 2)),						// Month
                        Convert.ToInt32(sdatetime.Substring(6, 2)), 					// Day
                        Convert.ToInt32(sdatetime.Substring(8, 2)), 					// Hour
                        Convert.ToInt32(sdatetime.Substring(10, 2)), 					// Minute
                        Convert.ToInt32(sdatetime.Substring(12, 2)),					// Seconds
                        Convert.ToInt32(sdatetime.Substring(14, 3))); 					// Milliseconds
                    returnVal = true;
                }
                catch (Exception)
                { }
            }

            return returnVal;
        }
    }
}
