/*
 * Declares what the UI needs for auxiliary audio recording and live audio, mostly keyed by camera
 * id: start, stop and query recording, toggle local audio, list recording devices and open a
 * dialog to manage recordings.
 */
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.VideoCapture;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ValriRen.NVR.UI.Audio
{
    public interface IAuxillaryRecordingUIHelper
    {
        void StartAuxRecording( int cameraid );
        void StopAuxRecording(int cameraid);
        bool IsAuxRecording( int cameraid );
        string GetAuxillaryRecordingFolder();

        bool CanSupportLiveAudio(int cameraid); 

        /// <summary>
        /// Returns a bool, unlike the void turn-on and turn-off calls below, which take no camera
        /// id.
        /// </summary>
        bool ToggleAudio(int cameraid);
        void TurnOnLocalAudio();
        void TurnOffLocalAudio();
        bool IsLocalAudioOn(int cameraid);
        int GetCurrentLocalAudioDeviceID();
        Tuple<int, int, string, DateTime> GetCurrentLocalAudioDevice();



        List<Tuple<int, int, string, DateTime> > GetAuxRecordingDevices();
        void StartAuxillaryRecordingManager();
        Tuple<int, int, string> GetSelectedDevice();
        void ManageRecordingsDialog(Window owner);
    }
}
