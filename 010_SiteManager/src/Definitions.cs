/*
 * Holds the site-name prefixes for NVR and DVR multi-site entries.
 */
namespace SiteManager
{
    public static class Definitions
    {
        public static readonly string MULTI_SITE_NAME_PREFIX_NVR = "NVR Multi-Site";
        public static readonly string MULTI_SITE_NAME_PREFIX_DVR = "DVR Multi-Site";
    }
}
