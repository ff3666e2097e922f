using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace ValriRen.NVR
{
    /// <summary>
    /// Base class for all *application options* window configurations served up by our Window
    /// generalized property grid class.  This is the base that all specific options windows
    /// are derived from.
    /// </summary>
	[Serializable]
	[DataContract]
    public class ApplicationConfigurationObject
    {
        /// <summary>
        /// The calling code sets this value to true if the configuration is being served over
        /// WCF to a remote client.
        /// </summary>
        [BrowsableAttribute(false)]
        public Boolean IsConfigurationOnRemoteClient
        {
            get;
            set;
        }

        /// <summary>
        /// The caller of the GUI must provide this value if they have provided a custom
        /// type editor in the configuration's back-object window class.
        /// </summary>
        [BrowsableAttribute(false)]
        public Utilities.BasicPropertyBag TypeEditorPropertyBag
        {
            get;
            set;
        }

        #region Constructor(s)

        /// <summary>
        /// The parameterless constructor is needed by the property grid and by serialization.
        /// </summary>
        public ApplicationConfigurationObject()
		{
		}

        #endregion

        #region Show or Hide Advanced Properties

        /// <summary>
        /// The "[Advanced]" tag inside Description is what the property grid searches for to hide
        /// this option until Ctrl+A is pressed.
        /// </summary>
        [CategoryAttribute( "Special" ),
        DisplayName( "Always Show Advanced Options" ),
        Description( "[Advanced]In menus pressing ctrl-A will display hidden advanced options. Select this to always show those options." ),
        DataMemberAttribute()]
        public Boolean AlwaysShowAdvancedOptions
        {
            get;
            set;
        }

        /// <summary>
        /// Changes the Browsable attribute of the named property at runtime, which allows
        /// hiding of advanced menu items.
        /// </summary>
		public void SetBrowsableProperty(string strPropertyName, Boolean bIsBrowsable)
		{
			// The lookup is by exact property name; an unknown name leaves everything unchanged.
			var descriptor = TypeDescriptor.GetProperties(this.GetType())[strPropertyName];
			if (descriptor != null)
			{
				var attribute = (BrowsableAttribute)descriptor.Attributes[typeof(BrowsableAttribute)];
				// BrowsableAttribute is read-only, so its private backing field is written by
				// reflection; the attribute found through TypeDescriptor is shared for the type,
				// so the change affects every instance. A property without its own attribute gets
				// the shared default, which every such property of every type reads, so it is left alone.
				var fieldInfo = attribute.GetType()
					.GetField("Browsable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
				if (attribute != BrowsableAttribute.Default)
					fieldInfo.SetValue(attribute, bIsBrowsable);
			}
		}
        #endregion
    }
}
