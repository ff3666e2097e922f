/*
 * ActionItem is the base for configurable actions: it carries an ID, display text and a property
 * bag called State, and keeps each item's settings in State under the key "settings" as a byte
 * array produced by the binary serializer. DoAction puts the item's ID into the bag it is given
 * and queues DoActionCallback on the thread pool with that bag. ShowConfigurationDialog<T> reads
 * or seeds the stored settings, edits them in a property-grid window and writes them back only on
 * a confirmed dialog. SetSettings and GetSettings read and write the same key. The callback,
 * settings accessor and logger are marked non-serialized, so serialization does not carry them.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using ValriRen.NVR.ActionItems.Implementations;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.XML;
using Binary = ValriRen.Utilities.XML.Binary;
using ValriRen.Utilities.XML.Binary;

namespace ValriRen.NVR.ActionItems
{
    [Serializable]
    [DataContract]
    public class ActionItem
    {
        private BasicPropertyBag _State = new BasicPropertyBag();

        [NonSerialized]
        public Action<object> DoActionCallback;

        [NonSerialized]
        public IActionItemServerSettingsAccessor ServerSettingAccessor;

        [NonSerialized]
        public ILogMessaging ActionLogging;

        /// <summary>
        /// State is the data member that carries the settings bytes; its setter accepts null, which
        /// is why the settings helpers check for null before use.
        /// </summary>
        [DataMember]
        public BasicPropertyBag State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;
            }
        }

        /// <summary>
        /// Each new item gets a fresh GUID and a no-op logger shim, so logging calls have a target
        /// before a real logger is assigned.
        /// </summary>
        public ActionItem()
        {
            ID = Guid.NewGuid().ToString();
            ActionLogging = new ActionItemLoggingShim();
        }
        
        [DataMember]
		public string ID { get; set; }

        /// <summary>
        /// Name has no DataMember attribute, so it is not part of the data contract; the factories
        /// use it as the lookup key in Create.
        /// </summary>
        public string Name { get; set; }
		

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool HasConfigutationDialog { get; set; }

        /// <summary>
        /// The state must be a BasicPropertyBag, or the cast throws. The ID is written under "id"
        /// before queuing, so the callback can tell which item fired; DoActionCallback must be
        /// assigned first, and DoAction returns before the callback runs.
        /// </summary>
        public virtual void DoAction(object state)
        {
            // Save a copy of the Action ID on this state.
            
            ((BasicPropertyBag)state).Set("id", ID);

            // To address default title, if it's missing some how.
            if (string.IsNullOrEmpty(Title))
                Title = "Title Not Set";
            
            // in new thread(or from thread pool) call the action callback with the fully read up state.
            ThreadPool.QueueUserWorkItem(DoActionCallback.Invoke, state);
        }

        /// <summary>
        /// The base item has no dialog and reports that nothing changed.
        /// </summary>
        public virtual bool ShowConfigurationDialog(System.Windows.Window owner)
        {
            // Default always returns false.
            return false;            
        }

        protected bool ShowConfigurationDialog<T>(Window owner, ActionItem item) where T : ApplicationConfigurationObject, new()
        {
            bool retval = false;
            String key = "settings";

            T settings = new T();
            Binary.Serialize serializer = new Binary.Serialize();

            if (item.State == null) item.State = new BasicPropertyBag();

            byte[] data = new byte[0];

            // Retrieve the previously stored settings or add them now.

            data = item.State.Get<byte[]>(key, new byte[0]);
            // An empty array means nothing is stored yet, so the defaults from new T() are saved
            // at once; the key then exists even if the dialog is cancelled.
            if(data.Length != 0)
                settings = (T)serializer.FromArray(data);
            else
            {
                item.State.Set(key, serializer.ToArray(settings));
            }


            // Open configuration of these previousl stored/or newly created settings.
            WindowPropertyGrid cfgdlg = new WindowPropertyGrid();
            cfgdlg.ShowSearchBox = false;
            cfgdlg.ApplicationSettings = settings;
            cfgdlg.Owner = owner;
            cfgdlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Only an explicit true result saves; on cancel the previously stored bytes stay as
            // they were.
            if (cfgdlg.ShowDialog().Value == true)
            {
                data = serializer.ToArray((T)cfgdlg.ApplicationSettings);

                item.State.Set(key, data);

                retval = true;
            }
            
            return retval;
        }

        /// <summary>
        /// When State is null the settings are silently not stored.
        /// </summary>
        protected void SetSettings<T>(ActionItem item, T data) where T : ApplicationConfigurationObject, new()
        {
            Binary.Serialize serializer = new Binary.Serialize();

            if(item.State != null)
            { 
                // Save the given settings.
                byte[] setting = serializer.ToArray(data);
                item.State.Set("settings", setting);
            }            
        }

        /// <summary>
        /// When the key is missing or holds an empty array, a default new T() is returned rather
        /// than an error.
        /// </summary>
        protected T GetSettings<T>(ActionItem item) where T : ApplicationConfigurationObject, new()
        {
            String key = "settings";
            T settings = new T();

            // Use the serializer tool to convert the array into the expected object type.
            if (item.State != null && item.State.Exists(key))
            {
                Binary.Serialize serializer = new Binary.Serialize();
                byte[] data = item.State.Get<byte[]>(key, new byte[0]);
                if(data.Length != 0)
                    settings = (T)serializer.FromArray(data);
            }

            return settings;
        }

        /// <summary>
        /// Empty hook that subclasses can override for cleanup when an item is removed.
        /// </summary>
        public virtual void OnDelete()
        {
        }
    }
}
