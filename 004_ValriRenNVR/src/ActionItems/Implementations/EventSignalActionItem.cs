/*
 * Defines an action item that raises a named event signal. Its dialog reopens while the user
 * enters a new name already listed by GetEventSignalNames. The loop ends when the user cancels,
 * leaves the name empty or unchanged, or enters an unlisted name. An accepted new name is
 * serialized and saved through the server accessor under the item's name and ID. Cancelling
 * restores the settings read before the loop, and OnDelete removes the stored entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace ValriRen.NVR.ActionItems.Implementations
{
    [Serializable, DataContract]
    public class EventSignalActionItem : ActionItem 
    {
        [Serializable, DataContract]
        public class EventSignalActionItemSettings : ApplicationConfigurationObject
        {
            public EventSignalActionItemSettings()
            {          
            }

            [Category("General"), DataMember, DisplayName("Name"), Description("A unique name for this event. This is the name that the event watchers will wait for.")]
            public string EventName { get; set; }

            [Category("General"), DataMember, DisplayName("Keep Alive Seconds"), Description("The length of time in seconds to keep the signal alive. Only positive values are valid, 0 or less will be ignored and the keep alive will be set to forever.")]
            public int KeepAlive { get; set; }
        }

        public EventSignalActionItem()
        {
            this.Name = "Event Signal Set";
            this.HasConfigutationDialog = true;
        }

        /// <summary>
        /// Reads the byte blob under the default item name and the key "eventsignals" and decodes
        /// it as a list of byte arrays. Each non-empty array is decoded as one name; an empty blob
        /// yields an empty list.
        /// </summary>
        public List<string> GetEventSignalNames(IActionItemServerSettingsAccessor server_setting_accessor)
        {
            string data_key = "eventsignals";
            ValriRen.Utilities.XML.Binary.Serialize sz = new ValriRen.Utilities.XML.Binary.Serialize();

            List<string> names = new List<string>();
            // A fresh instance supplies the name, so the lookup key is the constructor default
            // "Event Signal Set" whatever this instance's Name holds.
            byte[] p = server_setting_accessor.GetData(new EventSignalActionItem().Name, data_key);
            if (p.Length > 0)
            {
                List<byte[]> arrays = (List<byte[]>)sz.FromArray(p);
                foreach (byte[] pp in arrays)
                {
                    if (pp.Length > 0)
                        names.Add((string)sz.FromArray(pp));
                }
            }

            return names;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            bool ret = false;

            EventSignalActionItemSettings st = this.GetSettings<EventSignalActionItemSettings>(this);
            string original_name = st.EventName;
            EventSignalActionItemSettings original_settings = st;
            // Fetched once, before the loop, so names saved while the dialog is open are not seen.
            List<string> names = this.GetEventSignalNames(this.ServerSettingAccessor);
            bool need_to_repeat = false;
            do
            {
                need_to_repeat = false;
                ret = this.ShowConfigurationDialog<EventSignalActionItemSettings>(owner, this);
                if (ret)
                {
                    st = this.GetSettings<EventSignalActionItemSettings>(this);
                    if (!String.IsNullOrEmpty(st.EventName) && original_name != st.EventName)
                    {
                        // Case is ignored: if "Door" is listed, entering "DOOR" reopens the
                        // dialog.
                        if (names.Contains(st.EventName, StringComparer.OrdinalIgnoreCase))
                        {
                            need_to_repeat = true; ;
                        }
                        else
                        {
                            ValriRen.Utilities.XML.Binary.Serialize sz = new ValriRen.Utilities.XML.Binary.Serialize();
                            this.ServerSettingAccessor.SetData(this.Name, this.ID, sz.ToArray(st.EventName));
                            this.Title = "Set Event Signal Named : " + st.EventName + " For A Duration Of " + st.KeepAlive.ToString() + " Seconds";
                        }
                    }
                }
            }
            while (need_to_repeat);
            // Only a cancel reaches this with ret false; a rejected duplicate keeps looping
            // instead.
            if (!ret)
                this.SetSettings(this, original_settings);
            return ret;
        }

        public override void OnDelete()
        {
            this.ServerSettingAccessor.RemoveData(this.Name, this.ID);
        }

    }
}
