/*
 * Defines an action item that switches the screen to a chosen split layout. The layout is picked
 * in a property grid from ScreenSplitItemsSource and stored as a string. After the user confirms
 * the dialog, the item's title is rebuilt from the saved setting.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using AlraNia;

namespace ValriRen.NVR.ActionItems.Implementations
{
    [Serializable, DataContract]
    public class ChangeScreenSplitActionItem : ActionItem
    {
        [Serializable, DataContract]
        public class ChangeScreenSplitActionItemSettings : ApplicationConfigurationObject
        {
            public ChangeScreenSplitActionItemSettings()
            {
                // A new settings object starts at "16" until the user picks another entry.
                ScreenSplit = "16";
            }

            [DataMember, DisplayName("Screen Split"), Description("The screen split to use"), ItemsSource(typeof(ScreenSplitItemsSource))]
            public string ScreenSplit { get; set; }       
        }

        public ChangeScreenSplitActionItem()
        {
            this.Name = "Change Screen Split";
            this.HasConfigutationDialog = true;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            bool ret = this.ShowConfigurationDialog<ChangeScreenSplitActionItemSettings>(owner, this);
            if (ret)
            {
                ChangeScreenSplitActionItemSettings setting = this.GetSettings<ChangeScreenSplitActionItemSettings>(this);
                if (setting != null)
                {
                    // For a split of "4" the title reads "Change Screen To 4 Split".
                    this.Title = "Change Screen To " + setting.ScreenSplit +" Split";
                }
            }
            return ret;
        }
    }
}
