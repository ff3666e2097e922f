using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using ValriRen.NVR;

namespace ValriRen.RemoteAccess.MultiSite
{
    /// <summary>
    /// Design Time Data for multi site data source
    /// </summary>
    class MultiSiteDataSourceDesignTimeData : System.Collections.ObjectModel.ObservableCollection<MultiSiteDataSource> 
    {
        /// <summary>
        /// Design-time sample with a single entry, so the designer shows one filled row of the
        /// camera list template.
        /// </summary>
        public MultiSiteDataSourceDesignTimeData()
        {
            MultiSiteDataSource m = new MultiSiteDataSource();
            m.SiteName = "Sample Residence";
            m.CameraName = "Front Entrance";
            m.CameraNumber = "3";
            ValriRen.WPF.Utilities.GraphicsHelper g = new WPF.Utilities.GraphicsHelper();
            // A plain 320 by 240 image in one brush gives the template's Image something to bind
            // to in the designer.
            m.SnapShot = g.CreateImageSource(new System.Windows.Size(320, 240), System.Windows.Media.Brushes.IndianRed);
            this.Add(m);
        }
    }

    /// <summary>
    /// Multi site group
    /// </summary>
    [Serializable]
    public class MultiSiteGroup
    {
        /// <summary>
        ///  Group name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Sites, each holding a list of camera IDs
        /// 
        /// NOTE-this has to be settable for REST operations
        /// </summary>
        public Dictionary<string, List<int>> Sites { get; set; }

        /// <summary>
        /// Sites starts empty rather than null, so Add, RenameSite and RemoveSite can call
        /// ContainsKey without a null check.
        /// </summary>
        public MultiSiteGroup()
        {
            Sites = new Dictionary<string,List<int>>();
        }
     
        /// <summary>
        /// Rename a site
        /// </summary>
        /// <param name="old_name"></param>
        /// <param name="new_name"></param>
        public void RenameSite(string old_name, string new_name)
        {
            // Renames only when the old key exists and the new key is free. An existing new_name
            // is never overwritten and keeps its camera list. Keys are compared case-sensitively
            // by the default comparer.
            if (Sites.ContainsKey(old_name) && !Sites.ContainsKey(new_name))
            {
                // Add new site
                Sites[new_name] = Sites[old_name];

                // Remove old site
                Sites.Remove(old_name);
            }
        }

        /// <summary>
        /// Remove a site
        /// </summary>
        /// <param name="sitename"></param>
        public void RemoveSite(string sitename)
        {
            // Removing a name that is not present does nothing.
            if (Sites.ContainsKey(sitename))
            {
                Sites.Remove(sitename);
            }
        }

        /// <summary>
        /// Add a camera ID to a site
        /// </summary>
        /// <param name="sitename"></param>
        /// <param name="camera_id"></param>
        public void Add(string sitename, int camera_id)
        {
            // The first call for a site creates its list. A camera_id of -1 therefore adds the
            // site with an empty list.
            if (!Sites.ContainsKey(sitename))
            {
                Sites[sitename] = new List<int>();
            }

            // -1 registers the site without a camera. Duplicate IDs are skipped, so each ID
            // appears at most once per site.
            if (camera_id != -1 && (!Sites[sitename].Contains(camera_id)))
            {
                Sites[sitename].Add(camera_id);
            }
        }
    }

    /// <summary>
    /// Groups live in settings storage under the MultiSiteGroups key. Each call reloads the list
    /// from storage instead of keeping a copy.
    /// </summary>
    public class MultiSiteManager
    {
        /// <summary>
        /// Settings App Name
        /// </summary>
        private const String SETTINGS_APPNAME = "WPFCLIENT";
       
        /// <summary>
        /// KEY_GROUPNAMES
        /// </summary>
        private const string KEY_GROUPNAMES = "multisitegroupnames";

        /// <summary>
        /// KEY_MULTISITEENTRY
        /// </summary>
        private const string KEY_MULTISITEENTRY = "multisiteentry_";

        /// <summary>
        /// KEY_MULTISITE_CAMERANAMES
        /// </summary>
        private const string KEY_MULTISITE_CAMERANAMES = "multisitecameranames";

        /// <summary>
        /// _settings for multisite management
        /// </summary>
        private ApplicationConfigurationStorage<SiteManagerConfigurationStorage> _settings = new ApplicationConfigurationStorage<SiteManagerConfigurationStorage>();

        /// <summary>
        /// Construct
        /// </summary>
        public MultiSiteManager()
        { }

        /// <summary>
        /// Returns a string of camera names
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, String> GetCameraNames(string sitename)
        {
            Dictionary<int, string> ret_val = new Dictionary<int, string>();

            return ret_val;
        }

        /// <summary>
        /// Set the camera names
        /// </summary>
        /// <param name="sitename"></param>
        /// <param name="cameranames"></param>
        public void SetCameraNames(string sitename, Dictionary<int, String> cameranames)
        {
        }

        /// <summary>
        /// Visual groups
        ///
        /// Sequence
        ///     01) AddGroup
        /// 
        /// </summary>
        /// <returns></returns>
        public List<string> GetGroups()
        {
            List<string> ret_val = new List<string>();

            foreach (MultiSiteGroup g in _GetGroups())
            {
                ret_val.Add(g.Name);
            }

            return ret_val;
        }

        /// <summary>
        /// Returns an empty list when nothing is stored. Callers change the returned list and write
        /// it back with Set.
        /// </summary>
        private List<MultiSiteGroup> _GetGroups()
        {
            return _settings.Get<List<MultiSiteGroup>>(SiteManagerConfigurationStorage.MultiSiteGroups, new List<MultiSiteGroup>());
        }

        /// <summary>
        /// Create a group
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool AddGroup(string name)
        {
            bool ret_val = false;

            // Null, empty and whitespace-only names are refused, and the group is stored under the
            // trimmed name.
            if (!String.IsNullOrEmpty(name))
            {
                name = name.Trim();

                if (name.Length > 0)
                {
                    // The duplicate check ignores case and surrounding spaces, so "Lobby" and "
                    // lobby " count as the same group.
                    if (!GroupExists(name))
                    {
                        ret_val = true;
                    }

                    if(ret_val)
                    {
                        List<MultiSiteGroup> msg = _GetGroups();
                        MultiSiteGroup g = new MultiSiteGroup();
                        g.Name = name;
                        msg.Add(g);
                        // The whole list is written back. The new group is kept only through this
                        // Set.
                        _settings.Set(SiteManagerConfigurationStorage.MultiSiteGroups, msg);
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Group exists?
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool GroupExists(string name)
        {
            bool ret_val = false;

            if (!String.IsNullOrEmpty(name))
            {
                foreach (MultiSiteGroup g in _GetGroups())
                {
                    // The input is trimmed and lowercased, but stored names are only lowercased.
                    // This matches because AddGroup stores trimmed names.
                    if (name.Trim().ToLower() == g.Name.ToLower())
                    {
                        ret_val = true;
                        break;
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Change a group name
        /// </summary>
        /// <param name="old_name"></param>
        /// <param name="new_name"></param>
        /// <returns></returns>
        public bool RenameGroup(string old_name, string new_name)
        {
            bool ret_val = false;

            // Fails when old_name is missing or new_name already exists, ignoring case. A rename
            // that only changes letter case therefore returns false.
            ret_val = GroupExists(old_name);

            if (ret_val)
            {
                ret_val = !GroupExists(new_name);
            }

            if (ret_val)
            {
                // Names are trimmed only after the checks, because GroupExists trims on its own.
                old_name = old_name.Trim();
                new_name = new_name.Trim();

                List<MultiSiteGroup> msg = _GetGroups();
                foreach (MultiSiteGroup g in msg)
                {
                    // Exact, case-sensitive match, unlike the looser comparison in GroupExists.
                    if (old_name == g.Name)
                    {
                        g.Name = new_name;
                    }
                }

                _settings.Set(SiteManagerConfigurationStorage.MultiSiteGroups, msg);
            }

            return ret_val;
        }

        /// <summary>
        /// Remove a group
        /// </summary>
        /// <param name="name"></param>
        public void RemoveGroup(string name)
        {
            if (GroupExists(name))
            {
                // Removes every group whose stored name equals name exactly, then writes the list
                // back.
                List<MultiSiteGroup> msg = _settings.Get<List<MultiSiteGroup>>(SiteManagerConfigurationStorage.MultiSiteGroups, new List<MultiSiteGroup>());
                msg.RemoveAll(g => g.Name == name);
                _settings.Set(SiteManagerConfigurationStorage.MultiSiteGroups, msg);
            }
        }
        
        /// <summary>
        /// Add a site to a multisite group
        /// </summary>
        /// <param name="group_name"></param>
        /// <param name="sitename"></param>
        /// <param name="camera_id"></param>
        /// <returns></returns>
        public bool AddSite(string group_name, string sitename, int camera_id)
        {
            // The result reports only whether the group exists. An empty sitename still returns
            // true, with nothing added.
            bool ret_val = GroupExists(group_name);

            if (ret_val && !String.IsNullOrEmpty(sitename))
            {
                // Clean up the names
              sitename = sitename.Trim();
              group_name = group_name.Trim();
              // The lookup matches names exactly, so group_name is trimmed first.
              List<MultiSiteGroup> msg = _GetGroups();
              MultiSiteGroup g = msg.FirstOrDefault(x => x.Name == group_name);
              if (g != null )
              {
                  g.Add(sitename, camera_id);
                  _settings.Set(SiteManagerConfigurationStorage.MultiSiteGroups, msg);
              }
            }
            return ret_val;
        }

        /// <summary>
        /// Get Site
        /// </summary>
        /// <param name="group_name"></param>
        /// <param name="sitename"></param>
        /// <param name="camera_ids"></param>
        /// <returns></returns>
        public bool GetSite(string group_name, string sitename, out List<int> camera_ids)
        {
            return _GetSite(group_name, sitename, out camera_ids);
        }

        /// <summary>
        /// Get all sites
        /// </summary>
        /// <returns></returns>
        public bool GetSites(string group_name, out Dictionary<string,List<int>> sites)
        {
            bool ret_val = false;

            sites = new Dictionary<string, List<int>>();

            return ret_val;
        }

        /// <summary>
        /// Rename a site
        /// </summary>
        /// <param name="old_name"></param>
        /// <param name="new_name"></param>
        /// <returns></returns>
        public void RenameSite(string old_name, string new_name)
        {
            // Both names are required. Each group renames the site on its own through
            // MultiSiteGroup.RenameSite.
            if (!String.IsNullOrEmpty(old_name) && !String.IsNullOrEmpty(new_name))
            {
                List<MultiSiteGroup> msg = _GetGroups();
                foreach (MultiSiteGroup g in msg)
                {
                    g.RenameSite(old_name, new_name);
                }
                _settings.Set(SiteManagerConfigurationStorage.MultiSiteGroups, msg);
            }
        }

        /// <summary>
        /// Remove camera id
        /// </summary>
        /// <param name="group"></param>
        /// <param name="sitename"></param>
        /// <param name="camera_id"></param>
        public void RemoveSiteCameraID(string group, string sitename, int camera_id)
        {
            List<MultiSiteGroup> msg = _GetGroups();
            MultiSiteGroup g = msg.FirstOrDefault(x => x.Name == group);
            // A missing group or site does nothing. List.Remove drops only the first match, and
            // Add keeps IDs unique.
            if (g != null && g.Sites.ContainsKey(sitename))
            {
                g.Sites[sitename].Remove(camera_id);
                _settings.Set(SiteManagerConfigurationStorage.MultiSiteGroups, msg);
            }
        }

        /// <summary>
        /// Get group
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public MultiSiteGroup GetGroup(string group)
        {
            // Exact, case-sensitive name match. Returns null when no group matches.
            return _GetGroups().FirstOrDefault(g => g.Name == group);
        }

        /// <summary>
        /// Get site
        /// </summary>
        /// <param name="group_name"></param>
        /// <param name="sitename"></param>
        /// <param name="camera_ids"></param>
        /// <returns></returns>
        private bool _GetSite(string group_name, string sitename, out List<int> camera_ids)
        {
            bool ret_val = false;

            // camera_ids is never null: it stays an empty list when the group or site is missing.
            camera_ids = new List<int>();

            if (!String.IsNullOrEmpty(sitename))
            {
                // Clean up name
                sitename = sitename.Trim();

                MultiSiteGroup g = GetGroup(group_name);

                if (g != null && g.Sites.ContainsKey(sitename))
                {
                    // Hands back the group's own list object rather than a copy.
                    camera_ids = g.Sites[sitename];
                    ret_val = true;
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Remove site from a group
        /// </summary>
        /// <param name="group"></param>
        /// <param name="sitename"></param>
        public void RemoveSite(string group, string sitename)
        {
            List<MultiSiteGroup> msg = _GetGroups();
            MultiSiteGroup g = msg.FirstOrDefault(x => x.Name == group);

            if (g != null && g.Sites.ContainsKey(sitename))
            {
                g.Sites.Remove(sitename);
                _settings.Set(SiteManagerConfigurationStorage.MultiSiteGroups, msg);
            }
        }
    }

    /// <summary>
    /// Site manager configuration storage
    /// </summary>
    internal enum SiteManagerConfigurationStorage
    {
        Sites,
        /// <summary>
        /// Key under which the group list is read and written.
        /// </summary>
        MultiSiteGroups,
    }
}
