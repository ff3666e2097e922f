using System;
using System.Drawing;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Options to choose from for a colour: the names of the known colours, which Color.FromName
    /// reads back.
    /// </summary>
    public class ColoursItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection list = new ItemCollection();
            foreach (KnownColor known_colour in Enum.GetValues(typeof(KnownColor)))
            {
                if (!Color.FromKnownColor(known_colour).IsSystemColor)
                    list.Add(known_colour.ToString());
            }
            return list;
        }
    }
}
