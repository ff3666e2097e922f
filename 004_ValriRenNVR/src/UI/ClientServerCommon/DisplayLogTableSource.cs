/*
 * Turns key/value pairs into bindable rows, with the key as Category and the value as Information,
 * and raises PropertyChanged whenever either is set. A second class supplies three sample rows for
 * design-time binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class DisplayLogTableSource : System.ComponentModel.INotifyPropertyChanged
    {
        private string _Category;
        public string Category
        {
            get { return _Category; }
            set { _Category = value; NotifyPropertyChanged("Category"); }
        }
        private string _Information;
        public string Information
        {
            get { return _Information; }
            set { _Information = value; NotifyPropertyChanged("Information"); }
        }

        /// <summary>
        /// The setters raise PropertyChanged here, but no handler can be attached yet during
        /// construction.
        /// </summary>
        public DisplayLogTableSource(KeyValuePair<string,string> table_entry)
        {
            Category = table_entry.Key;
            Information = table_entry.Value;
        }

        /// <summary>
        /// Marks the event's backing field as not serialized, so subscribers are not serialized
        /// with the row.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

    }

    /// <summary>
    /// Design-time sample collection of three fixed key/value rows.
    /// </summary>
    public class DisplayLogTableSourceDesignTimeData : System.Collections.ObjectModel.ObservableCollection<DisplayLogTableSource>
    {
        public DisplayLogTableSourceDesignTimeData()
        {

            Add(new DisplayLogTableSource(new KeyValuePair<string,string>(
                 "buffer_count",
                 "24")));

            Add(new DisplayLogTableSource(new KeyValuePair<string, string>(
                 "display_count",
                 "234")));

            Add(new DisplayLogTableSource(new KeyValuePair<string, string>(
                 "windw_size",
                 "640x480")));
        }
    }
}
