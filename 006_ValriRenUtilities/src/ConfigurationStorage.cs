using System;
using System.Collections;
using ValriRen.Utilities.XML.Binary;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace ValriRen.Utilities
{
    /// <summary>
    /// Keeps settings in a Hashtable and persists it to one file per ApplicationName. Every save
    /// first re-reads the file under a named mutex and merges in this instance's pending sets and
    /// deletes, so several instances or processes can share the file without dropping each other's
    /// keys.
    /// </summary>
    public class ConfigurationStorage
    {
        /// <summary>
        /// Loggin delegate definition
        /// Container applications sign up with the ErrorMessageLoggingCallBack
        /// to recieve error messages.
        /// Useful if the container application implements a category filter
        /// to display error messages in categories (diagnostic messages)
        /// </summary>
        /// <param name="category"></param>
        /// <param name="message"></param>
        public delegate void ErrorMessageLoggingDelegate(
            string category,
            string message);
        /// <summary>
        /// Logging delegate
        /// Applications can sign up to capture the messages 
        /// Useful allows the container application implements a category filter
        /// to display error messages in categories (diagnostic messages)
        /// Handles multiple ConfigurationStorage instances signed up to one method
        /// </summary>
        public ErrorMessageLoggingDelegate ErrorMessageLoggingCallBack { get; set; }
        #region CONFIGURATION
        /// <summary>
        /// Configuration file name used by ConfigurationStorage i.e. "config.csf"
        /// Persisted to disk with XmlValue Serialization.ToDisk() as Hashtable
        /// Can be modified
        /// </summary>
        private string CONFIG_FILE_NAME = "ConfigurationStorage.csf";
        /// <summary>
        /// Suffix to append to the backup file i.e. "[BACKUP]"
        /// </summary>
        private string CONFIG_FILE_BACKUP_SUFFIX = "[BACKUP]";
        /// <summary>
        /// File name to use for file locking
        /// </summary>
        private string SAVEMUTEXNAME = "SAVEMUTEX";
        /// <summary>
        /// Filename with which to log the status of write operations
        /// </summary>
        private string CONFIG_FILE_SUFFIX_WRITECOMEPLETEFLAG = "[writecomplete].txt";
        /// <summary>
        /// Public filename accessor
        /// </summary>
        public string Filename
        {
            // Changing this changes the file used by the next Load or Save. The backup and flag
            // file names are built from it.
            get
            {
                return this.CONFIG_FILE_NAME;
            }
            set
            {
                this.CONFIG_FILE_NAME = value;
            }
        }
        /// <summary>
        /// Flag to save for all users or for the current user
        /// i.e. true = C:\ProgramData if false = C:\Users\UserName\AppData\Local
        /// </summary>
        public bool AllUsers { get; set; }
        /// <summary>
        /// Flag to set when to save settings
        /// true = save after changes, best for persisting set settings
        /// false = save after method calls
        /// </summary>
        private bool _AutoSave = false;
        /// <summary>
        /// Auto save flag, read modify
        /// true = save after changes, best for persisting set settings
        /// false = save after method calls
        /// </summary>
        public bool AutoSave { get { return _AutoSave; } set { _AutoSave = value; } }
        /// <summary>
        /// ApplicationName is a unique application name/ids creates a shared folder
        /// to create a 'folder' ApplicationName is used as a sub path to 
        /// "%system%/local/application data/Application Name"
        /// Mutex is also created using the application name as a unique identifier
        /// This means several instances of the ConfigurationStorage class can access and 
        /// modify a single configuration file
        /// </summary>
        private string _ApplicationName = string.Empty;
        /// <summary>
        /// Application Id / unique application name
        /// see long HelpText
        /// </summary>
        public string ApplicationName { get { return _ApplicationName; } set { _ApplicationName = value; } }
        /// <summary>
        /// Delete operations have to be completed lazy on the next read/write operation
        /// </summary>
        private List<string> _keys_to_delete = new List<string>();
        /// <summary>
        /// Flag to make the configuration storage class save backup copies of the configuration
        /// file. Does not impact LoadAttempts because the backup has the same filename but a different
        /// extension so will never be loaded unless explicitly called.
        /// </summary>
        public bool BackupOnSave { get; set; }
        /// <summary>
        /// Flag to choose wheter to use the application name as a sub path for the settings
        /// The default is CommonApplicationData or ApplicationData path.
        /// </summary>
        public bool UseApplicationNameAsSubFolder { get; set; }
        #endregion
        #region CUSTOM FOLDER
        /// <summary>
        /// Boolean to force the use of custom folder
        /// </summary>
        private bool _use_custom_folder = false;
        /// <summary>
        /// Custom folder path
        /// </summary>
        private string _custome_folder_name = string.Empty;
        #endregion
        #region ERROR MESSAGES
        /// <summary>
        /// Error Message Instansience Variable, persists the last message
        /// </summary>
        private string _ErrorMessage = string.Empty;
        /// <summary>
        /// Error Message accessor.  Sets or returns the last error message set by 
        /// all methods.
        /// Value is also regestered with the diagnistics delegate following the set;
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this._ErrorMessage;
            }
            // Every assignment goes to the callback, even a repeated value. Save and _Load clear
            // the backing field directly, so clearing does not send an empty message.
            set
            {
                // Update the value of the error message
                this._ErrorMessage = value;
                // Register the message with the diagnostics delegate register the value with applications
                _LogErrorMessage(this._ErrorMessage);
            }
        }

        #endregion
        #region CONFIG
        /// <summary>
        /// Hashtable that holds all the configuration settings
        /// </summary>
        private Hashtable _settings = new Hashtable();

        /// <summary>
        /// Keys set since the last load or merge. _LoadBeforeSave replays them onto the fresh disk
        /// copy, because _settings itself is replaced by that copy.
        /// </summary>
        private Hashtable _settings_not_saved = new Hashtable();
        /// <summary>
        /// Constructor
        /// Initialise the class variables
        /// </summary>
        public ConfigurationStorage()
        {
            // default behaviour, save per user
            this.AllUsers = false;
            // default behaviour, do not trigger backup
            this.BackupOnSave = false;
            // Defaults are a per-user folder with ApplicationName as a sub folder. AutoSave starts
            // false from its field initialiser.
            this.UseApplicationNameAsSubFolder = true;
        }
        /// <summary>
        /// Function to assign values to the ini section or keys
        /// </summary>
        /// <param name="setting_name">setting name to read</param>
        /// <param name="setting_value">the value to assig to the setting</param>
        public void Set(
            string setting_name, 
            object setting_value)
        {
            // Wrap the function
            SetEx(setting_name, setting_value);
        }
        /// <summary>
        /// Function to assign values to the ini section or keys
        /// </summary>
        /// <param name="setting_name">setting name to read</param>
        /// <param name="setting_value">the value to assig to the setting</param>
        public bool SetEx(
            string setting_name,
            object setting_value)
        {
            // Variable to retrun the resilt  of the save operation
            bool return_value = true;
            // lock the thread
            lock ( this )
            {
                // Initialise if first use
                if ( this._settings == null ) this._settings = new Hashtable();
                // Both tables are updated. _settings serves reads at once, and _settings_not_saved
                // is what survives the merge into the disk copy on save.
                this._settings[setting_name] = setting_value;
                this._settings_not_saved[setting_name] = setting_value;
                // Save the value after setting
                if ( this._AutoSave )
                    return_value = this.Save();
            }
            // Always true when AutoSave is off. Otherwise this is the result of Save.
            return return_value;
        }
        /// <summary>
        /// Function to set the value of a private configuration
        /// settings in the class : Type reflection/serialized
        /// </summary>
        /// <param name="setting_name">setting name to read</param>
        /// <param name="setting_value">the value to assig to the setting</param>
        public bool SetPrivateEx(
            string setting_name, 
            object setting_value)
        {
            Serialize serializer = new Serialize();
            // The value is stored as the serializer's byte array. GetPrivate only decodes entries
            // whose type is exactly byte[].
            return SetEx(setting_name, serializer.ToArray(setting_value));
        }
        public void SetPrivate(string setting_name, object setting_value)
        {
            this.SetPrivateEx(setting_name, setting_value);
        }
        /// <summary>
        /// Function to <b>check</b> existance of a setting name
        /// <p><b>Usage</b></p>
        /// <p>bool setting_exists = config.Exists("server_name");</p>       
        /// </summary>
        /// <param name="setting_name">the setting name to check e.g. "app.server.name"</param>
        /// <returns>boolean value, true = key exists, false = no key exists</returns>
        public bool Exists(
            string setting_name)
        {
            // Default is false, no entry exists
            bool return_value = false;
            // Lock the synchrinizzation object
            lock ( this )
            {
                // load ondemand
                if ( this._AutoSave )
                {
                    // With AutoSave on, every read reloads from disk and replaces the in-memory
                    // table. Without it, reads see memory only.
                    this.Load();
                }
                // Initialise if first use
                if ( this._settings == null ) this._settings = new Hashtable();
                // Check to see if the setting name exists
                return_value = this._settings.ContainsKey(setting_name);
            }
            return return_value;
        }
        /// <summary>
        /// Function to delete a setting name = value pair
        /// <p><b>Usage</b></p>
        /// <p>config.Delete("server_name");</p>       
        /// </summary>
        /// <param name="setting_name">the setting name to check e.g. "app.server.name"</param>
        public void Delete(
            string setting_name)
        {
            // Lock the synchrinizzation object
            lock ( this )
            {
                // load ondemand
                if ( this._AutoSave )
                {
                    // Loading first means the removal applies to the current disk content.
                    this.Load();
                }
                // Initialise if first use
                if ( this._settings == null ) this._settings = new Hashtable();
                // Check to see if the setting name exists, if it exists, remove it
                if ( this._settings.ContainsKey(setting_name) )
                {
                    // Removing from memory alone would be undone when the disk copy is merged on
                    // save, so the key is also queued for removal from that copy. A key not in
                    // memory queues nothing.
                    this._settings.Remove(setting_name);
                    this._settings_not_saved.Remove(setting_name);
                    this._keys_to_delete.Add(setting_name);
                }
                // Save if required
                if ( this._AutoSave )
                    this.Save();
            }
        }
        /// <summary>
        /// Function to read the value of a configuration settings in the class.
        /// <p><b>Usage</b></p>
        /// <p>object setting_value = config.Get("server_name");</p>       
        /// </summary>
        /// <param name="setting_name">setting name to read</param>
        /// <returns>object value</returns>
        public object Get(string setting_name)
        {
            // Null means either the key is absent or it was stored as null. The two cannot be told
            // apart here.
            object return_value = null;
            // Lock the syncronization object
            lock ( this )
            {
                // load ondemand
                if ( this._AutoSave )
                {
                    this.Load();
                }
                // Initialise if first use
                if ( this._settings == null ) this._settings = new Hashtable();
                // read the setting to return if exists, otherwise default value
                if ( this._settings.ContainsKey(setting_name) )
                    return_value = this._settings[setting_name];
                else
                    return_value = null;
            }
            // Return the value
            return return_value;
        }
        /// <summary>
        /// xml value wrapper for string
        /// </summary>
        /// <param name="setting_name"></param>
        /// <param name="default_value"></param>
        /// <returns></returns>
        public string Get(string setting_name, string default_value)
        {
            // Result to return
            string return_value = default_value;
            // Read the setting
            object setting = Get(setting_name);
            // if the setting exists attempt to convert to string
            if ( setting != null )
            {
                // Try with catch = true
                try
                {
                    // This is a cast, not a conversion. A stored int raises InvalidCastException,
                    // the message is recorded, and the default is returned.
                    return_value = (string)setting;
                }
                catch(Exception e)
                {
                    this.ErrorMessage = "Method Get : " + e.Message;
                }
            }
            // return the value
            return return_value;
        }
        /// <summary>
        /// Function to read the value of a configuration settings in the class.
        /// <p><b>Usage</b></p>
        /// <p>object setting_value = config.Get("server_name");</p>       
        /// </summary>
        /// <param name="setting_name">setting name to read</param>
        /// <param name="default_value">value to return if the setting is null</param>
        /// <returns>object value</returns>
        public T Get<T>(string setting_name, T default_value)
        {
            // Result to return
            T return_value = default_value;
            // Read the setting
            object setting = Get(setting_name);
            // if the setting exists attempt to convert to T
            if ( setting != null )
            {
                // Try with catch = true
                try
                {
                    // Unboxing needs the exact stored type. For example, an int stored and read as
                    // long fails and yields default_value.
                    return_value = (T)setting;
                }
                catch ( Exception e )
                {
                    this.ErrorMessage = "Method Get<> : " + e.Message;
                }
            }
            // return the value
            return return_value;
        }
        /// <summary>
        /// Function to get the value of a private configuration
        /// settings in the class : Type reflection/serialized
        /// </summary>
        /// <param name="setting_name">setting name to read</param>
        /// <returns>object value</returns>
        public object GetPrivate(string setting_name)
        {
            object return_value = null;
            object temp_value = Get(setting_name);
            if ( temp_value != null )
            {
                // Values not written through SetPrivate are not byte arrays and give null.
                if ( temp_value.GetType() == typeof(byte[]) )
                {
                    Serialize serializer = new Serialize();
                    return_value = serializer.FromArray((byte[])temp_value);
                }
            }
            return return_value;
        }
        /// <summary>
        /// Function to get the value of a private configuration
        /// settings in the class : Type reflection/serialized
        /// </summary>
        /// <param name="setting_name">setting name to read</param>
        /// <param name="default_value"> value to return by default</param>
        /// <returns>object value</returns>
        public T GetPrivate<T>(string setting_name, T default_value)
        {
            T return_value = default_value;
            object temp_value = Get(setting_name);
            if ( temp_value != null )
            {
                if ( temp_value.GetType() == typeof(byte[]) )
                {
                    try
                    {
                        Serialize serializer = new Serialize();
                        return_value = (T)serializer.FromArray((byte[])temp_value);
                        // A null result from deserialization falls back to the default.
                        if ( return_value == null ) return_value = default_value;
                    }
                    catch(Exception e)
                    {
                        this.ErrorMessage = "Method GetPrivate<> : " + e.Message;
                        return_value = default_value;
                    }
                }
            }
            return return_value;
        }
        /// <summary>
        /// Function to <b>save</b> to the configuration file
        /// Must create a shared and unique form id and save the file
        /// in the Applications user folder
        /// </summary>
        /// <returns>boolean value true if save was successfull</returns>
        public bool Save()
        {
            // Cleared without calling the logging callback.
            this._ErrorMessage = string.Empty;
            bool return_value = false;
            // Save only if an Application Name has been defined
            lock ( this )
            if ( !string.IsNullOrEmpty(_ApplicationName) )
            {
                // Use a mutex to make this operation atomic
                using(Mutex mutex = new Mutex(false, this._ApplicationName))
                {
                    // Get a file lock prior to save; without it nothing is written
                    if (!_GetFileLock(mutex, "Save")) return false;
                    // we need to load entries prior to writing
                    _LoadBeforeSave();
                    // Serialization provider
                    Serialize serializer = new Serialize();
                    // Local save folder name
                    string config_file = _GetFolderName();
                    // Create the config file directory if it does not exist
                    System.IO.Directory.CreateDirectory(config_file);
                    // Use the full path name for serialization
                    config_file = Path.Combine(config_file, CONFIG_FILE_NAME);
                    // copy current version prior to save
                    if ( this.BackupOnSave )
                    {
                        // The backup is taken before the write. Its flag is marked not complete
                        // first, then set to the copy result, so an interrupted copy leaves a
                        // backup that Load will not trust. On the first save no primary exists,
                        // the copy fails, and the flag stays not complete.
                        _SetFileWriteCompleteFlag(CONFIG_FILE_NAME + CONFIG_FILE_BACKUP_SUFFIX, _GetFolderName(), false);
                        _SetFileWriteCompleteFlag(CONFIG_FILE_NAME + CONFIG_FILE_BACKUP_SUFFIX, _GetFolderName(), CopyFile(config_file, (config_file + CONFIG_FILE_BACKUP_SUFFIX), true));
                    }

                    // Set complete flag to false
                    _SetFileWriteCompleteFlag(CONFIG_FILE_NAME, _GetFolderName(), false);
                    // Save the hashtable - overwrite
                    return_value = serializer.ToDisk(config_file, this._settings, true);
                    // Persist any error message from serialization
                    if ( !String.IsNullOrWhiteSpace(serializer.ErrorMessage) ) this.ErrorMessage = "Method Save : " + serializer.ErrorMessage;
                    // Write the file complete flag
                    _SetFileWriteCompleteFlag(CONFIG_FILE_NAME, _GetFolderName(), return_value);
                    // copy the backup immediately after to minimise chance of corruption
                    if ( this.BackupOnSave & return_value )
                    {
                        // This second copy makes the backup match the new primary. It is skipped
                        // when the write failed, so the backup keeps the last good file.
                        _SetFileWriteCompleteFlag(CONFIG_FILE_NAME + CONFIG_FILE_BACKUP_SUFFIX, _GetFolderName(), false);
                        _SetFileWriteCompleteFlag(CONFIG_FILE_NAME + CONFIG_FILE_BACKUP_SUFFIX, _GetFolderName(), CopyFile(config_file, (config_file + CONFIG_FILE_BACKUP_SUFFIX), true));
                    }
                    // Release the file lock
                    _ReleaseFileLock(mutex, "Save");
                }
            }
            // False when ApplicationName is empty; nothing is written then.
            return return_value;
        }
        /// <summary>
        /// Function to delete a configuration file if it exists
        /// </summary>
        public void DeleteFile()
        {
            // Local save folder name
            string config_file = this._GetFolderName();
            // Current file
            string config_file_filename = System.IO.Path.Combine(config_file, CONFIG_FILE_NAME);
            // Backup file
            string config_file_backup_filename = config_file_filename + CONFIG_FILE_BACKUP_SUFFIX;
            // Flag files to delete
            string config_file_filename_flag = System.IO.Path.Combine(config_file, CONFIG_FILE_NAME + CONFIG_FILE_SUFFIX_WRITECOMEPLETEFLAG);
            // Flag file for backup
            string config_file_backup_filename_flag = System.IO.Path.Combine(config_file, CONFIG_FILE_NAME + CONFIG_FILE_BACKUP_SUFFIX + CONFIG_FILE_SUFFIX_WRITECOMEPLETEFLAG);
            // Attempt to delete if exists
            try
            {
                // An exception from any delete stops the remaining deletes and is swallowed.
                System.IO.File.Delete(config_file_filename);
                System.IO.File.Delete(config_file_backup_filename);
                System.IO.File.Delete(config_file_filename_flag);
                System.IO.File.Delete(config_file_backup_filename_flag);
            }
            catch ( Exception )
            {
                // Do nothing
            }
        }
        /// <summary>
        /// Write a write operation success register
        /// </summary>
        /// <param name="applkication_name"></param>
        /// <param name="folder"></param>
        /// <param name="complete"></param>
        /// <returns></returns>
        private bool _SetFileWriteCompleteFlag(string applkication_name, string folder, bool complete)
        {
            Serialize serializer = new Serialize();
            ValriRen.Utilities.File.TextFile file_handler = new ValriRen.Utilities.File.TextFile();
            // Despite the parameter name, the first argument is a file name. For example,
            // "ConfigurationStorage.csf" gives "ConfigurationStorage.csf[writecomplete].txt",
            // which holds "#COMPLETE#" or "#NOTCOMPLETE#".
            return file_handler.WriteAll(System.IO.Path.Combine(folder, applkication_name + CONFIG_FILE_SUFFIX_WRITECOMEPLETEFLAG), complete ? "#COMPLETE#" : "#NOTCOMPLETE#");
        }
        /// <summary>
        /// Read a write operation success register.
        /// If the operation was successful save the file
        /// If the operation was successful and a backup is required, save the backup
        /// That means that the config file or backup file should always contain (or be copies 
        /// of a file that contained) a valid configuration
        /// </summary>
        /// <param name="application_name"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool _GetFileWriteCompleteFlag(string application_name, string folder)
        {
            bool return_value = false;
            // serializer
            Serialize serializer = new Serialize();
            ValriRen.Utilities.File.TextFile file_handler = new ValriRen.Utilities.File.TextFile();
            string tempstring = string.Empty;
            if ( file_handler.ReadAll(System.IO.Path.Combine(folder, application_name + CONFIG_FILE_SUFFIX_WRITECOMEPLETEFLAG), out tempstring) )
            {
                // "#NOTCOMPLETE#" does not contain "#COMPLETE#", because the text before COMPLETE
                // is T and not #, so a plain substring test tells them apart. A missing or
                // unreadable flag file counts as an interrupted write.
                if ( !string.IsNullOrWhiteSpace(tempstring) ) return_value = tempstring.Contains("#COMPLETE#");
                // Set on every successful flag read, so the callback gets this diagnostic on each
                // load, not only on failure.
                this.ErrorMessage = "FileWriteCompleteFlag : " + return_value.ToString();
            }
            return return_value;
        }



        /// <summary>
        /// Never throws. It returns false and records a message when the source is missing or the
        /// copy fails.
        /// </summary>
        public bool CopyFile(string source, string destination, bool overwrite)
        {
            bool return_value = false;
            try
            {
                if ( System.IO.File.Exists(source) )
                {
                    System.IO.File.Copy(source, destination, overwrite);
                    return_value = true;
                }
                else
                {
                    this.ErrorMessage = "Method CopyFile : CopyFile failed, source not found, " + source;
                }
            }
            catch ( Exception e )
            {
                this.ErrorMessage = "Method CopyFile : " + source + ", " + e.Message;
            }
            return return_value;
        }
        #endregion

        #region UTILITY
        /// <summary>
        /// Private method to get the common folder
        /// </summary>
        /// <returns></returns>
        private string _GetFolderName()
        {
            // A custom folder replaces both base folders. AllUsers then picks the common one. For
            // example, AllUsers false and ApplicationName "App" give LocalApplicationData\App.
            // With UseApplicationNameAsSubFolder false, combining with an empty string leaves the
            // base folder unchanged.
            string local_user_folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string common_folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            if ( this._use_custom_folder && !String.IsNullOrEmpty(this._custome_folder_name) )
            {
                local_user_folder = this._custome_folder_name;
                common_folder = this._custome_folder_name;
            }
            // if ApplicationName is specified as a sub folder name, add to the path 
            string return_value = System.IO.Path.Combine(local_user_folder, (UseApplicationNameAsSubFolder ? this._ApplicationName : String.Empty));
            // update to common folder if the bool is set
            if ( AllUsers )
                return_value = System.IO.Path.Combine(common_folder, ( UseApplicationNameAsSubFolder ? this._ApplicationName : String.Empty ));

            return return_value;
        }
        /// <summary>
        /// Set the folder to capture the save file
        /// Call prior to load or 
        /// </summary>
        /// <param name="folder"></param>
        public void SetFolderName(string folder)
        {
            // The path is recomputed on every Load and Save, so call this before them. An empty
            // folder keeps the default locations.
            this._use_custom_folder = true;
            this._custome_folder_name = folder;

        }
        /// <summary>
        /// Method to get the folder name to which the ConfigurationStorage class writes
        /// </summary>
        /// <returns></returns>
        public string GetFolderName()
        {
            return this._GetFolderName();
        }
        #endregion
        #region INTERFACE COMPLIENT METHODS
        /// <summary>
        /// Function to read the values of all setting keys in memory
        /// <p><b>Usage</b></p>
        /// <p>string[] key_names = config.GetKeys();</p>       
        /// </summary>
        /// <returns>an array of key names</returns>
        public string[] GetKeys()
        {
            // the array to return
            string[] return_value = new string[] { };
            // Lock the syncronization object
            lock ( this )
            {
                // load ondemand
                if ( this._AutoSave )
                {
                    this.Load();
                }
                // Initialise if first use
                if ( this._settings == null ) this._settings = new Hashtable();
                // Get the keys
                return_value = new String[this._settings.Keys.Count];
                // A snapshot copy; later Set or Delete calls do not change the returned array.
                this._settings.Keys.CopyTo(return_value, 0);
            }
            return return_value;
        }
        #endregion


        #region LOAD AND SAVE
        /// <summary>
        /// Function to load the class instance with configuration data
        /// VALIDATE DISK DATA after load prior to assignment
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // Always use aturutomution
            using(Mutex mutex = new Mutex(false, this._ApplicationName))
            {
                // The mutex name is ApplicationName, so every process using the same name shares
                // the lock.
                _GetFileLock(mutex, "Load");
                // Replaces the whole in-memory table and clears pending sets and deletes, so
                // unsaved changes are discarded. With no ApplicationName the result is an empty
                // table.
                _settings = _Load(true);
                _ReleaseFileLock(mutex, "Load");
            }
            // returns true if the file load was successfull false otherwise
            return this._settings != null ? true : false;
        }

        private bool _GetFileLock(Mutex mutex, string calling_method)
        {
            try
            {
                // Waits at most 5000 ms. An AbandonedMutexException means the lock was acquired
                // after another holder exited without releasing it.
                if (mutex.WaitOne(5000)) return true;
                ErrorMessage = "Method " + calling_method + " : Mutex.WaitOne timed out aquiring lock";
                return false;
            }
            catch ( AbandonedMutexException am )
            {
                // the lock is held, but its last holder did not release it
                ErrorMessage = "Method " + calling_method + " : Mutex.WaitOne Error aquiring lock , " + am.Message;
            }
            return true;
        }

        private void _ReleaseFileLock(Mutex mutex, string calling_method)
        {
            try
            {
                // ReleaseMutex throws when this thread does not own the mutex, for example after
                // the wait timed out. The exception is caught and recorded.
                mutex.ReleaseMutex();
            }
            catch ( Exception e)
            {
                ErrorMessage = "Method "+ calling_method + " : ReleaseMutex error, failed to aquire a lock. " + e.Message;
            }
        }

        /// <summary>
        /// Private semi mutexed load function that returns a Hashtable for further processing.
        /// VALIDATE DISK DATA after load prior to assignment
        /// </summary>
        /// <returns></returns>
        private Hashtable _Load(bool clear_pending_transactions)
        {
            Hashtable return_value = new Hashtable();
            this._ErrorMessage = string.Empty;
            if ( !string.IsNullOrEmpty(_ApplicationName) )
            {
                // _LoadBeforeSave passes false so the pending lists survive until they are merged.
                if ( clear_pending_transactions )
                {
                    this._keys_to_delete.Clear();
                    this._settings_not_saved.Clear();
                }
                // Serialization provider
                Serialize serializer = new Serialize();
                // get the folder - default or overridden
                string folder_name = _GetFolderName();
                // set the filename with path
                folder_name = Path.Combine(folder_name, CONFIG_FILE_NAME);
                // test the files for last write status i.e. must not have been interupted
                if ( _GetFileWriteCompleteFlag(CONFIG_FILE_NAME, _GetFolderName()) )
                {
                    // check the local folder
                    return_value = (Hashtable)serializer.FromDisk(folder_name);
                    // Persist any error message from serialization
                    if ( !String.IsNullOrWhiteSpace(serializer.ErrorMessage) ) this.ErrorMessage = "Method Load : " + serializer.ErrorMessage;
                }
                else return_value = null;




                // Try to recover from the backup then load the main first so no data is lost
                if ( this.BackupOnSave && return_value == null && _GetFileWriteCompleteFlag(CONFIG_FILE_NAME + CONFIG_FILE_BACKUP_SUFFIX, _GetFolderName()) )
                {
                    // Reached only when BackupOnSave is set, the backup flag reads complete, and
                    // the primary either lacks a complete flag or read back as null.
                    ErrorMessage = "Failed to load configuration from primary file, trying backup";
                    // failed to load from primary so load from backup and copy back to primary
                    if ( System.IO.File.Exists(folder_name + CONFIG_FILE_BACKUP_SUFFIX) )
                    {
                        return_value = (Hashtable)serializer.FromDisk(folder_name + CONFIG_FILE_BACKUP_SUFFIX);
                        // Persist any error message from serialization
                        if ( !String.IsNullOrWhiteSpace(serializer.ErrorMessage) ) this.ErrorMessage = "Method Load : " + serializer.ErrorMessage;
                        // If the configuration loaded from the backup is successfull
                        if ( return_value != null )
                        {
                            ErrorMessage = "Configuration successfully loaded from backup, copying backup to primary.";
                            // Set the file complete and reset the file complete flag to true
                            _SetFileWriteCompleteFlag(CONFIG_FILE_NAME, _GetFolderName(), false);
                            // The primary flag is marked not complete before restoring from the
                            // backup, so an interrupted copy is not trusted on the next load.
                            _SetFileWriteCompleteFlag(CONFIG_FILE_NAME, _GetFolderName(), CopyFile(folder_name + CONFIG_FILE_BACKUP_SUFFIX, folder_name, true));
                        }
                        else
                            ErrorMessage = "Failed to load configuration from backup, " + folder_name + CONFIG_FILE_BACKUP_SUFFIX;
                    }
                    else
                        ErrorMessage = "Backup configuration file not found, " + folder_name + CONFIG_FILE_BACKUP_SUFFIX;
                }
                else
                {
                    // Still return null is no file available - allow for backward compatibility
                    if ( return_value == null )
                    {
                        // Taken whenever the backup branch is not. The primary is read regardless
                        // of its flag, so files written without flag files still load. A null
                        // result passes through the cast.
                        ErrorMessage = "Legacy configuration file, re-attempting load from primary";
                        // check the local folder
                        return_value = (Hashtable)serializer.FromDisk(folder_name);
                        // Persist any error message from serialization
                        if ( !String.IsNullOrWhiteSpace(serializer.ErrorMessage) ) this.ErrorMessage = "Method Load : " + serializer.ErrorMessage;
                    }
                }
            }
            // Null means nothing was loaded. Load then leaves _settings null, and the accessors
            // recreate an empty table on next use.
            return return_value;
        }
        /// <summary>
        /// Method used to load a hashtabble for pre save manipulation of the committed physical file
        /// </summary>
        private void _LoadBeforeSave()
        {
            // Load from disk
            Hashtable disk_copy = this._Load(false);
            // When the disk read fails, the pending lists are kept and the in-memory table is
            // saved as it is. Otherwise the merged disk copy becomes the running table, so keys
            // saved by other processes appear in memory after a save. Example: disk {a=1, c=3},
            // delete a and set b=5 here, result {b=5, c=3}.
            if ( disk_copy != null )
            {
                // remove keys that have not been removed during the clear configuration stage
                // delete entries as backgrpund processing
                foreach ( string key_name in this._keys_to_delete )
                {
                    if ( disk_copy.ContainsKey(key_name) ) disk_copy.Remove(key_name);
                }
                // Clear keys to clean for next operation
                this._keys_to_delete.Clear();
                // copy any not saved values from running copy to disk copy
                foreach (string key_name in _settings_not_saved.Keys)
                {
                    // Deletes are applied before the pending sets, so a key that is both deleted
                    // and pending ends up with the pending value.
                    disk_copy[key_name] = _settings_not_saved[key_name];
                }
                // Clear not saved settings for next round
                _settings_not_saved.Clear();
                // update the running copy to the disc copy + modifications
                _settings = disk_copy;
            }
            else
                ErrorMessage = "Method _LoadBeforeSave : Failed to load configutation";




        }
        #endregion
        #region DIAGNOSTICS
        /// <summary>
        /// Method to log the error message when the property is set and submit it to a call back
        /// defined in the container application
        /// </summary>
        /// <param name="message"></param>
        private void _LogErrorMessage(string message)
        {
            // Check for null delegate
            if (this.ErrorMessageLoggingCallBack != null)
            {
                // log the message - to be handled by the application logging properties
                this.ErrorMessageLoggingCallBack(
                    "ConfigurationStorage:" + this._ApplicationName,
                    message);
            }
        }
        #endregion
    }
}
