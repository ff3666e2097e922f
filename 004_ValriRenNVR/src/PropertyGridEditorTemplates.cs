using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace ValriRen.NVR
{
    /// <summary>
    /// Property grid editor for a List&lt;int&gt; of camera ids: a drop-down of checked camera names.
    /// Each check or uncheck hands the grid a new list of the checked ids.
    /// </summary>
    public class CheckedComboBoxCameraListEditorTemplate
    {
        private Func<bool, Dictionary<int, string>> _get_cameras;

        /// <summary>
        /// get_cameras gives camera id to name; its argument asks for an "all cameras" choice too.
        /// </summary>
        public CheckedComboBoxCameraListEditorTemplate(Func<bool, Dictionary<int, string>> get_cameras)
        {
            _get_cameras = get_cameras;
        }

        public FrameworkElement ResolveEditor(PropertyItem property_item)
        {
            List<int> selected = property_item.Value as List<int> ?? new List<int>();
            Dictionary<int, string> cameras = _get_cameras(false);
            ComboBox combo = new ComboBox { IsEditable = true, IsReadOnly = true };
            List<CheckBox> boxes = new List<CheckBox>();
            Action show_checked = () => combo.Text = string.Join(", ", boxes.Where(b => b.IsChecked == true).Select(b => b.Content.ToString()));

            foreach (KeyValuePair<int, string> camera in cameras)
            {
                CheckBox box = new CheckBox { Content = camera.Value, Tag = camera.Key, IsChecked = selected.Contains(camera.Key) };
                RoutedEventHandler changed = (sender, e) =>
                {
                    property_item.Value = boxes.Where(b => b.IsChecked == true).Select(b => (int)b.Tag).ToList();
                    show_checked();
                };
                box.Checked += changed;
                box.Unchecked += changed;
                boxes.Add(box);
                combo.Items.Add(box);
            }
            // The items are only there to be checked: a picked row is let go again.
            combo.SelectionChanged += (sender, e) =>
            {
                if (combo.SelectedIndex != -1)
                    combo.SelectedIndex = -1;
                show_checked();
            };
            combo.Loaded += (sender, e) => show_checked();
            return combo;
        }
    }

    /// <summary>
    /// Property grid editor for a List&lt;string&gt; {name, value}: a combo of names and a combo of the
    /// values of the chosen name.
    /// </summary>
    public class AssociatedComboBoxEditorTemplate
    {
        private Func<List<string>> _get_names;
        private Func<string, List<string>> _get_values;

        public AssociatedComboBoxEditorTemplate(Func<List<string>> get_names, Func<string, List<string>> get_values)
        {
            _get_names = get_names;
            _get_values = get_values;
        }

        public FrameworkElement ResolveEditor(PropertyItem property_item)
        {
            List<string> current = property_item.Value as List<string> ?? new List<string>();
            ComboBox names = new ComboBox { ItemsSource = _get_names() };
            ComboBox values = new ComboBox();
            if (current.Count > 0)
            {
                names.SelectedItem = current[0];
                values.ItemsSource = _get_values(current[0]);
                if (current.Count > 1)
                    values.SelectedItem = current[1];
            }

            names.SelectionChanged += (sender, e) =>
            {
                string name = names.SelectedItem as string;
                values.ItemsSource = name == null ? new List<string>() : _get_values(name);
                values.SelectedIndex = -1;
                property_item.Value = new List<string> { name ?? string.Empty, string.Empty };
            };
            values.SelectionChanged += (sender, e) =>
            {
                if (values.SelectedItem != null)
                    property_item.Value = new List<string> { names.SelectedItem as string ?? string.Empty, (string)values.SelectedItem };
            };

            Grid editor = new Grid();
            editor.ColumnDefinitions.Add(new ColumnDefinition());
            editor.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(values, 1);
            editor.Children.Add(names);
            editor.Children.Add(values);
            return editor;
        }
    }
}
