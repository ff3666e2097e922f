/*
 * Emits CapturedData items with no image for a virtual channel, on a timer at the channel's FPS.
 * Each item carries the parameters parsed from the stream's command URI under the virtual
 * property, plus the decoded resolution when one is set. Only the first item also carries the
 * restart marker. Start runs _Start on a new thread, and nothing is emitted unless the selected
 * stream's capture type is VirtualCaptureType.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.VideoCapture
{
    public class VirtualCapture : ImageCaptureBase
    {
        Timer _t;
        Process _nprocess = new Process();
        bool _restart = false;
        Constants _constants = new Constants();
        public override bool Start()
        {
            Thread t = new Thread(_Start);
            t.Start();
            return true;
        }
        private void _Start(Object state)
        {
            base.Start();
            bool ret = false;
            DeviceMediaStream di = Device.GetSelectedMediaStream();
            ret = di != null;
            if (ret)
                ret = di.CaptureType is VirtualCaptureType;
            if (ret)
            {
                CapturedData capdata = new CapturedData();
                capdata.Data = null;
                capdata.Properties.Set("connecting", "Virtual Channel" + Environment.NewLine + "Waiting For Source");
                Enqueue(capdata);
                double fps = Convert.ToDouble((di.CaptureType as VirtualCaptureType).FPS);
                DecodedResolution = (di.CaptureType as VirtualCaptureType).Resolution;
                // For example, 10 fps gives a 100 ms period. 0 fps gives infinity, which
                // Convert.ToInt32 rejects with an OverflowException on this thread.
                int timeout_ms = Convert.ToInt32(1000.0 / fps);
                _restart = true;
                // The dictionary from ParseCommandUri is the timer state, so every tick reuses and
                // updates the same instance.
                _t = new Timer(_t_cb, (di.CaptureType as VirtualCaptureType).ParseCommandUri(), timeout_ms, timeout_ms);
            }
        }

        private void _t_cb(object state)
        {
            // When a resolution is set, each tick writes it into that shared dictionary.
            if (!String.IsNullOrEmpty(DecodedResolution))
                (state as Dictionary<string, string>)[_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED] = DecodedResolution;
            CapturedData capdata = new CapturedData();
            capdata.Data = null;
            capdata.Properties.Set("virtual", state as Dictionary<string, string>);
            // _restart is set true just before the timer starts, so only the first item carries
            // the restart marker.
            if (_restart)
            {
                capdata.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIRTUAL_CAMERA_RESTART, string.Empty);
                _restart = false;
            }
            Enqueue(capdata);
        }


        public override void Stop()
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "StreamCapture::Stop() Called");
            // The timer is disabled only while the engine reports running, and base.Stop runs in
            // both cases.
            if (IsRunning())
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "Stopping Timer");
                if (_t != null)
                    _t.Change(-1, -1);
            }
            else
                _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "Engine was not running.");
            base.Stop();
        }
    }
}
