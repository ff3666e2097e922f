using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using ValriRen.NVR;
using ValriRen.NVR.Utilities;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ValriRen.RemoteAccess;
using System.Runtime.Serialization;

namespace AlraNia
{
    /// <summary>
    /// Settings that are local to the client computer, for example where on the client computer screen is the main window located
    /// </summary>
    [Serializable]
    public class ApplicationGeneralSettings : ApplicationConfigurationObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationGeneralSettings()
            : base()
        {
            // These are the defaults for a new settings object; a loaded instance may replace
            // them.
            WindowLocation = true;
            CameraPositions = true;
            ShowCurrentUser = true;
            ShowDateTime = true;
            ScreenSplit = true;
            CacheLastImageInCameraGrid = false;
            // The default port must match the port the server listens on, or a new client cannot
            // connect without being changed.
            NetworkPort = 1000;
            BorderAttributes = true;
            EnableDebugLog = true;
            // The debug log age is measured in minutes, so the default keeps five minutes of old
            // log information.
            DebugLogAgeMinutes = 5;
            HotKeys = true;
            FunctionKeys = true;
            EnableConcurrentDownloads = false;
            OverrideClipTimespan = false;
            AutomaticResolutionControl = true;
            // The value must lie within the 0 to 10 offered by AutoResolutionValueSource.
            AutomaticResolutionControlValue = 2;
            // The split is held as a string and must match one of the entries in
            // ScreenSplitItemsSource, such as "4".
            AutomaticResolutionControlSplit = "4";
            // The timeout is in seconds, and the description says it takes effect only after
            // reconnecting to the site.
            CommunicationLostTimeout = 30;
            // The streaming method must match one of the strings in
            // VideoStreamingMethodItemsSource: "Simple" or "MPEG4".
            VideoStreamingMethod = "Simple";
            MonitorCPUandMemory = false;
            ViewTextLogsAsDefault = false;
        }

        /// <summary>
        /// Restore the main window to same position it was when it was last closed
        /// </summary>
        [CategoryAttribute("1.Startup Appearance"), DisplayName("Window Location"), Description("Restore the window location to where it was the last time the application was used.")]
        public bool WindowLocation { get; set; }

        /// <summary>
        /// Restore the camera button in the camera control panel to same position it was when it was last closed
        /// </summary>
        [CategoryAttribute("1.Startup Appearance"), DisplayName("Camera Positions"), Description("Restore the camera positions to where they were the last time the application was used.")]
        public bool CameraPositions { get; set; }

        /// <summary>
        /// Restore the screen split to same as it was last time the program exited
        /// </summary>
        [CategoryAttribute("1.Startup Appearance"), DisplayName("Screen Split"), Description("Restore the screen split to what it was the last time the application was used.")]
        public bool ScreenSplit { get; set; }

        /// <summary>
        /// Restore the border attributes to same as it was last time the program exited
        /// </summary>
        [CategoryAttribute("1.Startup Appearance"), DisplayName("Border Attributes"), Description("Restore the border attributes to what they were the last time the application was used.")]
        public bool BorderAttributes { get; set; }

        /// <summary>
        /// Show the currently logged in user at the top of the main window
        /// </summary>
        [CategoryAttribute("2.General"), DisplayName("Show Current User"), Description("Hide or show the currently logged in user at the top of the window.")]
        public bool ShowCurrentUser { get; set; }

        /// <summary>
        /// Show the time and date at the top of the main window
        /// </summary>
        [CategoryAttribute("2.General"), DisplayName("Show Date and Time"), Description("Hide or show the date and time at the top of the window.")]
        public bool ShowDateTime { get; set; }

        /// <summary>
        /// Show the connection at the top of the main window
        /// </summary>
        [CategoryAttribute("2.General"), DisplayName("Show Connection Info"), Description("Hide or show the connection serial number, host or IP address.")]
        public bool ShowConnection { get; set; }
        /// <summary>
        /// Show the connections friendly name
        /// </summary>
        [CategoryAttribute("2.General"), DisplayName("Show Site Name"), Description("Hide or show the site name if it exists.")]
        public bool ShowSiteName { get; set; }

        /// <summary>
        /// Allow the use of hot keys
        /// </summary>
        [CategoryAttribute("2.General"), DisplayName("Enable Hot Keys"), Description("Allow the use of keyboard key combinations to initiate certain actions.")]
        public bool HotKeys { get; set; }

        /// <summary>
        /// Allow the use of function keys
        /// </summary>
        [CategoryAttribute("2.General"), DisplayName("Enable Function Keys"), Description("Allow the use of F1 to F12 keys to initiate certain actions.")]
        public bool FunctionKeys { get; set; }

        /// <summary>
        /// Keep showing the last downloaded image in the camera grid until a new image arrives
        /// </summary>
        [CategoryAttribute("2.General"), DisplayName("Cache Last Image In Split View"), Description("When the camera grid split is changed any positions that were hidden and are not displayed may take time to display a current image if the network connection is slow. If this is set to false that position will display black with a connecting message until an image is downloaded. If this is set to true, the last downloaded image will be displayed until a new image is downloaded.")]
        public bool CacheLastImageInCameraGrid { get; set; }

        /// <summary>
        /// Set the network port on which this program connects to the RPC services
        /// </summary>
        [CategoryAttribute("3.Networking"), DisplayName("Default Connection Port")]
        [Description("The port on which the server listens for remote connection.")]
        public int NetworkPort { get; set; }

        /// <summary>
        /// (Advanced) Enable the generation of a debug log
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Enable Debug Logging")]
        [Description("[Advanced]Enable Debug Logging")]
        public bool EnableDebugLog { get; set; }

        /// <summary>
        /// (Advanced) Number if minutes to keep
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Debug Log Age (Minutes)")]
        [Description("[Advanced]Length of time to keep the old log information")]
        public int DebugLogAgeMinutes { get; set; }

        /// <summary>
        /// Set this to true to use the text log, false to use the SQLite log (default)
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Use the text log viewer")]
        [Description("Set to true to use the text log viewer, set to false to use the SQLite log viewer (default).")]
        [DataMember]
        public bool ViewTextLogsAsDefault { get; set; }

        /// <summary>
        /// Enable Concurrent Downloads
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Enable Concurrent Downloads")]
        [Description("Enable Concurrent Downloads")]
        public bool EnableConcurrentDownloads { get; set; }

        /// <summary>
        /// (Advanced) The method used to stream video to this client
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Video Streaming Method")]
        [Description("If supported by the server video is streamed to this client using the MPEG4 codec, otherwise a more elementary method is used.")]
        [ItemsSource(typeof(VideoStreamingMethodItemsSource))]
        public string VideoStreamingMethod { get; set; }

        /// <summary>
        /// (Advanced) override the clip timespan restriction
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Override Clip Timespan Restriction")]
        [Description("[Advanced]Clips are normally restricted to a certain number of hours, check to remove that restriction")]
        public bool OverrideClipTimespan { get; set; }


        /// <summary>
        /// (Advanced) Automatically scale down the stream resolution when more than one camera is displayed
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Automatic Resolution Control")]
        [Description("Automatically scales down the stream resolution when more than one camera is being displayed")]
        public bool AutomaticResolutionControl { get; set; }

        /// <summary>
        /// (Advanced) Option for the automatic resolution control value multiplied by SD to determine the desired resolution of the feed.
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Automatic Resolution Control Value")]
        [Description("[Advanced]The resolution value to use when automaticat resolution control is being used. Valid values 0 to 10")]
        [ItemsSource(typeof(AutoResolutionValueSource))]
        public int AutomaticResolutionControlValue { get; set; }

        /// <summary>
        /// (Advanced) Automatic resolution control is enabled for the split indicated here. For all other splits automatic resolution control is disabled unless the user changes the resolution.
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Automatic Resolution Control Split Start")]
        [Description("[Advanced]The screen split at which automatic resolution control starts")]
        [ItemsSource(typeof(ScreenSplitItemsSource))]
        public string AutomaticResolutionControlSplit { get; set; }

        /// <summary>
        /// (Advanced) The total time to wait on a particular channel before assuming communication lost
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Communication Lost Timeout")]
        [Description("[Advanced]The The total seconds to wait on a particular channel before assuming communication is lost and displaying the communication lost message, colour and attempting a new connection.Must disconnect from the site and reconnect for this change to take effect.")]
        public int CommunicationLostTimeout { get; set; }


        /// <summary>
        /// Monitor CPU and Memory Usage
        /// </summary>
        [CategoryAttribute("4.Advanced"), DisplayName("Monitor CPU and Memory Usage")]
        [Description("[Advanced]Specifies wether to monitor CPU and Memory Usage")]
        [DataMember]
        public bool MonitorCPUandMemory { get; set; }
    }

    /// <summary>
    /// Options to choose from in the supported resolutions
    /// </summary>
    public class ResolutionItemsSource : IItemsSource
    {
        /// <summary>
        /// The choices come from General.GetSupportedResolutions, called with false, so the list
        /// follows whatever that call returns.
        /// </summary>
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection list = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
            List<string> resolutions = General.GetSupportedResolutions(false);
            for (int i = 0; i < resolutions.Count; i++)
            {
                list.Add(resolutions[i]);
            }
            return list;
        }
    }
    /// <summary>
    /// Options to choose from in the frame rate
    /// </summary>
    public class FrameRateItemsSource : IItemsSource
    {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection list = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
            // This offers 0 to 29; 30 itself is not in the list.
            for (int i = 0; i < 30; i++)
            {
                list.Add(i);
            }
            return list;
        }
    }

    /// <summary>
    /// Options to choose from in the automatic resolution control scaling factor
    /// </summary>
    public class AutoResolutionValueSource : IItemsSource
    {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection list = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
            // This offers 0 to 10, which matches the range given in the description of
            // AutomaticResolutionControlValue.
            for (int i = 0; i < 11; i++)
            {
                list.Add(i);
            }
            return list;
        }
    }

    /// <summary>
    /// Options to choose from in the screen split
    /// </summary>
    public class ScreenSplitItemsSource : IItemsSource
    {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection list = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
            // The splits are strings, so the selected value is stored as text, for example "16",
            // not as a number.
            list.Add("1");
            list.Add("4");
            list.Add("6");
            list.Add("9");
            list.Add("10");
            list.Add("16");
            list.Add("36");
            return list;
        }
    }

    /// <summary>
    /// Options to choose from in the video streaming method
    /// </summary>
    public class VideoStreamingMethodItemsSource : IItemsSource
    {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection list = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
            list.Add("Simple");
            list.Add("MPEG4");
            return list;
        }
    }
}
