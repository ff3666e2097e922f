/*
 * ActionItemFactory keeps one prototype instance per available item type, filled by _MasterList in
 * the constructor. Create finds a prototype by Name and builds a fresh instance of the same
 * runtime type, while GetNames lists the names for selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.ActionItems.Implementations;
using ValriRen.NVR.Logging;

namespace ValriRen.NVR.ActionItems
{
    public class ActionItemFactory
    {
        /// <summary>
        /// Prototypes are used only for their Name and runtime type; Create never hands them out.
        /// </summary>
        protected List<ActionItem> items = new List<ActionItem>();

        public ActionItemFactory()
        {
            // This virtual call in the constructor runs a subclass override, so EventItemFactory
            // fills the list with event items instead.
            _MasterList();
        }

        /// <summary>
        /// Returns null when no name matches; the loop does not stop at a match, so with duplicate
        /// names the last one wins. The type needs a parameterless constructor.
        /// </summary>
        public ActionItem Create(string name, IActionItemServerSettingsAccessor settings_accessor)
        {
            ActionItem item = null;
            foreach (ActionItem t in items)
            {
                if (t.Name == name)
                {
                    // Create an instance of the object.
                    item = (ActionItem)Activator.CreateInstance(t.GetType());

                    // Cache a reference to the server settings accessor.
                    item.ServerSettingAccessor = settings_accessor;

                    // Generate ID for item since it's new.
                    item.ID = Guid.NewGuid().ToString();
                }
            }

            return item;
        }

        public List<string> GetNames()
        {
            return items.Select(a => a.Name).ToList();
        }

        /// <summary>
        /// The order of the adds is the order GetNames returns.
        /// </summary>
        protected virtual void _MasterList()
        {
			items.Add(new RestartCaptureActionItem());
            items.Add(new EventSignalActionItem());
            items.Add(new ChangeScreenSplitActionItem());
            items.Add(new CameraFullScreenActionItem());
            items.Add(new CameraConfigurationActionItem());
            items.Add(new RestartSystemServiceActionItem());
            items.Add(new SendEmailActionItem());
        }
    }
}
