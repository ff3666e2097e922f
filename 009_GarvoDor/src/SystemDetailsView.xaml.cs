/*
 * A window that shows key/value details in a data grid and lets the user edit notes. AddDetails
 * normalises the notes entries and turns each string-keyed entry into a row. The Notes button
 * opens WindowNotes on the notes and popup rows and writes confirmed changes back to those rows.
 * It also records them in ModifiedData for the caller to read after the window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace GarvoDor
{
    public partial class SystemDetailsView : Window
    {
        #region Method Variables
        /// <summary>
        /// Holds the caller's table, which AddDetails changes in place.
        /// </summary>
        private Hashtable _hashtable;
        /// <summary>
        /// Rows shown by the grid; bound on Loaded, and later additions still appear because the
        /// collection raises change notifications.
        /// </summary>
        private ObservableCollection<SystemDetailsDataItem> _data = new ObservableCollection<SystemDetailsDataItem>();
        private string key_notes = "notes";
        private string key_notespopup = "notespopup";
        #endregion Method Variables

        #region Properties
        /// <summary>
        /// Holds only values the user confirmed in the notes dialog, stored as "notes" and
        /// "notespopup".
        /// </summary>
        public Dictionary<string, string> ModifiedData { get; set; }
        #endregion Properties

        public SystemDetailsView()
        {
            InitializeComponent();
            ModifiedData = new Dictionary<string, string>();
            this.Loaded += new RoutedEventHandler(SystemDetailsView_Loaded);
        }

        #region Public Exposed Interface
        /// <summary>
        /// Steps run in order: add an empty "notes" entry when neither spelling exists, then move
        /// "Notes" onto "notes", replacing any existing value. Then default "notespopup" to "false"
        /// and build rows. Non-string keys are skipped, and values that are neither string nor
        /// List&lt;string&gt; give a row with no details. Rows follow Hashtable enumeration order
        /// and are appended on each call.
        /// </summary>
        public void AddDetails(Hashtable hashtable)
        {
            _hashtable = hashtable;

            if (!_hashtable.ContainsKey("Notes") && !_hashtable.ContainsKey(key_notes))
            {
                _hashtable[key_notes] = string.Empty;
            }

            if (_hashtable.ContainsKey("Notes"))
            {
                _hashtable[key_notes] = _hashtable["Notes"];
                _hashtable.Remove("Notes");
            }

            if (!_hashtable.ContainsKey(key_notespopup))
            {
                _hashtable[key_notespopup] = "false";
            }

            foreach (object key in hashtable.Keys)
            {
                if (key is string)
                {
                    SystemDetailsDataItem item = new SystemDetailsDataItem();
                    item.Name = (string)key;

                    if (hashtable[key] is string)
                    {
                        item.Details = (string)hashtable[key];
                    }
                    else if (hashtable[key] is List<string>)
                    {
                        item.Details = "Click To View...";
                        item.DetailsList = new List<DetailsListItems>();

                        List<string> values = (List<string>)hashtable[key];
                        for (int i = 0; i < values.Count; i++)
                        {
                            DetailsListItems list_item = new DetailsListItems();
                            list_item.Details = values[i];
                            item.DetailsList.Add(list_item);
                        }
                    }

                    _data.Add(item);
                }
            }
        }

        /// <summary>
        /// Copies into a new Hashtable, so the caller's dictionary is not changed by the notes
        /// normalisation.
        /// </summary>
        public void AddDetails(Dictionary<string, string> details)
        {
            Hashtable table = new Hashtable();
            foreach (KeyValuePair<string, string> pair in details)
            {
                table[pair.Key] = pair.Value;
            }

            AddDetails(table);
        }
        #endregion Public Exposed Interface

        #region Event Handlers
        private void SystemDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridDetails.ItemsSource = _data;
        }

        /// <summary>
        /// Both rows exist after AddDetails, which always adds "notes" and "notespopup"; First
        /// throws if AddDetails has not run.
        /// </summary>
        private void buttonNotes_Click(object sender, RoutedEventArgs e)
        {
            SystemDetailsDataItem notes_item = _data.First(s => s.Name == key_notes);
            SystemDetailsDataItem popup_item = _data.First(s => s.Name == key_notespopup);

            WindowNotes window = new WindowNotes();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // "N/A" is the placeholder written back below for empty notes, so it opens as an empty
            // text.
            window.Notes = (notes_item.Details == "N/A") ? string.Empty : notes_item.Details;

            if (popup_item != null)
            {
                window.PopupNotes = (popup_item.Details == "true");
            }

            if (window.ShowDialog().Value)
            {
                ModifiedData[key_notes] = window.Notes;
                // Stored in lower case to match the "true" and "false" strings used for the popup
                // row.
                ModifiedData[key_notespopup] = window.PopupNotes.ToString().ToLower();
                notes_item.Details = string.IsNullOrEmpty(window.Notes) ? "N/A" : window.Notes;
                popup_item.Details = window.PopupNotes ? "true" : "false";
            }
        }
        #endregion Event Handlers
    }
}
