/*
 * Declares the storage setup steps the UI drives: find a drive and its free space, size a datapath
 * from a percentage, create, expand, validate or delete datapaths, and read status.
 */
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using System.Collections.Generic;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public interface IDatabaseManagementUIHelper
    {
        int RefreshIntervalMilliseconds { get; set; }
        string GetFirstAvailableNonOSFixedDrive();
        long GetFreeSpace( string path );
        long CalculateSpaceToUse( long freespace, int percentage_to_use );
        bool BrowseForPath( out string selected_path );
        string GetDatabaseID();
        List<DatapathInformation> GetDatapaths();
        SystemTable GetSystemTable(string datapath, out string error);
        long GetMinimumStorageSpaceRequired();
        /// <summary>
        /// Create and expand report failure through the bool result, with the reason in error;
        /// create also returns the new datapath name.
        /// </summary>
        bool BeginCreateDataPath(string location, int percentage_of_freespace, out string datapath, out string error);
        bool BeginExpandDataPath(string datapath, long freespace_to_use, out string error);
        bool DeleteDatapath(string datapath);
        bool IsValidDatapath(string datapath);
        Dictionary<string, string> GetStatusInformation();
    }
}
