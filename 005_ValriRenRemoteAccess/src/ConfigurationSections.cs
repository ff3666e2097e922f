/*
 * Gives each configuration section a fixed integer from 0 to 20. Every value is written out, so
 * moving or inserting a member does not change the number of any existing member.
 */
namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Configuration sections
    /// </summary>
    public enum ConfigurationSections
    {
        /// <summary>
        /// Zero is also default(ConfigurationSections), so an unset variable of this type reads as
        /// Login_CameraLogin.
        /// </summary>
        Login_CameraLogin = 0,
        Login_CameraLogin_BoolDictionary = 1,
        Appearance_IntDictionary = 2,
        SnapshotImageLayoutParameters = 3,
        DEFAULT_BOOKMARK_LAYOUT = 4,
        Live_Resolution_IntDictionary = 5,
        GeneralApplicationSettings = 6,
        Appearance_BoolDictionary = 7,
        Appearance_BoolDictionary2 = 8,
        Appearance_BoolDictionary3 = 9,
        Appearance_BoolDictionary4 = 10,
        Appearance_RectDictionary = 11,
        Appearance_WindowState = 12,
        Appearance_KeyValuePairListDictionary = 13,
        LiveCaptionParameters = 14,
        SiteNote = 15,
        Login_PreviousLogins = 16,
        Remote_Server_Login_General_Settings = 17,
        BOOKMARKING_FILENAME_SUCCESS_CACHE = 18,
        BookmarkInterface_GlobalImageLayoutParameters = 19,
        ClientZoomLayout = 20,
    }
}
