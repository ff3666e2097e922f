/*
 * Declares UI-side PTZ control, with a capture device passed to each call: a session is started
 * and ended, continuous move, zoom and focus take a direction and an int speed, and presets are
 * loaded, saved, set or deleted.
 */
using ValriRen.NVR.DeviceDiscovery;
using PTZCommands = ValriRen.NVR.DeviceDiscovery.PTZCommands;
using System.Collections.Generic;

namespace ValriRen.NVR.UI.PTZ
{
    public interface IPTZControllerUIHelper
    {
        bool StartSession(CaptureDevice device);
        void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, int speed);
        void ZoomContinous(CaptureDevice device, PTZCommands.PTZDirection zoom, int speed);
        void FocusContinous(CaptureDevice device, PTZCommands.PTZDirection focus, int speed);
        void Stop(CaptureDevice device);
        /// <summary>
        /// Takes both a preset number and a name.
        /// </summary>
        void GotoPreset(CaptureDevice device, int preset_number, string preset_name, int speed);
        Dictionary<int, string> LoadPresets(CaptureDevice device);
        void SavePresets(CaptureDevice device, Dictionary<int, string> presets);
        void DeletePreset(CaptureDevice device, int preset_number);
        int SetPreset(CaptureDevice device, string name);
        /// <summary>
        /// Receives the currently known preset map, against which a free number is chosen.
        /// </summary>
        int GetFreePresetNumber(CaptureDevice device, Dictionary<int, string> presets);
        int GetMinimumSpeed(CaptureDevice device);
        int GetMaximumSpeed(CaptureDevice device);
        int GetDefaultSpeed(CaptureDevice device);
        void EndSession(CaptureDevice device);
    }
}
