/*
 * Declares one login call that takes an owner window, connection details, and fail_silent
 * defaulting to false.
 */
namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Login UI helper
    /// </summary>
    public interface ILoginUIHelper
    {
        bool Login(System.Windows.Window owner, ValriRen.NVR.Networking.ConnectionInformation connection, bool fail_silent = false);
    }
}
