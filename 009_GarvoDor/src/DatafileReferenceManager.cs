/*
 * Keeps a dictionary from data ID to data file reference, with lookups that return null or an
 * empty string for unknown IDs. Add takes a lock on the instance; the other members read or
 * replace the dictionary without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace GarvoDor
{
    public class DatafileReferenceManager
    {
        #region Method Variables
        private Dictionary<long, DataFileReference> _datafile_references = new Dictionary<long, DataFileReference>();
        #endregion Method Variables

        #region Public Exposed Interface
        /// <summary>
        /// Returns the held dictionary itself, so later Add calls show up in whatever the caller
        /// keeps.
        /// </summary>
        public Dictionary<long, DataFileReference> GetReference()
        {
            return _datafile_references;
        }

        public DataFileReference GetReference(long id)
        {
            DataFileReference result = null;
            if (Exists(id))
            {
                result = _datafile_references[id];
            }

            return result;
        }

        /// <summary>
        /// Adopts the caller's dictionary as the store; later Add and Clear calls act on it.
        /// </summary>
        public void SetReference(Dictionary<long, DataFileReference> reference)
        {
            _datafile_references = reference;
        }

        /// <summary>
        /// An existing ID is overwritten, not rejected.
        /// </summary>
        public void Add(long id, DataFileReference dfr)
        {
            lock (this)
            {
                _datafile_references[id] = dfr;
            }
        }

        public void Clear()
        {
            _datafile_references.Clear();
        }

        public int Count()
        {
            return _datafile_references.Count;
        }

        public List<long> GetIDs()
        {
            // Copies the keys into a new list.
            return _datafile_references.Keys.ToList();
        }

        public bool Exists(long id)
        {
            return _datafile_references.ContainsKey(id);
        }

        /// <summary>
        /// Empty string for an unknown ID.
        /// </summary>
        public string GetFilename(long id)
        {
            string result = string.Empty;
            if (Exists(id))
            {
                result = _datafile_references[id].Filename;
            }

            return result;
        }

        public VideoFileFrameIndexTable GetIndex(long id)
        {
            VideoFileFrameIndexTable result = null;
            if (Exists(id))
            {
                result = _datafile_references[id].Index;
            }

            return result;
        }
        #endregion Public Exposed Interface
    }
}
