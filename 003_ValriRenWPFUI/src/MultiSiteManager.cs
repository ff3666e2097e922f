/*
 * Stores site groups, the sites in each group and the camera numbers of each site in a
 * ConfigurationStorage, with AutoSave switched on. Groups are kept as one map from group name to
 * GUID. Each group's sites are stored separately under KEY_MULTISITEENTRY plus that GUID, as a map
 * from site name to camera numbers. Camera names per site work the same way: a site-name-to-GUID
 * map, plus one dictionary per GUID. Public methods first turn a group name into its GUID through
 * _GetGroupStorageKey (trimmed, case-insensitive). They then read, change and write back a whole
 * dictionary. GetSites(string) and GetCameraAssigments join these lists with the stored connection
 * parameters to give numbered client entries and at most 32 camera instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using ValriRen.Utilities;
using ValriRen.Server.Divis;
using static ValriRen.Server.Divis.DivisHighLevelAPI;

namespace ValriRen.WPF.UI
{
    // This class orchestrates site groups and camera names to be displayed in camera_display_window.
    public class MultiSiteManager
    {
        /// <summary>
        /// Application name that the settings store files every key below under.
        /// </summary>
        private const string SETTINGS_APPNAME = "WPFCLIENT";

        /// <summary>
        /// Key of the map from group name to the group's GUID storage key.
        /// </summary>
        private const string KEY_GROUPNAMES = "multisitegroupnames";  
        /// <summary>
        /// Prefix; with a group GUID appended it is the key of that group's
        /// site-name-to-camera-list dictionary.
        /// </summary>
        private const string KEY_MULTISITEENTRY = "multisiteentry_";
        /// <summary>
        /// Used alone as the key of the site-name-to-GUID map, and with a GUID appended as the key
        /// of that site's camera-number-to-name dictionary.
        /// </summary>
        private const string KEY_MULTISITE_CAMERANAMES = "multisitecameranames";

        /// <summary>
        /// Shared by every method. No lists are kept in memory, so each change reads the current
        /// dictionary, alters it and writes it back.
        /// </summary>
        private ConfigurationStorage _settings = new ConfigurationStorage();

        public MultiSiteManager()
        {
            _settings.ApplicationName = SETTINGS_APPNAME;
            _settings.AutoSave = true;
        }    

        /// <summary>
        /// Two-step lookup: the site name finds its GUID in the site map, and the GUID finds the
        /// camera names. Returns an empty dictionary when no site map is stored, the site is not in
        /// it, or its names are missing. The site name is not trimmed here.
        /// </summary>
        public Dictionary<int, string> GetCameraNames(string sitename)
        {
            Dictionary<int, string> camera_names = new Dictionary<int, string>();
            Dictionary<string, string> site_names = new Dictionary<string, string>();
            
            
            object settings = _settings.Get(KEY_MULTISITE_CAMERANAMES);
            if(settings != null)
            {
                site_names = (Dictionary<string, string>)settings;
            }
            else
            {
                return camera_names;
            }

            if (site_names.ContainsKey(sitename))
            {
                string unique_key = site_names[sitename];
                settings = _settings.Get(KEY_MULTISITE_CAMERANAMES + unique_key);
                if (settings != null)
                {
                    camera_names = (Dictionary<int, string>)settings;
                }
            }

            return camera_names;
        }


        /// <summary>
        /// For an unknown site, a new GUID is created and the site map is saved first, then the
        /// camera names are written under the derived key. For a known site, the existing GUID is
        /// reused and the stored camera names are replaced as a whole.
        /// </summary>
        public void SetCameraNames(string sitename, Dictionary<int,string> cameranames)
        {
            Dictionary<string, string> site_names = new Dictionary<string, string>();

            object settings = _settings.Get(KEY_MULTISITE_CAMERANAMES);
            if (settings != null)
            {
                site_names = (Dictionary<string, string>)settings;
            }

            string new_unique_key = string.Empty;
            if (!site_names.ContainsKey(sitename))
            {
                site_names[sitename] = Guid.NewGuid().ToString();
                new_unique_key = site_names[sitename];
                _settings.Set(KEY_MULTISITE_CAMERANAMES, site_names);
            }
            else
            {
                new_unique_key =  site_names[sitename];
            }

            if (!string.IsNullOrEmpty(new_unique_key))
            {
                _settings.Set(KEY_MULTISITE_CAMERANAMES + new_unique_key, cameranames);
            }

        }

        /// <summary>
        /// Returns just the group names, in the enumeration order of the stored dictionary. It is
        /// empty when no groups have been saved.
        /// </summary>
        public List<string> GetGroups()
        {
            List<string> names = new List<string>();
            Dictionary<string, string> internal_site_names = _GetGroups();

            foreach (KeyValuePair<string, string> entry in internal_site_names)
            {
                names.Add(entry.Key);
            }

            return names;
        }

        /// <summary>
        /// Returns the stored name-to-GUID map, or a new empty one when nothing is saved. Callers
        /// that change it must Set it back under KEY_GROUPNAMES.
        /// </summary>
        private Dictionary<string, string> _GetGroups()
        {
            Dictionary<string, string> internal_site_names = new Dictionary<string, string>();
            object settings = _settings.Get(KEY_GROUPNAMES);
            if (settings != null)
            {
                internal_site_names = (Dictionary<string, string>)settings;
            }

            return internal_site_names;
        }
    

        // Adds a new group name to the settings. 
        // Returns false if name is empty or already exists.
        public bool AddGroup(string name)
        {
            bool new_group_done = false;

            if (!string.IsNullOrEmpty(name))
            {
                // Trimming happens before the check and the save, so " Lobby " is stored as
                // "Lobby".
                name = name.Trim();
                if (name.Length > 0)
                {
                    if (!GroupExists(name))
                    {
                        new_group_done = true;
                    }

                    if (new_group_done)
                    {
                        Dictionary<string, string> internal_site_names = _GetGroups();
                        // The fresh GUID becomes the group's permanent storage key. Renaming keeps
                        // it, so the group's site entries stay attached.
                        internal_site_names.Add(name, Guid.NewGuid().ToString());

                        _settings.Set(KEY_GROUPNAMES, internal_site_names);
                    }
                }
            }

            return new_group_done;
        }

        // Returns true if group exists.
        public bool GroupExists(string name)
        {
            bool exists = false;

            if (!string.IsNullOrEmpty(name))
            {
                Dictionary<string, string> internal_site_names = _GetGroups();

                foreach (KeyValuePair<string, string> entry in internal_site_names)
                {
                    // Only the argument is trimmed. Both sides are lowercased, so "lobby" matches
                    // a stored "Lobby", and null or empty input gives false.
                    if (name.Trim().ToLower() == entry.Key.ToLower())
                    {
                        exists = true;
                        break;
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// old_name is matched after trimming, ignoring case. A new_name that clashes with another
        /// group returns false.
        /// </summary>
        public bool RenameGroup(string old_name, string new_name)
        {
            bool renamed = false;

            renamed = GroupExists(old_name);

            if (renamed)
            {
                old_name = old_name.Trim();
                new_name = new_name.Trim();

                Dictionary<string, string> internal_site_names = _GetGroups();
                // Fetches the key with its stored casing, because Remove on the dictionary needs
                // the exact key.
                old_name = internal_site_names.Keys.First(k => k.ToLower() == old_name.ToLower());
                // Only a clash with a different group is rejected, so changing "lobby" to "Lobby"
                // is allowed.
                if (GroupExists(new_name) && new_name.ToLower() != old_name.ToLower())
                {
                    return false;
                }
                // The GUID moves to the new name, so the site lists under KEY_MULTISITEENTRY plus
                // that GUID need no change.
                string unique_key = internal_site_names[old_name];
                internal_site_names.Remove(old_name);
                internal_site_names.Add(new_name, unique_key);

                _settings.Set(KEY_GROUPNAMES, internal_site_names);
            }

            return renamed;
        }

        public void RemoveGroup(string name)
        {
            if(GroupExists(name))
            {
                // The storage key must be resolved before the name is removed from the map. Once
                // the name is gone, _GetGroupStorageKey returns an empty string.
                string unique_key = _GetGroupStorageKey(name);
                _settings.Delete(KEY_MULTISITEENTRY + unique_key);

                Dictionary<string, string> internal_site_names = _GetGroups();
                // Removed by the stored key's own casing, found with the same trimmed,
                // case-insensitive match as GroupExists.
                internal_site_names.Remove(internal_site_names.Keys.First(k => k.ToLower() == name.Trim().ToLower()));
                _settings.Set(KEY_GROUPNAMES, internal_site_names);
            }
        }

        // Assign a site name and camera number to this group. group name must exist 
        // or function fails. Partial entries are being acknowleged.
        public bool AddSite(string group, string sitename, int camera)
        {
            bool added = false;

            added = GroupExists(group);

            if (added)
            {
                if(!string.IsNullOrEmpty(sitename))
                {
                    sitename = sitename.Trim();
                    group = group.Trim();
                    string storage_key = _GetGroupStorageKey(group);

                    if (!string.IsNullOrEmpty(storage_key))
                    {
                        List<int> cameralist = new List<int>();
                        // Only the output matters here. The list starts as a copy of the site's
                        // current cameras, or empty for a new site, and the returned flag is
                        // overwritten below.
                        added = _GetSite(storage_key, sitename, out cameralist);

                        // Add new site to the list of cameras and call update methods.
                        cameralist.Add(camera);

                        // Re-reads the group's dictionary and replaces this site's list, so other
                        // sites in the group are kept.
                        _UpdateSite(storage_key, sitename, cameralist);

                        added = true;
                    }
                    else
                    {
                        // This should not happen by being default return false
                        added = false;
                    }
                }
            }

            // False when the group does not exist or the site name is null or empty.
            return added;
        }

        // If succeeeded, returns true and list of cameras are in the output parameter.
        public bool GetSite(string group, string sitename, out List<int> cameras)
        {
            bool found = false;

            // An unknown group gives an empty key, and _GetSites then returns nothing, so the
            // result is false with an empty list.
            string storage_key = _GetGroupStorageKey(group);
            found = _GetSite(storage_key, sitename, out cameras);

            return found;
        }

        // If succeeeded, returns true and cameras and sitenames in the output parameter.
        public bool GetSites(string group, out Dictionary<string, List<int>> sites)
        {
            bool found = false;
            sites = new Dictionary<string, List<int>>();

            string storage_key = _GetGroupStorageKey(group);

            if (!string.IsNullOrEmpty(storage_key))
            {
                // The result is true whenever the group exists, even if it holds no sites.
                sites = _GetSites(storage_key);
                found = true;
            }

            return found;
        }


        /// <summary>
        /// Turns the group's sites into login parameters keyed 0, 1, 2... in the order the site
        /// names are enumerated. Each site is matched case-insensitively to the
        /// ConnectionParameters list stored under "Sites", and the first match is used. A site with
        /// no match is skipped without using an index. For sites A, B, C where B has no connection,
        /// the result is {0: A, 1: C}.
        /// </summary>
        public Dictionary<int, UILoginParameters> GetSites(string group)
        {
            Dictionary<int, UILoginParameters> login_params = new Dictionary<int, UILoginParameters>();
            List<ConnectionParameters> conparams = new List<ConnectionParameters>();
        
            Dictionary<string, List<int>> sites = new Dictionary<string, List<int>>();

            int index = 0;
            if(GetSites(group, out sites))
            {
                conparams = (List<ConnectionParameters>)_settings.Get("Sites");
                foreach(string key in sites.Keys)
                {
                    foreach(ConnectionParameters cp in conparams)
                    {
                        if(cp.SiteName.ToLower() == key.ToLower())
                        {
                            UILoginParameters loginparam = new UILoginParameters();
                            loginparam.ConnectionInfo = cp;
                            login_params[index] = loginparam;
                            index++;
                            break;
                        }
                    }
                }
            }    

            return login_params;
        }

        // Gets a dictionary array where base index indicates client_id. This client_id 
        // is waiting for camera_instance_ids. A true 
        // camera number is set into this camera_instance_id where instance ids are assinged by
        // sequentially. example input sites{[0][1,2,3,4]} Output = [0][[0][1][2][3][4,-1,-1,...]]
        public Dictionary<int, Dictionary<int, int>> GetCameraAssigments(string group, Dictionary<int, UILoginParameters> sites)
        {
            Dictionary<int, Dictionary<int, int>> assigns = new Dictionary<int, Dictionary<int, int>>();

            // Instance ids run on across all clients instead of restarting at 0 for each one. For
            // example, client 0 with cameras [1,2,3] and client 1 with [7,8] give
            // {0:{0:1,1:2,2:3}, 1:{3:7,4:8}}.
            int instance_id = 0; 
            foreach(KeyValuePair<int, UILoginParameters> entry in sites)
            {
                List<int> cameras = new List<int>();
                // Each client's site name is looked up in the group. A client whose site is not in
                // the group, or whose list is empty, gets no entry in the result.
                if (GetSite(group, sites[entry.Key].ConnectionInfo.SiteName, out cameras))
                {
                    Dictionary<int, int> cameraassigns = new Dictionary<int, int>();

                    for (int index = 0; index < cameras.Count; index++)
                    {
                        cameraassigns[instance_id] = cameras[index];
                        instance_id++;

                        // Stops once id 31 has been given, so at most 32 instances exist. Cameras
                        // left over from this client are dropped.
                        if (instance_id > 31)
                        {
                            break;
                        }
                    }

                    if (cameraassigns.Count > 0)
                    {
                        assigns[entry.Key] = cameraassigns;
                    }
                }

                // Only 32 instances are permitted.
                if (instance_id > 31)
                {
                    break;
                }
            }

            return assigns;
        }

        // Change name of existing sitename.
        public void RenameSite(string old_name, string new_name)
        {
            if (!string.IsNullOrEmpty(old_name) && !string.IsNullOrEmpty(new_name))
            {
                Dictionary<string, string> site_group = _GetGroups();

                // Each group's GUID is taken from the map values, because _GetSites expects the
                // storage key, not the group name.
                foreach (string storage_key in site_group.Values)
                {
                    Dictionary<string, List<int>> sitenames = new Dictionary<string, List<int>>();
                    sitenames = _GetSites(storage_key);

                    if(sitenames.ContainsKey(old_name))
                    {
                        List<int> cameralist = sitenames[old_name];
                        sitenames.Remove(old_name);
                        sitenames[new_name] = cameralist;

                        _UpdateSites(storage_key, sitenames);
                    }
                }

                Dictionary<string, string> site_names = new Dictionary<string, string>();

                object settings = _settings.Get(KEY_MULTISITE_CAMERANAMES);
                if (settings != null)
                {
                    site_names = (Dictionary<string, string>)settings;
                    if (site_names.ContainsKey(old_name))
                    {
                        string unique_key = site_names[old_name];
                        site_names.Remove(old_name);
                        site_names[new_name] = unique_key;
                        _settings.Set(KEY_MULTISITE_CAMERANAMES, site_names);
                    }
                }
            }
        }

        public void RemoveSiteCamera(string group, string sitename, int camera)
        {
            string storage_key = _GetGroupStorageKey(group);

            if (!string.IsNullOrEmpty(storage_key))
            {
                // Does nothing when the group does not exist.
                _RemoveSiteCamera(storage_key, sitename, camera);
            }
        }

        public void RemoveSite(string group, string sitename)
        {
            string storage_key = _GetGroupStorageKey(group);

            if (!string.IsNullOrEmpty(storage_key))
            {
                _RemoveSite(storage_key, sitename);
            }
        }

        // If succeeeded, returns true and list of cameras are in the output parameter.
        private bool _GetSite(string storage_key, string sitename, out List<int> cameras)
        {
            bool found = false;

            // A new list filled with AddRange, so the caller can change it, as AddSite does,
            // without touching the dictionary read from storage until it is saved back.
            cameras = new List<int>();

            if (!string.IsNullOrEmpty(sitename))
            {
                sitename = sitename.Trim();
                Dictionary<string, List<int>> sites = _GetSites(storage_key);

                if (sites.ContainsKey(sitename))
                {
                    cameras.AddRange(sites[sitename]);
                    found = true;
                }
            }

            return found;
        }

        private void _RemoveSite(string storage_key, string sitename)
        {
            if (!string.IsNullOrEmpty(sitename))
            {
                sitename = sitename.Trim();
                Dictionary<string, List<int>> sites = _GetSites(storage_key);

                if (sites.ContainsKey(sitename))
                {
                    sites.Remove(sitename);
                    _UpdateSites(storage_key, sites);
                }
            }
        }

        private void _RemoveSiteCamera(string storage_key, string sitename, int camera)
        {
            if(!string.IsNullOrEmpty(sitename))
            {
                sitename = sitename.Trim();
                Dictionary<string, List<int>> sites = _GetSites(storage_key);

                if(sites.ContainsKey(sitename))
                {
                    if(sites[sitename].Contains(camera))
                    {
                        // List.Remove takes out only the first matching entry, so a camera added
                        // twice still has one entry left.
                        sites[sitename].Remove(camera);
                        _UpdateSites(storage_key, sites);
                    }
                }
            }
        }

        // Updates sites after removal/changes.
        private void _UpdateSites(string storage_key, Dictionary<string, List<int>> site_entries)
        {
            // An empty key, as given for an unknown group, is ignored so nothing is written under
            // the bare prefix.
            if (!string.IsNullOrEmpty(storage_key))
            {
                _settings.Set(KEY_MULTISITEENTRY + storage_key, site_entries);
            }
        }

        /// <summary>
        /// The site name is used as given. Callers such as AddSite trim it first so it matches the
        /// keys that _GetSite looks up.
        /// </summary>
        private void _UpdateSite(string storage_key, string sitename, List<int> cameras)
        {
            Dictionary<string, List<int>> sites = _GetSites(storage_key);
            sites[sitename] = cameras;
            _UpdateSites(storage_key, sites);
        }

        // Returns all sites stored under the given group storage key.
        private Dictionary<string, List<int>> _GetSites(string storage_key)
        {
            Dictionary<string, List<int>> sites = new Dictionary<string, List<int>>();

            // An empty key or nothing stored for the group gives a new empty dictionary.
            if (!string.IsNullOrEmpty(storage_key))
            {
                object settings = _settings.Get(KEY_MULTISITEENTRY + storage_key);
                
                if (settings != null)
                {
                    sites = (Dictionary<string, List<int>>)settings;

                }
            }

            return sites;
        }

        // Returns the unique key for this group name.
        private string _GetGroupStorageKey(string name)
        {
            // An empty string here is what every caller treats as "group not found".
            string key = string.Empty;

            if(GroupExists(name))
            {
                Dictionary<string, string> site_group = _GetGroups();
                // GroupExists ignores case, so the stored name is matched the same way.
                key = site_group[site_group.Keys.First(k => k.ToLower() == name.Trim().ToLower())];
            }

            return key;
        }
    }
}
