/*
 * Supplies three sample SiteDataItem rows for the designer: names and hosts numbered 1 to 3,
 * machine types alternating by index parity, and video loss set on the first row.
 */
using System;
using System.Collections.ObjectModel;

namespace SiteManager
{
    class SiteDataItemDesignTimeData : ObservableCollection<SiteDataItem>
    {
        public SiteDataItemDesignTimeData()
        {
            int number_of_designs = 3;
            for (int i = 0; i < number_of_designs; i++)
            {
                var data = new SiteDataItem();
                data.Name = "Site Number " + (i + 1).ToString();
                data.Host = "Serial Number SGXXX" + (i + 1).ToString();

                long mod = 0;
                // Even indices 0 and 2 become NVR; odd index 1 becomes DVR.
                long div = Math.DivRem(i, 2, out mod);
                data.MachineType = (mod == 0) ? RemoteMachineInformation.MachineCheckType.NVR : RemoteMachineInformation.MachineCheckType.DVR;

                this.Add(data);
            }

            // Set after MachineType, so the blue from VideoLoss replaces the green that the type
            // assigned.
            this[0].VideoLoss = true;
        }
    }
}
