/*
 * Defines an action item that restarts capturing; it has no settings, so no configuration dialog
 * is offered.
 */
using System;
using System.Runtime.Serialization;

namespace ValriRen.NVR.ActionItems.Implementations
{
    [Serializable, DataContract]
    public class RestartCaptureActionItem : ActionItem
    {      
        public RestartCaptureActionItem()
        {
            Name = "Restart Capturing";
            HasConfigutationDialog = false;
        }
    }
}
