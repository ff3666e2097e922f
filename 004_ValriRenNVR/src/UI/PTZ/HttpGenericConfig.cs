/*
 * Holds the per-device settings for driving a PTZ camera through plain HTTP commands, as public
 * properties shown and edited in a property grid and serialized as a data contract. Login
 * credentials, one command string per movement, lens or speed action, and integer speed limits sit
 * side by side, with no logic here tying them together. The nested SpeedItemsSource supplies the
 * list of values offered for the minimum and maximum speed.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using ValriRen.NVR.UI.PTZ;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// A data-contract serializer writes only members marked DataMember, so any new property needs
    /// that attribute to be kept when the settings are saved and reloaded.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HttpGenericConfig : ApplicationConfigurationObject
    {
        /// <summary>
        /// The numeric prefixes in Category and DisplayName make alphabetical sorting in the grid
        /// put Login Information first and Username before Password.
        /// </summary>
        [Category("1.Login Information")]
        [DisplayName("1.Username")]
        [Description("The user (if any) setup in the PTZ device to use PTZ functions.")]
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        /// This is kept as a plain string like every other member, and as a DataMember it is
        /// written out with the rest of the settings.
        /// </summary>
        [Category("1.Login Information")]
        [DisplayName("2.Password")]
        [Description("The password (if any) setup in the PTZ device to use PTZ functions.")]
        [DataMember]
        public string Password { get; set; }
        

        /// <summary>
        /// Each directional property holds the raw command text for one direction, and nothing in
        /// this class validates or builds that text.
        /// </summary>
        [Category("2.Directional Control")]
        [DisplayName("PAN Left")]
        [Description("The HTTP command to pan left")]
        [DataMember]
        public string PANLeft { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("PAN Right")]
        [Description("The HTTP command to pan right")]
        [DataMember]
        public string PANRight { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("PAN Up")]
        [Description("The HTTP command to pan up")]
        [DataMember]
        public string PANUp { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("PAN Down")]
        [Description("The HTTP command to pan down")]
        [DataMember]
        public string PANDown { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("PAN LeftUp")]
        [Description("The HTTP command to pan left up")]
        [DataMember]
        public string PANLeftUp { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("PAN RightUp")]
        [Description("The HTTP command to pan right up")]
        [DataMember]
        public string PANRightUp { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("PAN Left Down")]
        [Description("The HTTP command to pan left down")]
        [DataMember]
        public string PANLeftDown { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("PAN Right Down")]
        [Description("The HTTP command to pan right down")]
        [DataMember]
        public string PANRightDown { get; set; }

        [Category("2.Directional Control")]
        [DisplayName("Move Stop")]
        [Description("The HTTP command to stop movement")]
        [DataMember]
        public string MoveStop { get; set; }

        [Category("3.Lens Control")]
        [DisplayName("Zoom In")]
        [Description("The HTTP command to zoom in")]
        [DataMember]
        public string ZoomIn { get; set; }

        [Category("3.Lens Control")]
        [DisplayName("Zoom Out")]
        [Description("The HTTP command to zoom out.")]
        [DataMember]
        public string ZoomOut { get; set; }

        [Category("3.Lens Control")]
        [DisplayName("Focus In")]
        [Description("The HTTP command to focus in")]
        [DataMember]
        public string FocusIn { get; set; }

        [Category("3.Lens Control")]
        [DisplayName("Focus Out")]
        [Description("The HTTP command to focus out.")]
        [DataMember]
        public string FocusOut { get; set; }

        /// <summary>
        /// The speed command is stored as text, apart from the numeric range below, and no code
        /// here puts a speed value into it.
        /// </summary>
        [Category("4.Speed Control")]
        [DisplayName("Set Speed")]
        [Description("The HTTP command to set the movement speed.")]
        [DataMember]
        public string SetSpeed { get; set; }

        /// <summary>
        /// The grid offers the values 1 to 999 from SpeedItemsSource. The rule in the description
        /// is not checked in this class, so any pair of minimum and maximum values can be stored.
        /// </summary>
        [Category("4.Speed Control")]
        [DisplayName("Minimum Speed")]
        [Description("The minimum value speed can be set to.Must be less than the maximum value, otherwise a default of minimum = 1 and maximum = 100 will be used.")]
        [ItemsSource(typeof(SpeedItemsSource))]
        [DataMember]
        public int MinimumSpeed { get; set; }

        [Category("4.Speed Control")]
        [DisplayName("Maximum Speed")]
        [Description("The maximum value speed can be set to. Must be greater than the minimum value, otherwise a default of minimum = 1 and maximum = 100 will be used.")]
        [ItemsSource(typeof(SpeedItemsSource))]
        [DataMember]
        public int MaximumSpeed { get; set; }

        /// <summary>
        /// This property has no ItemsSource attribute, so it is edited as a plain integer and is
        /// not limited to the 1 to 999 list offered for the speed range.
        /// </summary>
        [Category("4.Speed Control")]
        [DisplayName("Default Speed")]
        [Description("The default value speed is set to when interfece loads. Must be between the maximum value and the minimum value specified, otherwise it will be ignored and the minimum value will be used.")]
        [DataMember]
        public int DefaultSpeed { get; set; }


        /// <summary>
        /// Implements the Xceed IItemsSource contract, so the property grid can ask for the allowed
        /// values when it builds the drop-down for a property marked with this type.
        /// </summary>
        public class SpeedItemsSource : IItemsSource

        {
            public ItemCollection GetValues()
            {
                ItemCollection list = new ItemCollection();
                // The lower bound of 1 is included and 1000 is excluded, which gives 999 entries
                // from 1 to 999. A new list is built on every call.
                for (int i = 1; i < 1000; i++)
                {
                    list.Add(i);
                }
                return list;
            }
        }
    }
}
