/*
 * Defines an action item that makes a camera full screen, either a chosen camera or the one that
 * triggered the event. Opening the configuration dialog first reloads the shared camera-name table
 * from the server accessor. The property grid then lists those cameras through the nested items
 * source. After the user confirms, the title is rebuilt from the saved settings. The table is a
 * static field, so every instance and the items source see whichever copy was loaded last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace ValriRen.NVR.ActionItems.Implementations
{
    [Serializable, DataContract]
    public class CameraFullScreenActionItem : ActionItem
    {
        /// <summary>
        /// Shared by all instances. CameraNamesItemsSource reads it while the dialog is open, so it
        /// must be filled before the dialog is shown.
        /// </summary>
        public static Dictionary<int, string> CameraNamesData = new Dictionary<int, string>();

        public CameraFullScreenActionItem()
        {
            this.Name = "Camera Full Screen";
            this.HasConfigutationDialog = true;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            if (this.ServerSettingAccessor != null)
            {
                // Reloaded only when an accessor is set; otherwise the previous table, possibly
                // empty, stays in place.
                CameraNamesData = this.ServerSettingAccessor.GetDeviceInfo(false);
            }

            bool ret = this.ShowConfigurationDialog<CameraFullScreenActionItemSettings>(owner, this);
            if (ret)
            {
                CameraFullScreenActionItemSettings setting = this.GetSettings<CameraFullScreenActionItemSettings>(this);
                if (setting != null)
                {
                    if (!setting.EventCamera)
                    {
                        // Falls back to this text when the table is null or lacks the stored ID,
                        // for example a stored ID of 7 that the table does not contain.
                        string cameraname = "Name Unknown";
                        if (CameraNamesData != null)
                            if (CameraNamesData.ContainsKey(setting.CameraID))
                                cameraname = CameraNamesData[setting.CameraID];

                        this.Title = "Set Camera: " + cameraname + ", to fill screen";
                    }
                    else
                    {
                        this.Title = "Set Camera That Triggerd The Event To Full Screen";
                    }
                }
            }
            return ret;
        }

        [Serializable, DataContract]
        public class CameraFullScreenActionItemSettings : ApplicationConfigurationObject
        {
            public class CameraNamesItemsSource : IItemsSource
            {
                public ItemCollection GetValues()
                {
                    ItemCollection items = new ItemCollection();

                    foreach (KeyValuePair<int, string> item in CameraFullScreenActionItem.CameraNamesData)
                    {
                        items.Add(item.Key, item.Value);
                    }

                    return items;
                }
            }
            public CameraFullScreenActionItemSettings()
            {
                this.Duration = -1;
                this.EventCamera = false;
            }

            [DataMember, DisplayName("Set Event Camera"), Description("Set the camera that triggered the event full screen.")]
            public bool EventCamera { get; set; }

            [DataMember, DisplayName("Aother Camera"), Description("The camera to make full screen"), ItemsSource(typeof(CameraNamesItemsSource))]
            public int CameraID { get; set; }

            [DataMember, DisplayName("Duration"), Description("The length of time in seconds to keep the selected camera full screen. Negative value indicates an indefinate duration.")]
            public int Duration { get; set; }
        }
    }
}
