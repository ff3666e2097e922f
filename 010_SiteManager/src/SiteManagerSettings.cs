/*
 * Persists SiteManager's user settings. ApplicationSettings loads and saves one
 * SiteManagerSettings object under the ApplicationSettings section of
 * ApplicationConfigurationStorage, passing a newly constructed object with the load request. The
 * settings carry DataContract attributes for serialization and Xceed PropertyGrid attributes that
 * group, label and describe each property; the two numeric settings are limited to fixed choice
 * lists. Defaults come from the constructor, and after deserialization a zero in either numeric
 * setting is replaced with the same default.
 */
using ValriRen.NVR;
using ValriRen.NVR.Security;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SiteManager
{
    /// <summary>
    /// The sections of SiteManager's application storage.
    /// </summary>
    public enum ConfigurationStorage
    {
        Sites,
        ApplicationSettings
    }

    public static class ApplicationSettings
    {
        public static SiteManagerSettings Load()
        {
            // A new storage object is created on every call, and the section key selects the
            // settings entry.
            var storage = new ApplicationConfigurationStorage<ConfigurationStorage>();
            return storage.Get<SiteManagerSettings>(ConfigurationStorage.ApplicationSettings, new SiteManagerSettings());
        }

        public static void Save(SiteManagerSettings settings)
        {
            var storage = new ApplicationConfigurationStorage<ConfigurationStorage>();
            storage.Set(ConfigurationStorage.ApplicationSettings, settings);
        }        
    }

    /// <summary>
    /// Used to maintain the settings associated with and exposed to the SiteManager UI through the 'Settings' dialog window.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SiteManagerSettings : ApplicationConfigurationObject
    {
        /// <summary>
        /// The interval in minutes at which sites are checked.
        /// </summary>
        [DataMember]
        [Category("General")]
        [DisplayName("Site Check Interval")]
        [Description("The interval in minutes at which sites are checked to update their information displayed in this program.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(SiteManagerSettings.SiteCheckIntervalItemsSource))]
        public int SiteCheckInterval 
        {
            // Minutes between checks; the grid offers 15 to 120, and a stored 0 becomes 60 on
            // deserialization.
            get;
            set;
        }

        /// <summary>
        /// The total time from the current time a DVR or NVR must have no recording to be reported as not recording.
        /// </summary>
        [DataMember]
        [Description("The total time in hours from the current time a DVR or NVR must have no recording data to be reported as not recording.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(SiteManagerSettings.NotRecordingOffsetItemsSource))]
        [Category("General")]
        [DisplayName("Not Recording Offset")]
        public int NotRecordingOffset
        {
            // Hours, per its description; the grid offers whole values 1 to 48, and a stored 0
            // becomes 16 on deserialization.
            get;
            set;
        }

        /// <summary>
        /// Configures the whether to display the version number of a DVR/NVR machine.
        /// </summary>
        [Category("General")]
        [DisplayName("Display DVR/NVR Version")]
        [Description("If selected the version of the server software running on the remote DVR/NVR is displayed in the site list.")]
        [DataMember]        
        public bool DisplayVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Prompt for master username and password.
        /// </summary>
        [DisplayName("1. Prompt To Use Master Login")]
        [DataMember]
        [Category("Login")]
        [Description("Prompt the user on each connection attempt wether or not he wises to use the master login, user and pass, as opposed to the one configured for the conection.")]
        public bool PromptForMasterLogin
        {
            get;
            set;
        }

        /// <summary>
        /// Master username.
        /// </summary>
        [DataMember]
        [Category("Login")]
        [DisplayName("2. Master Username")]
        [Description("The Master Username.")]
        public string MasterUserName
        {
            get;
            set;
        }

        /// <summary>
        /// The master password.
        /// </summary>
        [Description("The Master password.")]
        [Editor(typeof(PasswordTextEditor), typeof(PasswordTextEditor))]
        [DataMember]
        [Category("Login")]
        [DisplayName("3. Master Password")]
        public string MasterPassword
        {
            // Edited through PasswordTextEditor in the property grid.
            get;
            set;
        }

        /// <summary>
        /// Fixed choices for SiteCheckInterval in minutes: 15, 30, 45, 60, 90 and 120.
        /// </summary>
        public class SiteCheckIntervalItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource
        {
            public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
            {
                var col = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();

                col.Add(15);
                col.Add(30);
                col.Add(45);
                col.Add(60);
                col.Add(90);
                col.Add(120);

                return col;
            }
        }

        /// <summary>
        /// Builds the choices 1 through 48 inclusive for NotRecordingOffset.
        /// </summary>
        public class NotRecordingOffsetItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource
        {
            public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
            {
                var col = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();

                for (int i = 1; i <= 48; i++)
                {
                    col.Add(i);
                }

                return col;
            }
        }

        public SiteManagerSettings()
        {
            SiteCheckInterval = 60;
            NotRecordingOffset = 16;
            DisplayVersion = false;
            PromptForMasterLogin = false;
            MasterUserName = string.Empty;
            MasterPassword = string.Empty;
        }

        /// <summary>
        /// Deserialization does not run the constructor, so numeric values missing from stored data
        /// arrive as 0. This hook restores the defaults of 60 and 16, and treats a stored 0 the
        /// same as a missing value.
        /// </summary>
        [OnDeserialized()]
        private void SetValuesOnDeserialized(StreamingContext context)
        {
            if(SiteCheckInterval == 0)
                SiteCheckInterval = 60;
            
            if (NotRecordingOffset == 0)
                NotRecordingOffset = 16;
        }
    }
}
