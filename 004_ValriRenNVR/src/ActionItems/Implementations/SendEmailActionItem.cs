/*
 * Defines an action item that emails camera images. Its settings cover recipients, message text,
 * image size, the number and spacing of frame grabs, and the grid layout for several cameras. The
 * nested settings class sets the defaults in its constructor and the property grid edits them.
 * After the dialog is confirmed, the title is rebuilt from the recipient list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using AlraNia;

namespace ValriRen.NVR.ActionItems.Implementations
{
    [Serializable, DataContract]
    public class SendEmailActionItem : ActionItem
    {
        [Serializable, DataContract]
        public class SendEmailActionItemSettings : ApplicationConfigurationObject
        {
            /// <summary>
            /// Defaults are one frame grab at 640x480, a one-minute send interval, grid view on,
            /// and an empty recipient list rather than null.
            /// </summary>
            public SendEmailActionItemSettings()
            {
                Subject = "Message From Your ValriRen Camera System";
                SendTo = new List<string>();
                Resolution = "640x480";
                FrameGrabs = 1;
                MaintainAspect = false;
                FrameGrabDelay = 1000; // milliseconds;
                MultiCamGridView = true;
                EmailSendInterval = 1;
                CaptionGridImages = false;
                SendAllCameras = false;
            }

            /// <summary>
            /// Only the first entry of this list appears in the title set by
            /// ShowConfigurationDialog.
            /// </summary>
            [DataMember, DisplayName("Send To"), Description("Send to email")]
            public List<string> SendTo { get; set; }

            [DataMember, DisplayName("Subject"), Description("The message subject")]
            public string Subject { get; set; }

            [DataMember, DisplayName("Message"), Description("The message that goes in the body of the email")]
            public string Message { get; set; }

            [DataMember, DisplayName("Email Send Interval"), Description("The time in minutes to wait between sending emails on multiple events triggers. The minimum is retricted to what is set in the system settings of the NVR.")]
            public int EmailSendInterval { get; set; }

            [DataMember, DisplayName("Images Resolution"), Description("The resolution of the images to send in the email."), ItemsSource(typeof(ResolutionItemsSource))]
            public string Resolution { get; set; }

            [DataMember, DisplayName("Maintain Aspect Ratio"), Description("Keeps the original aspect of the image versus filling all available space (applies only in grid view of multiple images).")]
            public bool MaintainAspect { get; set; }

            [DataMember, DisplayName("Frame Grabs"), Description("The number of image frames of the camera to send. These frames will be seperated by the delay indicated in the Frame Grab Delay setting.")]
            public int FrameGrabs { get; set; }

            [DataMember, DisplayName("Frame Grab Delay"), Description("The delay in milliseconds between each frame grab.")]
            public int FrameGrabDelay { get; set; }

            [DataMember, DisplayName("Multi-Cam Grid View"), Description("When sending images of multiple cameras, select this to place them in a single image grid format rather than individually images after the other.")]
            public bool MultiCamGridView { get; set; }

            [DataMember, DisplayName("Caption Multi-Cam Grid View Images"), Description("If multiple cameras are in grid view overlay the camera names on the images.")]
            public bool CaptionGridImages { get; set; }

            [DataMember, DisplayName("Send Images From All Cameras"), Description("Sends images from all active cameras, regardless if an event from a particular camera initiated the image action.")]
            public bool SendAllCameras { get; set; }
        }

        public SendEmailActionItem()
        {
            this.Name = "Send Email Message";
            this.HasConfigutationDialog = true;
        }

        public override bool ShowConfigurationDialog(Window owner)
        {
            // Returns the dialog result unchanged; the title is rebuilt only when the user
            // confirms and the settings can be read back.
            bool ret = this.ShowConfigurationDialog<SendEmailActionItemSettings>(owner, this);
            if (ret)
            {
                SendEmailActionItemSettings setting = this.GetSettings<SendEmailActionItemSettings>(this);
                if (setting != null)
                {
                    // Replaces a null list so Count and the index below cannot throw; the empty
                    // list is written into the settings object itself.
                    if (setting.SendTo == null)
                        setting.SendTo = new List<string>();
                    // No recipients give "Send Email To N/A", one recipient X gives "Send Email To
                    // X", and X plus two more give "Send Email To X and others".
                    this.Title = "Send Email To " + (setting.SendTo.Count == 0 ? "N/A" : setting.SendTo[0] + (setting.SendTo.Count > 1 ? " and others" : "") );
                }
            }
            return ret;
        }
    }
}
