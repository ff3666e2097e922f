/*
 * Shows a dialog that lists the live-audio session and the auxiliary audio recordings reported by
 * an injected helper, and lets the user start or stop either one for the selected camera. The
 * Loaded handler builds one row per active session into an observable collection bound to the
 * status grid. It also sets each button's caption from whether the selected camera already has
 * that kind of session. The click handlers read that caption back to choose between starting and
 * stopping, call the helper, and close the window; the stop handler ends the session of the chosen
 * grid row and removes that row.
 */
using ValriRen.Utilities.StringManipulation;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.Audio
{
    /// <summary>
    /// One row of the status grid: which kind of audio session it is, the camera it belongs to, and
    /// when the session began.
    /// </summary>
    public class AudioStatusDataItem
    {
        public string AudioMode { get; set; }
        public string CameraNumber { get; set; }
        public int CameraID { get; set; }
        public string CameraName { get; set; }

        private string _RunTime;
        public string RunTime
        {
            get
            {
                // Computed on each read from StartTime instead of from the stored value, so the
                // figure grows while the session runs; a StartTime 125.4 seconds ago gives
                // SecondsToString(125).
                return SizeMeasurementToStringConversions.SecondsToString(Convert.ToInt32(DateTime.Now.Subtract(StartTime).TotalSeconds));
            }
            set{
                _RunTime = value;
            }
        }

        public DateTime StartTime { get; set; }
    }
    /// <summary>
    /// Interaction logic for WindowAudio.xaml
    /// </summary>
    public partial class WindowAudio : Window
    {
        /// <summary>
        /// Rows bound to the status grid; because the collection is observable, additions and
        /// removals show in the grid without rebinding.
        /// </summary>
        ObservableCollection<AudioStatusDataItem> _data = new ObservableCollection<AudioStatusDataItem>();
        /// <summary>
        /// Must be assigned before the window loads, because the Loaded handler calls it without a
        /// null check.
        /// </summary>
        public IAuxillaryRecordingUIHelper AuxillaryRecordingUIHelper { get; set; }

        /// <summary>
        /// The button captions also act as state: the click handlers compare Content with these
        /// strings to choose between start and stop.
        /// </summary>
        const string LIVEBUTTON_TEXT_STARTLISTEN = "Listen To Live Audio";
        const string LIVEBUTTON_TEXT_STOPLISTEN = "Stop Live Audio";

        const string RECORDBUTTON_TEXT_START = "Start Auxillary Recording";
        const string RECORDBUTTON_TEXT_STOP = "Stop Auxillary Recording";

        /// <summary>
        /// Row labels for AudioMode; buttonStop_Click compares against them to pick which kind of
        /// session to end.
        /// </summary>
        string TEXT_RECORDING = "Aux. Recording";
        string TEXT_LIVEAUDIO = "Live Audio";

		public WindowAudio()
        {
            InitializeComponent();
            this.Loaded += WindowAudio_Loaded;
        }

        void WindowAudio_Loaded(object sender, RoutedEventArgs e)
        {

            string textBlockSelectedCamera_Text = "Selected Camera : ";

            // Item1 of the selected device is its ID, with -1 or below meaning no camera is
            // selected; Item2 is the camera number and Item3 its name.
            if( AuxillaryRecordingUIHelper.GetSelectedDevice().Item1 > -1)
            {
                textblockSelectedCamera.Text = textBlockSelectedCamera_Text + AuxillaryRecordingUIHelper.GetSelectedDevice().Item3 + ", Camera #" + AuxillaryRecordingUIHelper.GetSelectedDevice().Item2;
            }
            else
            {
                textblockSelectedCamera.Text = textBlockSelectedCamera_Text + "N/A";
            }

            var currentLocalAudio = AuxillaryRecordingUIHelper.GetCurrentLocalAudioDevice();

            // A live-audio row is added only when the helper returns a device whose ID is not -1;
            // Item4 is taken as the session start time.
            if( currentLocalAudio != null && currentLocalAudio.Item1 != -1)
            {
                AudioStatusDataItem item = new AudioStatusDataItem();
                item.AudioMode = TEXT_LIVEAUDIO;
                item.CameraID = currentLocalAudio.Item1;
                item.CameraName = currentLocalAudio.Item3;
                item.CameraNumber = currentLocalAudio.Item2.ToString();
                item.StartTime = currentLocalAudio.Item4;
                _data.Add(item);

                buttonLiveAudio.Content = LIVEBUTTON_TEXT_STARTLISTEN;
                // The caption offers stopping only when the live audio comes from the selected
                // camera; audio from another camera leaves it on listen.
                if( AuxillaryRecordingUIHelper.GetSelectedDevice().Item1 > -1 && currentLocalAudio.Item1 == AuxillaryRecordingUIHelper.GetSelectedDevice().Item1 )
                {
                    buttonLiveAudio.Content = LIVEBUTTON_TEXT_STOPLISTEN;
                }
            }

            // Starts at the start caption and switches to stop if any active recording belongs to
            // the selected camera.
            buttonStartRecording.Content = RECORDBUTTON_TEXT_START;
            List<Tuple<int, int, string, DateTime>> recordings = AuxillaryRecordingUIHelper.GetAuxRecordingDevices();
            foreach (Tuple<int, int, string, DateTime> ins in recordings)
            {

                AudioStatusDataItem item = new AudioStatusDataItem();
                item.AudioMode = TEXT_RECORDING;
                item.CameraID = ins.Item1;
                item.CameraName = ins.Item3;
                item.CameraNumber = ins.Item2.ToString();
                item.StartTime = ins.Item4;

                _data.Add(item);

                if( AuxillaryRecordingUIHelper.GetSelectedDevice().Item1  > -1 && ins.Item1 == AuxillaryRecordingUIHelper.GetSelectedDevice().Item1 )
                {
                    buttonStartRecording.Content = RECORDBUTTON_TEXT_STOP;
                }

            }

            // Bound only after every row has been added.
            DataGridStatus.DataContext = _data;
        }

        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridStatus.SelectedItem != null)
            {
                AudioStatusDataItem item = (AudioStatusDataItem)DataGridStatus.SelectedItem;
                if (item.AudioMode == TEXT_RECORDING)
                    AuxillaryRecordingUIHelper.StopAuxRecording(item.CameraID);
                else if( item.AudioMode == TEXT_LIVEAUDIO)
                {
                    bool refreshTheListenButtonText = false;
                    var currentLocalAudio = AuxillaryRecordingUIHelper.GetCurrentLocalAudioDevice();
                    // Evaluated before TurnOffLocalAudio so it still sees which device was
                    // playing; the listen caption is reset only if that device was the selected
                    // camera.
                    refreshTheListenButtonText = currentLocalAudio != null && currentLocalAudio.Item1 != -1 && currentLocalAudio.Item1 == AuxillaryRecordingUIHelper.GetSelectedDevice().Item1;
                    AuxillaryRecordingUIHelper.TurnOffLocalAudio();
                    if (refreshTheListenButtonText)
                    {
                        buttonLiveAudio.Content = LIVEBUTTON_TEXT_STARTLISTEN;
                    }
                }
                // Once a row is selected it is removed whatever its mode.
                _data.Remove(item);
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and reports a false
            // result to the caller.
            this.DialogResult = false;
        }

        private void buttonStartRecording_Click(object sender, RoutedEventArgs e)
        {
            var selectedCamInfo = AuxillaryRecordingUIHelper.GetSelectedDevice();
            if (selectedCamInfo.Item1 > -1 )
            {
                // The start caption starts a recording once the helper confirms the camera
                // supports audio; any other caption stops the selected camera's recording.
                if ( (string)buttonStartRecording.Content ==  RECORDBUTTON_TEXT_START)
                {
                    if (AuxillaryRecordingUIHelper.CanSupportLiveAudio(selectedCamInfo.Item1))
                    {
                        AuxillaryRecordingUIHelper.StartAuxRecording(selectedCamInfo.Item1);
                        this.Close();
                    }
                    else
                    {
                        SelectionMenuHelper.ShowDialogOk(this, "Audio not available for this camera type.");
                    }
                }
                else
                {
                    AuxillaryRecordingUIHelper.StopAuxRecording(selectedCamInfo.Item1);
                    this.Close();

                }
            }
        }

        private void buttonLiveAudio_Click(object sender, RoutedEventArgs e)
        {
            var selectedCamInfo = AuxillaryRecordingUIHelper.GetSelectedDevice();
            if (selectedCamInfo.Item1 > -1)
            {
                if ((string)buttonLiveAudio.Content == LIVEBUTTON_TEXT_STARTLISTEN)
                {
                    if (AuxillaryRecordingUIHelper.CanSupportLiveAudio(selectedCamInfo.Item1))
                    {
                        // ToggleAudio is called in both branches, paired with turning local audio
                        // on or off, and the window then closes; nothing happens when no camera is
                        // selected.
                        AuxillaryRecordingUIHelper.ToggleAudio(selectedCamInfo.Item1);
                        AuxillaryRecordingUIHelper.TurnOnLocalAudio();
                        this.Close();
                    }
                    else
                    {
                        SelectionMenuHelper.ShowDialogOk(this, "Audio not available for this camera type.");
                    }
                }
                else
                {
                    AuxillaryRecordingUIHelper.ToggleAudio(selectedCamInfo.Item1);
                    AuxillaryRecordingUIHelper.TurnOffLocalAudio();
                    this.Close();
                }
            }
        }

        private void buttonManagerRecordings_Click(object sender, RoutedEventArgs e)
        {
            // Passes this window to the helper's recordings dialog.
            AuxillaryRecordingUIHelper.ManageRecordingsDialog(this);
        }
    }
}
