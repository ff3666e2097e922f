/*
 * Supplies the fixed choices the property grid offers for RS485 settings. Each source builds a new
 * ItemCollection on every GetValues call, holding camera addresses, COM port numbers, baud rates
 * or data bit counts in ascending order.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Pelco camera addresses 1 to 255.
    /// </summary>
    public class PTZCameraAddressItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection list = new ItemCollection();
            for (int i = 1; i <= 255; i++)
                list.Add(i);
            return list;
        }
    }

    /// <summary>
    /// COM port numbers 1 to 16, shown as "COMn" (the protocol opens "COM" + number).
    /// </summary>
    public class CommPortItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection list = new ItemCollection();
            // The stored value stays the number and only the shown name carries the prefix, so 3
            // appears as COM3.
            for (int i = 1; i <= 16; i++)
                list.Add(i, "COM" + i.ToString());
            return list;
        }
    }

    /// <summary>
    /// Seven rates from 2400 to 115200, each stored and shown as the plain number.
    /// </summary>
    public class BaudRateItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection list = new ItemCollection();
            foreach (int baud_rate in new int[] { 2400, 4800, 9600, 19200, 38400, 57600, 115200 })
                list.Add(baud_rate);
            return list;
        }
    }

    /// <summary>
    /// Data bits 5 to 8 are the only word lengths offered.
    /// </summary>
    public class DataBitsItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection list = new ItemCollection();
            for (int i = 5; i <= 8; i++)
                list.Add(i);
            return list;
        }
    }
}
