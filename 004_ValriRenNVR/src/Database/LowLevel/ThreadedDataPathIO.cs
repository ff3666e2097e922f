/*
 * Enumerations for datapath requests: a priority and the action a request asks for. RequestAction
 * values run from 0 to 36 in order, ending with Unknown and TEST.
 */
using System.Runtime.Caching;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;
namespace ValriRen.NVR.Database.LowLevel
{
    public enum RequestPriority
    {
        /// <summary>
        /// The numbers do not follow the names' rank: Elevated is 2, so ordering by value puts High
        /// first and Elevated after Normal.
        /// </summary>
        High = 0,
        Normal = 1,
        Elevated = 2
    }

    public enum RequestAction
    {
        /// <summary>
        /// Every action has an explicit value, so a new action needs a number not already used
        /// here.
        /// </summary>
        AddDataFile = 0,
        BeginAddDataFile = 1,
        EndAddDataFile = 2,
        CloseDataPath = 3,
        OpenDataPath = 4,
        FindDataFile = 5,
        DeleteDataFile = 6,
        CreateDataPath = 7,
        DeleteDataPath = 8,
        QueueCount = 9,
        FreeSpaceCheck = 10,
        OnlineStatus = 11,
        DataFileSystemInfo = 12,
        GetDataFileList = 13,
        GetDataPathIndexFile = 14,
        UpdateDataFileSystemInfoProperties = 15,
        UpdateDataPathIndexFileDatapathID = 16,
        UpdateDatabaseID = 17,
        GetNextDataPath = 18,
        AddNewDataPath = 19,
        AddExistingDataPath = 20,
        RemoveDataPath = 21,
        SetSelectedDataPathResult = 22,
        GetDataPathNameFromID = 23,
        GetListOfDataPaths = 24,
        GetCopyOfMasterIndex = 25,
        UpdateSystemTableUnchecked = 26,
        ForceReloadSystemTable = 27,
        UpgradeLegacyDatafile = 28,
        GetDataFileListFromLegacyIndex = 29,
        GetDataFileByNameFromLegacyIndex = 30,
        SetDatapathMaximumSize = 31,
        IncreaseDatapathMaximumSize = 32,
        DateExistsInDB = 33,
        GetNextAvailableDatapathID = 34,
        Unknown = 35,
        TEST = 36

    }
}
