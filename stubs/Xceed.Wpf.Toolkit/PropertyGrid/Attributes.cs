// Stand-in for the Extended WPF Toolkit's PropertyGrid attributes: the choice list a property offers.
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    /// <summary>
    /// One choice of a list: the value written to the property and the text shown for it.
    /// </summary>
    public class Item
    {
        public string DisplayName { get; set; }

        public object Value { get; set; }
    }

    public class ItemCollection : List<Item>
    {
        public void Add(object value)
        {
            Add(value, value == null ? string.Empty : value.ToString());
        }

        public void Add(object value, string displayName)
        {
            Add(new Item { Value = value, DisplayName = displayName });
        }
    }

    public interface IItemsSource
    {
        ItemCollection GetValues();
    }

    /// <summary>
    /// Names the IItemsSource whose values the grid offers as the choices of the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ItemsSourceAttribute : Attribute
    {
        public ItemsSourceAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }
}
