/*
 * Declares a motion area search over one camera's recorded video: a time window is started or
 * stopped, motion trigger points on an image grid are edited, and found images arrive through
 * GotImageEvent.
 */
using ValriRen.NVR.Networking;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public interface IAreaSearchUIHelper {
        void Stop();
        void Start( int cameraid, DateTime start, TimeSpan duration );
        void SetStartImage( int camera_id, DateTime start );
        void ClearAllMotionPoints();
        void SelectAllMotionPoints();
        /// <summary>
        /// Both parameters are optional; if they are omitted, points is null and the trigger amount
        /// is 0.06.
        /// </summary>
        void UpdateMotionTriggerPoints(List<Point> points = null, float motion_trigger_amount = 0.06f);
        event EventHandler<MotionImageDisplayInfoEventArgs> GotImageEvent;
        void SetUIElements( Grid GridImageSurface, UIElement undo_button );
        TimeSpan MotionIntervalDelaySeconds { get; set; }
        int SkipFrames { get; set; }
        void DisposeOf();
        void SetOwnerWindow(Window owner);
    }
}
