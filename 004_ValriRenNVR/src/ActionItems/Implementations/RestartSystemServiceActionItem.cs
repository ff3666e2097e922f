/*
 * Defines an action item that restarts one of a fixed set of system parts, chosen in a property
 * grid. The nested items source supplies the four choices, and the settings default to the first
 * of them. After the dialog is confirmed, the title is rebuilt from the chosen name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace ValriRen.NVR.ActionItems.Implementations
{
    [Serializable, DataContract]
    public class RestartSystemServiceActionItem : ActionItem
    {
        [Serializable, DataContract]
        public class RestartSystemServiceActionItemSettings : ApplicationConfigurationObject
        {
            /// <summary>
            /// The chosen text itself is stored in ServiceName, so renaming an entry here changes
            /// the value saved in new settings.
            /// </summary>
            public class ServicesItemsSource : IItemsSource
            {
                public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
                {
                    Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection items = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
                    items.Add("Capturing");
                    items.Add("Software");
                    items.Add("Machine");
                    items.Add("Remote Connections");                
                    return items;
                }
            }

            public RestartSystemServiceActionItemSettings()
            {
                // Matches the first entry of ServicesItemsSource.
                ServiceName = "Capturing";
            }

            [DataMember, DisplayName("Select A Service To Restart"), Description("Select A Service To Restart."), ItemsSource(typeof(ServicesItemsSource))]
            public string ServiceName { get; set; }       
        }

        public RestartSystemServiceActionItem()
        {
            this.Name = "Restart System Service";
            this.HasConfigutationDialog = true;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            bool ret = this.ShowConfigurationDialog<RestartSystemServiceActionItemSettings>(owner, this);
            if (ret)
            {
                RestartSystemServiceActionItemSettings setting = this.GetSettings<RestartSystemServiceActionItemSettings>(this);
                if (setting != null)
                {
                    // For "Machine" the title becomes "Restart Machine".
                    this.Title = "Restart " + setting.ServiceName;
                }
            }
            return ret;
        }
    }
}
