/*
 * CameraConfigurationActionItem is an action whose settings choose cameras and up to four
 * property/value pairs. Before showing its dialog it loads device names and each property's
 * allowed values from the server settings accessor into two static dictionaries. The property-grid
 * editors nested in the settings class read those statics, because the grid creates the editors
 * with no reference to the item. After a confirmed dialog the stored settings are read back from
 * State and turned into the item's Title. The statics are shared by every instance and refreshed
 * each time any instance opens its dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;

using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace ValriRen.NVR.ActionItems.Implementations
{
    [Serializable]
    [DataContract]
    public class CameraConfigurationActionItem : ActionItem
    {
        /// <summary>
        /// Camera ID to name map for the camera editor; replaced wholesale on each dialog open when
        /// an accessor is present.
        /// </summary>
        public static Dictionary<int, string> CameraNamesData = new Dictionary<int, string>();
        
        /// <summary>
        /// Property name to allowed values; entries are added or overwritten here but never
        /// removed, so names loaded by an earlier open remain.
        /// </summary>
        public static Dictionary<string, List<string>> DeviceProperties = new Dictionary<string, List<string>>();

        public CameraConfigurationActionItem()          
        {
            Name = "Change Camera Setting";
            HasConfigutationDialog = true;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            bool outcome;

            // Without an accessor the statics keep whatever an earlier open loaded, or stay empty.
            if (ServerSettingAccessor != null)
            {
                // Load devices data for dialog.
                CameraNamesData = ServerSettingAccessor.GetDeviceInfo(false);

                // Load the device properties data for dialog.
                List<string> configuration_names = ServerSettingAccessor.GetDeviceProperties();
                foreach (var cfgname in configuration_names)
                {
                    DeviceProperties[cfgname] = ServerSettingAccessor.GetDevicePropertyValues(cfgname);
                }
            }

            outcome = ShowConfigurationDialog<CameraConfigurationActionItemSettings>(owner, this);

            if(outcome)
            {
                // The dialog stores serialized bytes, so the edited object is deserialized again
                // to build the title.
                CameraConfigurationActionItemSettings settings = GetSettings<CameraConfigurationActionItemSettings>(this);                
                if(settings != null)
                {
                    // Example: two cameras and Property1 of ["Brightness","50"] give "Change
                    // Configuration For 2 Camera(s), Brightness = 50"; one camera gives "1
                    // Camera", and zero gives "0 Camera(s)".
                    Title = "Change Configuration For " + settings.CameraID.Count + " Camera" + (settings.CameraID.Count == 1 ? "" : "(s)") + 
                        _ParseProperty(settings.Property1) + _ParseProperty(settings.Property2) + _ParseProperty(settings.Property3) + _ParseProperty(settings.Property4)
                        ;
                }
            }

            return outcome;
        }

        /// <summary>
        /// A slot counts only when it holds exactly two non-empty entries, a name then a value;
        /// anything else yields an empty string, so unset slots drop out of the title.
        /// </summary>
        private string _ParseProperty(List<string> property)
        {
            string retval = string.Empty;

            if (property != null && property.Count==2 && !string.IsNullOrEmpty(property[0]) && !string.IsNullOrEmpty(property[1]))
            {
                retval = ", " + property[0] + " = " + property[1];
            }

            return retval;
        }

        [Serializable]
        [DataContract]
        public class CameraConfigurationActionItemSettings : ApplicationConfigurationObject
        {
            /// <summary>
            /// The lists start empty, so the Count reads in the title work on a fresh settings
            /// object.
            /// </summary>
            public CameraConfigurationActionItemSettings()
            {
                CameraID = new List<int>();
                Property1 = new List<string>();
                Property2 = new List<string>();
                Property3 = new List<string>();
                Property4 = new List<string>();
            }

            [Category("1.Camera")]
            [DisplayName("Selections")]
            [Description("The selected camera(s) for which to change their properties.")]
            [Editor(typeof(CheckedComboBoxCameraListEditor), typeof(CheckedComboBoxCameraListEditor))]
            [DataMember]
            public List<int> CameraID { get; set; }


            /// <summary>
            /// Each property slot holds a [name, value] pair, the shape _ParseProperty expects.
            /// </summary>
            [Category("2.Configuration")]
            [DisplayName("A")]
            [Description("Select a configuration to change.")]
            [Editor(typeof(AssociatedComboBoxEditor), typeof(AssociatedComboBoxEditor))]
            [DataMember]
            public List<string> Property1 { get; set; }

            [Category("2.Configuration")]
            [DisplayName("B")]
            [Description("Select a configuration to change.")]
            [Editor(typeof(AssociatedComboBoxEditor), typeof(AssociatedComboBoxEditor))]
            [DataMember]
            public List<string> Property2 { get; set; }

            [Category("2.Configuration")]
            [DisplayName("C")]
            [Description("Select a configuration to change.")]
            [Editor(typeof(AssociatedComboBoxEditor), typeof(AssociatedComboBoxEditor))]
            [DataMember]
            public List<string> Property3 { get; set; }

            [Category("2.Configuration")]
            [DisplayName("D")]
            [Description("Select a configuration to change.")]
            [Editor(typeof(AssociatedComboBoxEditor), typeof(AssociatedComboBoxEditor))]
            [DataMember]
            public List<string> Property4 { get; set; }


            /// <summary>
            /// Hands the editor template two lookups: property names from the keys of
            /// DeviceProperties, and the values for a given name, with an unknown name giving an
            /// empty list.
            /// </summary>
            public class AssociatedComboBoxEditor : ITypeEditor
            {
                public FrameworkElement ResolveEditor(PropertyItem propertyItem)
                {
                    AssociatedComboBoxEditorTemplate template = new AssociatedComboBoxEditorTemplate(_GetDeviceProperties, _GetDevicePropertyValues);
                    return template.ResolveEditor(propertyItem);
                }

                private List<string> _GetDeviceProperties()
                {
                    return CameraConfigurationActionItem.DeviceProperties.Keys.ToList();
                }

                private List<string> _GetDevicePropertyValues(string property_name)
                {
                    List<string> retval = new List<string>();

                    if (CameraConfigurationActionItem.DeviceProperties.ContainsKey(property_name))
                        retval = CameraConfigurationActionItem.DeviceProperties[property_name];

                    return retval;
                }
            }


            /// <summary>
            /// The all_camera_option flag is ignored; the editor always gets the static map loaded
            /// before the dialog opened.
            /// </summary>
            public class CheckedComboBoxCameraListEditor : ITypeEditor
            {
                public FrameworkElement ResolveEditor(PropertyItem propertyItem)
                {
                    CheckedComboBoxCameraListEditorTemplate template = new CheckedComboBoxCameraListEditorTemplate(GetCameraData);
                    return template.ResolveEditor(propertyItem);
                }

                private Dictionary<int, string> GetCameraData(bool all_camera_option)
                {
                    return CameraConfigurationActionItem.CameraNamesData;
                }
            }
        }
    }
}
