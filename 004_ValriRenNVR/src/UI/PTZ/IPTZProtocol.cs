/*
 * Declares a device protocol for PTZ that takes float speeds while exposing int speed limits;
 * CallProcedure wraps a call on this protocol in a ServiceResult.
 */
using ValriRen.NVR.DeviceDiscovery;
using PTZCommands = ValriRen.NVR.DeviceDiscovery.PTZCommands;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.UI.PTZ
{
    public interface IPTZProtocol
    {
        int MinimumSpeed { get; set; }
        int MaximumSpeed { get; set; }
        int DefaultSpeed { get; set; }
        bool PTZStartSession(CaptureDevice device, float speed);
        /// <summary>
        /// Unlike the UI helper, direction and zoom go in one call.
        /// </summary>
        void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom, float speed);
        void SetPreset(CaptureDevice device, int preset_number);
        void GotoPreset(CaptureDevice device, float speed, int preset_number);
        List<int> GetPresets(CaptureDevice device);
        void ClearAllPresets(CaptureDevice device);
        void RemovePreset(CaptureDevice device, int preset_number);
        /// <summary>
        /// Takes no device, unlike the session start and end calls.
        /// </summary>
        void PTZStop();
        /// <summary>
        /// attempts defaults to 1; the generic form returns the block's result inside
        /// ServiceResult&lt;TResult&gt;.
        /// </summary>
        ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1);
        ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1);
        void PTZEndSession(CaptureDevice device);
    }
}
