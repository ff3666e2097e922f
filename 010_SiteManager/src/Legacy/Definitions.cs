/*
 * Holds the site-name prefix for multi-site entries in the legacy namespace.
 */
namespace SiteManager.Legacy
{
    public static class Definitions
    {
        public static readonly string MULTI_SITE_NAME_PREFIX = "Multi-Site : ";
    }
}
