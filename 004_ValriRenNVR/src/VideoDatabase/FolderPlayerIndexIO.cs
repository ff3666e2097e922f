/*
 * Saves and restores the index file for a folder of exported video. Write merges a bookmark's
 * camera names, creator, notes, site, creation time, date range and extended data into a
 * caller-supplied property bag, then serializes it to the index filename inside the target folder.
 * Load reads that file back, requires three index keys, and rebuilds a FolderPlayerIndex from
 * them. Write never sets those keys, so the caller's bag must already hold them for Load to accept
 * the file.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.XML.Binary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ValriRen.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    public class FolderPlayerIndexIO
    {
        // ***************************************
        public static bool Write(VideoBookmark bookmark, BasicPropertyBag catalog_property_bag, string target_path)
        {
            bool ret = false;
            Constants constants = new Constants();
            Serialize serializer = new Serialize();

            // A bookmark with no camera names still writes an empty dictionary, so Load always
            // finds this key in files made here.
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, bookmark.Properties.Get<Dictionary<int, string>>(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string>()));
            
            // Extended data: catalog properties
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.CREATEDBYUSER, bookmark.CreatedbyUsername);
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.NOTES, bookmark.Notes);
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.SITENAME, bookmark.SiteName);
            // This is the local time of writing, not a time taken from the bookmark.
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.DATECREATED, DateTime.Now);
            // This is only display text, for example "<start> to <end>" in the long date format;
            // Load never parses it back.
            catalog_property_bag.Set(constants.PLAYER.FOLDERPLAYER.DATE_RANGE, bookmark.StartDate.ToString(constants.APPLICATION.DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING) + " to " + bookmark.EndDate.ToString(constants.APPLICATION.DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING));

            Dictionary<string, string> ext_data = bookmark.Properties.Get<Dictionary<string, string>>(constants.PLAYER.KEY_EXTENDEDDATA, new Dictionary<string, string>());

            // Extended data is copied last, so any key here that matches a key set above
            // overwrites that value.
            foreach(string key in ext_data.Keys)
            {
                catalog_property_bag.Set(key, ext_data[key]);
            }
            

            ret = serializer.ToDisk(Path.Combine(target_path, constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX), catalog_property_bag, true);

            return ret;
        }
        // ***************************************
        public static FolderPlayerIndex Load(string folder)
        {
            bool passes_test = false;
            FolderPlayerIndex index_data = null;
            Constants constants = new Constants();
            Serialize serializer = new Serialize();
            // If the file holds an object other than a BasicPropertyBag, this cast throws instead
            // of returning null.
            BasicPropertyBag catalog_properties = (BasicPropertyBag)serializer.FromDisk(Path.Combine(folder, constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX));

            passes_test = catalog_properties != null;

            if (passes_test == true)
            {
                // All three keys must be present or the method returns null. Camera names are
                // optional and default to an empty dictionary.
                passes_test = catalog_properties.Exists(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION) &&
                              catalog_properties.Exists(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS) &&
                              catalog_properties.Exists(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE);

                if (passes_test == true)
                {
                    // Create the catalogue from the catalog properties package
                    index_data = new FolderPlayerIndex();
                    index_data.DatafileReferences = catalog_properties.Get(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE, new Dictionary<long, DataFileReference>());
                    index_data.DayTables = catalog_properties.Get(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION, new DayTableCollection());
                    index_data.DayTableRecords = catalog_properties.Get(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS, new Dictionary<long, DayTable>());
                    index_data.CameraNames = catalog_properties.Get(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string>());

                    // Change the data filenames to match that of the folder - they may have been moved!
                    foreach (DataFileReference dfile in index_data.DatafileReferences.Values)
                    {
                        // Only the file name is kept and joined to the folder being loaded. For
                        // example, a stored name ending in "cam1.dat", loaded from folder "copy",
                        // becomes "copy/cam1.dat". This edits the reference objects in place.
                        dfile.Filename = Path.Combine(folder, Path.GetFileName(dfile.Filename));
                    }

                    // Remove all the index keys - leave the extended data
                    catalog_properties.Remove(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE);
                    // Once the index keys and camera names are removed, the bag holds only
                    // descriptive data such as notes and site name.
                    catalog_properties.Remove(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION);
                    catalog_properties.Remove(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS);
                    catalog_properties.Remove(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES);

                    index_data.ExtendedData.Add(catalog_properties);
                    // This is set after the copy, so it records where the index was loaded from.
                    index_data.ExtendedData.Set("folder", folder);
                }
            }
            
            // Null means the file yielded no property bag or lacked an index key.
            return index_data;
        }
        // ***************************************
        public class FolderPlayerIndex
        {
            /// <summary>
            /// Holds a loaded index. The constructor fills every property, so a new instance has
            /// empty collections rather than nulls. The setters still allow later replacement.
            /// </summary>
            public Dictionary<long, DataFileReference> DatafileReferences { get; set; }
            public DayTableCollection DayTables { get; set; }
            public Dictionary<long, DayTable> DayTableRecords { get; set; }
            public Dictionary<int, string> CameraNames { get; set; }
            public BasicPropertyBag ExtendedData { get; set; }

            // ***************************************
            public FolderPlayerIndex()
            {
                // Load replaces these defaults with the values read from disk.
                DatafileReferences = new Dictionary<long, DataFileReference>();
                DayTables = new DayTableCollection();
                DayTableRecords = new Dictionary<long, DayTable>();
                CameraNames = new Dictionary<int, string>();
                ExtendedData = new BasicPropertyBag();
            }
        }
    }
}
