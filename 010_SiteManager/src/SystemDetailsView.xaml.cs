/*
 * Turns a hashtable of system details into rows for a WPF DataGrid. AddDetails converts each
 * string-keyed entry into a SystemDetailsDataItem held in an observable collection, and the grid
 * is bound to that collection once the window loads. Rows whose value was a string list also carry
 * a DetailsList, and GridDetailsTemplateSelector uses that to choose the row-details template.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using ValriRen.NVR;
using System.Collections;
 

namespace SiteManager
{
    /// <summary>
    /// Interaction logic for SystemDetailsView.xaml
    /// </summary>
    public partial class SystemDetailsView : Window
    {
        /// <summary>
        /// Shared by AddDetails and the grid; because the collection is observable, rows added
        /// after the Loaded binding still appear.
        /// </summary>
        ObservableCollection<SystemDetailsDataItem> _data = new ObservableCollection<SystemDetailsDataItem>();
        public SystemDetailsView()
        {
            InitializeComponent();

            // Binding waits until Loaded, so AddDetails can be called before the window is shown.
            Loaded += new RoutedEventHandler(SystemDetailsView_Loaded);
        }

        public void AddDetails(System.Collections.Hashtable hashtable)
        {
            // Entries with non-string keys are skipped. Values that are neither a string nor a
            // List<String> still give a row, with only a name. Row order follows hashtable
            // enumeration, not insertion order.
            foreach (object key in hashtable.Keys)
            {
                if (key is String)
                {
                    SystemDetailsDataItem item = new SystemDetailsDataItem();
                    item.Name = (String)key;
                    if (hashtable[key] is String)
                    {
                        item.Details = (String)hashtable[key];
                    }
                    else if (hashtable[key] is List<String>)
                    {
                        // Placeholder text for the cell; the strings themselves go into
                        // DetailsList, one DetailsListItems per string, in list order.
                        item.Details = "Click To View...";
                        item.DetailsList = new List<DetailsListItems>();

                        List<String> items = (List<String>)hashtable[key];

                        for (int i = 0; i < items.Count; i++)
                        {
                            DetailsListItems sub_items = new DetailsListItems();
                            sub_items.Details = items[i];
                            item.DetailsList.Add(sub_items);
                        }
                    }

                    _data.Add(item);
                }
            }
        }

        void SystemDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridDetails.ItemsSource = _data;           
        }
    }

    public class GridDetailsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DetailListTemplate { get; set; }
        public DataTemplate DetailListTemplateEmpty { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            SystemDetailsDataItem _item = item as SystemDetailsDataItem;
            DataTemplate template = base.SelectTemplate(item, container);

            // Any non-null DetailsList, even an empty one, selects the list template; only rows
            // built from string values get the empty template.
            if (_item.DetailsList != null)
            {
                template = DetailListTemplate;
            }
            else
            {
                template = DetailListTemplateEmpty;
            }

            return template;

        }
    }
}
