/*
 * Reads and writes the datapath list for one database ID through RedundantSerialize, using a
 * primary and a backup file in the master record folder whose names start with the bracketed ID.
 * Load first tries the plain list format, then falls back to the MasterIndex container. A
 * container found that way is rewritten in list format, so later loads read the list directly.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using static ValriRen.NVR.Database.LowLevel.FileSystemIO;

namespace ValriRen.NVR.Database.LowLevel
{
#pragma warning disable 1591

    public class MasterIndexReaderWriter : IMasterIndexReadWrite
    {
        Constants _constants = new Constants();

        public MasterIndexReaderWriter()
        {
        }

        public bool Load(string database_id, out List<DatapathInformation> datapaths)
        {
            //***
            datapaths = new List<DatapathInformation>();
            //***
            // GET FULL PATHS
            string path1 = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_FILENAME);
            // Example: database ID "ABC" gives file names starting "[ABC]" followed by the master
            // record filename constant, once for the main file and once for the backup.
            string path2 = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_BACKUPFILENAME);
            //***
            // READ
            if (!RedundantSerialize.LoadData<List<DatapathInformation>>(path1, path2, out datapaths))
            {
            }
            //***
            // ERROR
            bool result = datapaths != null;
            // Success is judged by whether an object came back, not by LoadData's return value.
            if (!result)
            {
                // try legacy
                result = _LoadLegacy(database_id, out datapaths);
                if (result)
                {
                    // Legacy data is saved back in list format under the same two paths; the
                    // save's own result does not change the returned result.
                    Save(database_id, datapaths);
                }
            }
            //***
            if (result)
            {
                foreach (var item in datapaths)
                {
                    // Outcomes recorded before the load carry no weight: every path starts as
                    // NotSet.
                    item.LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
                }
            }
            //***
            if (!result) datapaths = new List<DatapathInformation>();
            return result;
        }
        bool _LoadLegacy(string database_id, out List<DatapathInformation> datapaths)
        {
            //***
            bool result = false;
            //***
            datapaths = new List<DatapathInformation>();
            //***
            MasterIndexIO.MasterIndex master_index = null;
            //***
            // GET FULL PATHS
            string path1 = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_FILENAME);
            string path2 = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_BACKUPFILENAME);
            //***
            // READ
            if (!RedundantSerialize.LoadData<MasterIndexIO.MasterIndex>(path1, path2, out master_index))
            {
            }
            //***
            // ERROR
            result = master_index != null;
            //***
            if (result)
            {
                // Only the container's datapath list is taken; its database ID and selected
                // datapath are not used.
                datapaths = master_index.GetDatapaths();
            }
            //***
            if (!result) master_index = new MasterIndexIO.MasterIndex();
            return result;
        }
        //***
        public bool Save(string database_id, List<DatapathInformation> datapaths)
        {
            bool result = false;
            // A blank database ID writes nothing and returns false.
            if (!string.IsNullOrWhiteSpace(database_id))
            {
                // SET FULL PATHS
                string path1 = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_FILENAME);
                string path2 = Path.Combine(_constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, _CreateFilenamePrefix(database_id) + _constants.DATABASE.FILENAMES.MASTERRECORD_BACKUPFILENAME);
                //***
                // SAVE
                result = RedundantSerialize.SaveData(path1, path2, datapaths);
            }
            return result;
        }
        //***
        string _CreateFilenamePrefix(string database_id)
        {
            return "[" + database_id + "]";
        }
    }
}
