/*
 * Declares user administration for the UI: list, add, update by existing username, remove, camera
 * names and a check that an admin remains.
 */
using System.Collections.Generic;

namespace ValriRen.NVR.UserAccess
{
    public interface IUserManagerUIHelper {
        int GetMaximumSupportedCameras();
        List<UserInformation> GetUsers();
        bool Add( UserInformation user );
        bool Update( string username, UserInformation user );
        void Remove(string username);
        Dictionary<int, string> GetCameraNames();
        bool IsAnyAdminUserLeft(string username);
    }
}
