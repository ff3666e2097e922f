/*
 * Gives typed access to the application's shared settings by forwarding every call to the static
 * SystemStorage, so all instances, whatever T is, read and write one store. A section is named by
 * the ToString() of its T value. Keyed calls keep a property bag as the section's value: a write
 * reads that bag, sets one key and stores the whole bag back. Int keys are turned into strings, so
 * key 5 and key "5" reach the same entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Serialization;

namespace ValriRen.NVR
{
    /// <summary>
    /// T is only used through ToString(), so two section values with the same text share one
    /// section.
    /// </summary>
    public class ApplicationConfigurationStorage<T>
    {
        public ApplicationConfigurationStorage()
        { 
        }

        public void Commit()
        {
            SystemStorage.Commit();
        }

        public string GetFolderName()
        {
            return SystemStorage.GetFolderName();
        }

        public void SetFolderName(string folder)
        {
            SystemStorage.SetFolderName(folder);
        }

        /// <summary>
        /// The name of the settings file in the storage folder.
        /// </summary>
        public string Filename
        {
            get { return SystemStorage.Filename; }
            set { SystemStorage.Filename = value; }
        }

        public void Set(T section, string key, object data)
        {
            string sect = section.ToString();
            Utilities.BasicPropertyBag bag = new Utilities.BasicPropertyBag();
            // Read-modify-write of the whole bag: the other keys already in the section are kept,
            // because the full bag is stored back on the next two lines.
            bag = SystemStorage.GetPrivate<Utilities.BasicPropertyBag>(sect, new Utilities.BasicPropertyBag());
            bag.Set(key, data);
            SystemStorage.SetPrivate(sect, bag);
        }

        public void Set(T section, object data)
        {
            string sect = section.ToString();
            // Stores the data itself as the section's value, replacing any keyed bag in that
            // section, so this overload and the keyed overloads should not share a section.
            SystemStorage.SetPrivate(sect, data);
        }

        public void Set(T section, int key, object data)
        {
            Set(section, key.ToString(), data);
        }

        public U Get<U>(T section, string key, U default_value)
        {
            U val = default_value;
            // A fresh empty bag is passed as the default, and the caller's default_value then goes
            // to the bag lookup.
            Utilities.BasicPropertyBag bag = SystemStorage.GetPrivate<Utilities.BasicPropertyBag>(section.ToString(), new Utilities.BasicPropertyBag());
            val = bag.Get<U>(key, default_value);
            return val;
        }

        public U Get<U>(T section, int key, U default_value)
        {
            return this.Get(section, key.ToString(), default_value);
        }

        public U Get<U>(T section, U default_value)
        {
            U val = default_value;
            string sect = section.ToString();
            // Reads the section's whole stored value as U, with no property bag in between.
            val = SystemStorage.GetPrivate(sect, default_value);
            return val;
        }


        public bool Exists(T section)
        {
            string sect = section.ToString();
            bool exists = false;
            exists = SystemStorage.Exists(sect);
            return exists;
        }

        public bool Exists(T section, string key)
        {
            string sect = section.ToString();
            bool exists = false;
            // Reads the whole section bag just to test one key; nothing is written back.
            Utilities.BasicPropertyBag bag = SystemStorage.GetPrivate<Utilities.BasicPropertyBag>(section.ToString(), new Utilities.BasicPropertyBag());
            exists = bag.Exists(key);
            return exists;
        }

        public bool Exists(T section, int key)
        {
            return this.Exists(section, key.ToString());
        }


        public bool MakeCopy(string target)
        {
            return SystemStorage.MakeCopy(target);
        }

        public bool CopyTo(string path = "")
        {
            return SystemStorage.CopyTo(path);
        }

        public List<string> GetCopies(string path = "")
        {
            return SystemStorage.GetCopies(path);
        }

        public void DeleteCopies(int keep = 10)
        {
            SystemStorage.DeleteCopies(keep);
        }

        public bool CopyToCurrent(string path = "")
        {
            return SystemStorage.CopyToCurrent(path);
        }

    } // class

} // namespace
