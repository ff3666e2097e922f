// Stand-in for the Extended WPF Toolkit's PropertyGrid: lists the browsable properties of SelectedObject
// as name/value rows and writes edits back; only the members the suite uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyItemEventArgs : RoutedEventArgs
    {
        public PropertyItemEventArgs(PropertyItem item)
        {
            PropertyItem = item;
        }

        public PropertyItem PropertyItem { get; private set; }
    }

    /// <summary>
    /// One row of the grid: the property's name and its editor. Value reads and writes the property of the object.
    /// </summary>
    public class PropertyItem : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PropertyItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _OnValueChanged));

        private readonly PropertyDescriptor _descriptor;
        private readonly object _instance;
        private readonly TextBlock _name = new TextBlock();
        private string _description;

        public PropertyItem(object instance, PropertyDescriptor descriptor)
        {
            _instance = instance;
            _descriptor = descriptor;
            DisplayName = descriptor.DisplayName;
            Description = descriptor.Description;
            Value = descriptor.GetValue(instance);
        }

        public string DisplayName
        {
            get { return _name.Text; }
            set { _name.Text = value; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                ToolTip = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Builds the row: the name on the left, the editor the property asks for on the right.
        /// </summary>
        internal void BuildRow()
        {
            Grid row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            FrameworkElement editor = _CreateEditor();
            Grid.SetColumn(editor, 1);
            row.Children.Add(_name);
            row.Children.Add(editor);
            Content = row;
        }

        private FrameworkElement _CreateEditor()
        {
            EditorAttribute editor_attribute = _descriptor.Attributes.OfType<EditorAttribute>().FirstOrDefault();
            if (editor_attribute != null)
            {
                Type editor_type = Type.GetType(editor_attribute.EditorTypeName);
                ITypeEditor type_editor = editor_type == null ? null : Activator.CreateInstance(editor_type) as ITypeEditor;
                if (type_editor != null)
                    return type_editor.ResolveEditor(this);
            }

            Binding binding = new Binding("Value") { Source = this, Mode = _descriptor.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            ItemsSourceAttribute items_source = _descriptor.Attributes.OfType<ItemsSourceAttribute>().FirstOrDefault();
            if (items_source != null)
            {
                ComboBox combo = new ComboBox { IsEnabled = !_descriptor.IsReadOnly, DisplayMemberPath = "DisplayName", SelectedValuePath = "Value" };
                combo.ItemsSource = ((IItemsSource)Activator.CreateInstance(items_source.Type)).GetValues();
                combo.SetBinding(Selector.SelectedValueProperty, binding);
                return combo;
            }
            if (_descriptor.PropertyType == typeof(bool))
            {
                CheckBox check = new CheckBox { IsEnabled = !_descriptor.IsReadOnly };
                check.SetBinding(CheckBox.IsCheckedProperty, binding);
                return check;
            }
            if (_descriptor.PropertyType.IsEnum)
            {
                ComboBox combo = new ComboBox { IsEnabled = !_descriptor.IsReadOnly, ItemsSource = Enum.GetValues(_descriptor.PropertyType) };
                combo.SetBinding(Selector.SelectedItemProperty, binding);
                return combo;
            }
            TextBox text = new TextBox { IsReadOnly = _descriptor.IsReadOnly };
            binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            text.SetBinding(TextBox.TextProperty, binding);
            return text;
        }

        /// <summary>
        /// Writes an edited value back to the object, converting text to the property's type.
        /// </summary>
        private static void _OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyItem item = (PropertyItem)d;
            if (item._descriptor == null || item._descriptor.IsReadOnly)
                return;
            object value = e.NewValue;
            if (value != null && !item._descriptor.PropertyType.IsInstanceOfType(value))
            {
                try
                {
                    value = item._descriptor.Converter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value);
                }
                catch (Exception)
                {
                    item.Value = item._descriptor.GetValue(item._instance);
                    return;
                }
            }
            if (!Equals(value, item._descriptor.GetValue(item._instance)))
                item._descriptor.SetValue(item._instance, value);
        }
    }

    /// <summary>
    /// Shows the browsable properties of SelectedObject, one PropertyItem a row, sorted by display name.
    /// </summary>
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
            new FrameworkPropertyMetadata(null, (d, e) => ((PropertyGrid)d)._Rebuild()));

        private readonly List<PropertyItem> _properties = new List<PropertyItem>();
        private readonly TextBox _search_box = new TextBox();
        private readonly StackPanel _rows = new StackPanel();

        public PropertyGrid()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_search_box, Dock.Top);
            _search_box.TextChanged += (sender, e) => _Filter();
            panel.Children.Add(_search_box);
            panel.Children.Add(new ScrollViewer { Content = _rows });
            Content = panel;
        }

        /// <summary>
        /// A plain CLR event in this stub, raised once for each row before it is built, whereas the
        /// toolkit exposes PreparePropertyItem as a routed event.
        /// </summary>
        public event EventHandler<PropertyItemEventArgs> PreparePropertyItem;

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public IList Properties
        {
            get { return _properties; }
        }

        public bool ShowSearchBox
        {
            get { return _search_box.Visibility == Visibility.Visible; }
            set { _search_box.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void _Rebuild()
        {
            _properties.Clear();
            _rows.Children.Clear();
            object selected = SelectedObject;
            if (selected == null)
                return;
            // Rows are sorted by display name alone, unlike the toolkit's grid, which groups
            // properties by category by default (IsCategorized is true there).
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(selected).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable).OrderBy(p => p.DisplayName))
            {
                PropertyItem item = new PropertyItem(selected, descriptor);
                EventHandler<PropertyItemEventArgs> prepare = PreparePropertyItem;
                if (prepare != null)
                    prepare(this, new PropertyItemEventArgs(item));
                item.BuildRow();
                _properties.Add(item);
                _rows.Children.Add(item);
            }
        }

        private void _Filter()
        {
            // Rows whose names don't match the search text are only disabled here and stay in the
            // list, unlike the toolkit's PropertyGrid, whose search box filters the non-matching
            // properties out of view.
            string text = _search_box.Text;
            foreach (PropertyItem item in _properties)
                item.IsEnabled = string.IsNullOrEmpty(text) || item.DisplayName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
