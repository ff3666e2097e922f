/*
 * MotionDetectedEventItem is an event that watches chosen cameras for motion. Its dialog first
 * refreshes a static camera-name map from the server settings accessor, which the nested camera
 * editor reads. It then passes the current settings to ModifyEventCheckSchedule and, only when
 * that returns true, shows the property grid. After a confirmed grid it reads the settings back
 * from State and builds a Title from the camera choice and Delay.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.ComponentModel;

namespace ValriRen.NVR.EventItems.Implementations
{
    [Serializable]
    [DataContract]
    public class MotionDetectedEventItem : EventItem
    {
        public MotionDetectedEventItem()
        {
            Name = "Motion Detected";
            HasConfigutationDialog = true;
            EventCheckScheduleModifiable = true;
        }

        /// <summary>
        /// Shared by all instances and by the camera editor; refreshed when a dialog opens with an
        /// accessor set.
        /// </summary>
        public static Dictionary<int, string> CameraNamesData = new Dictionary<int, string>();

        public override bool ShowConfigurationDialog(Window owner)
        {
            if (ServerSettingAccessor != null)
            {
                CameraNamesData = ServerSettingAccessor.GetDeviceInfo(false);//camera names
            }

            MotionDetectedEventItemSettings settings = GetSettings<MotionDetectedEventItemSettings>(this);

            // The schedule step runs first; a false result skips the settings grid and the method
            // returns false.
            bool outcome = ModifyEventCheckSchedule(owner, settings);

            if (outcome)
            {
                outcome = ShowConfigurationDialog<MotionDetectedEventItemSettings>(owner, this);

                if (outcome)
                {
                    settings = GetSettings<MotionDetectedEventItemSettings>(this);

                    if (settings != null)
                    {
                        // Exactly one ID found in the map gives its name; one ID not in the map
                        // keeps "Name Unknown"; any other count gives "N Cameras", for example 0
                        // gives "0 Cameras".
                        string cam_name = "Name Unknown";

                        if (CameraNamesData != null)
                        {
                            if (settings.CameraID != null)
                            {
                                if (settings.CameraID.Count == 1)
                                {
                                    if (CameraNamesData.ContainsKey(settings.CameraID[0]))
                                        cam_name = CameraNamesData[settings.CameraID[0]];
                                }
                                else
                                    cam_name = settings.CameraID.Count + " Cameras";
                            }
                        }

                        // Example: one camera named "Front" with Delay 10 gives "Monitor Camera:
                        // Front for motion. After motion detected wait 10 seconds before
                        // monitoring again."
                        Title = "Monitor Camera: " + cam_name + " for motion. After motion detected wait " + settings.Delay + " seconds before monitoring again.";
                    }
                }
            }

            return outcome;
        }

        //data belongs to MotionDetectedEventItemSettings object
        [Serializable]
        [DataContract]
        public class MotionDetectedEventItemSettings : ValriRen.NVR.ActionsEvents.EventItemSettings
        {
            /// <summary>
            /// Defaults: no cameras, a 10-second wait and ReportAll off.
            /// </summary>
            public MotionDetectedEventItemSettings()
            {
                CameraID = new List<int>();
                Delay = 10;//seconds
                ReportAll = false;
            }

            [DisplayName("Cameras")]
            [Description("The camera(s) to monitor for motion")]
            [Editor(typeof(CheckedComboBoxCameraListEditor), typeof(CheckedComboBoxCameraListEditor))]
            [DataMember]
            public List<int> CameraID { get; set; }

            [DisplayName("Interval")]
            [Description("Seconds to wait from last detected motion before monitoring for motion again.")]                        
            [DataMember]
            public int Delay { get; set; }//seconds

            [DisplayName("Report All")]
            [Description("When motion is detected on the selected camera(s), report all cameras that are in motion at the time.")]
            [DataMember]    
            public bool ReportAll { get; set; }

            public class CheckedComboBoxCameraListEditor : ITypeEditor
            {
                public FrameworkElement ResolveEditor(PropertyItem propertyItem)
                {
                    CheckedComboBoxCameraListEditorTemplate template = new CheckedComboBoxCameraListEditorTemplate(GetCameraData);
                    return template.ResolveEditor(propertyItem);
                }

                /// <summary>
                /// The flag is ignored and the static map is returned as loaded.
                /// </summary>
                private Dictionary<int, string> GetCameraData(bool all_camera_option)
                {
                    return CameraNamesData;                    
                }
            }
        }
    }
}
