/*
 * A do-nothing implementation of IPTZProtocol. Every command returns without acting, and
 * PTZStartSession reports failure. GetPresets and both CallProcedure overloads return new empty
 * objects, and the speed getters return zero. PTZProtocolSelector hands out this class for the
 * Pelco P serial protocol and for both Pelco over-IP protocols.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.DeviceDiscovery.PTZCommands;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.UI.PTZ
{
    public class NullPTZProtocol : IPTZProtocol
    {
        private int _MinimumSpeed = 0;
        private int _MaximumSpeed = 0;
        /// <summary>
        /// The only speed field whose setter stores the assigned value; it starts at zero.
        /// </summary>
        private int _DefaultSpeed = 0;

        public int DefaultSpeed
        {
            get
            {
                return _DefaultSpeed;

            }
            set
            {
                _DefaultSpeed = value;
            }
        }


        public int MinimumSpeed
        {
            get
            {
                return _MinimumSpeed;

            }
            set
            {
                var speed = value;
            }
        }

        public int MaximumSpeed
        {
            get
            {
                return _MaximumSpeed;

            }
            set
            {
                var speed = value;
            }
        }

        /// <summary>
        /// Always returns false, so a caller checking the result treats the session as not started.
        /// </summary>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            return false;
        }

        public void MoveContinous(CaptureDevice device, PTZDirection direction, PTZDirection zoom, float speed)
        {

        }

        public void SetPreset(CaptureDevice device, int preset_number)
        {

        }

        public void GotoPreset(CaptureDevice device, float speed, int preset_number)
        {

        }

        /// <summary>
        /// A new empty list is built on every call, so one caller's changes to it are never seen by
        /// another.
        /// </summary>
        public List<int> GetPresets(CaptureDevice device)
        {
            return new List<int>();
        }

        public void ClearAllPresets(CaptureDevice device)
        {
        }

        public void RemovePreset(CaptureDevice device, int preset_number)
        {
        }

        public void PTZStop()
        {

        }

        /// <summary>
        /// Never runs codeBlock. The attempts argument is ignored, and a default-constructed result
        /// is returned.
        /// </summary>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            return new ServiceResult<TResult>();
        }
        public ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            return new ServiceResult();
        }


        public void PTZEndSession(CaptureDevice device)
        {

        }
    }
}
