/*
 * Represents one row that links an NVR camera to an encoder channel. Both values are stored as
 * display strings built from fixed prefixes and parsed back to integers on demand. The constructor
 * builds the choice list "Not Assigned" plus one entry per encoder channel and selects "Not
 * Assigned". Assigning EncoderChannel raises PropertyChanged and records the prior value. The
 * design-time collection at the end supplies one sample row with eight channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    [Serializable]
    public class ChannelAssigmentDataSource : INotifyPropertyChanged
    {
        private string ENCODER_CHANNER_PREFIX = "Encoder Channel ";
        private string ENCODER_CHANNER_NOTASSIGNED = "Not Assigned";
        private string NVR_CAMERANUMBER_PREFIX = "NVR Camera ";
        private string _EncoderChannel;

        public int ID { get; set; }

        public string NVRCameraNumber { get; set; }

        public string PreviousEncodeChannel { get; set; }

        public string EncoderChannel
        {
            get { return this._EncoderChannel; }
            set
            {
                // Captures the old value before overwriting it, so PreviousEncodeChannel trails by
                // one assignment. It stays null until the first set, because the constructor
                // writes the field directly and raises no notification.
                PreviousEncodeChannel = this._EncoderChannel;
                this._EncoderChannel = value;
                NotifyPropertyChanged("EncoderChannel");
            }
        }

        public List<string> EncoderChannels {get; set;}

        public ChannelAssigmentDataSource(int encoder_channels)
        {
            EncoderChannels = new List<string>() { ENCODER_CHANNER_NOTASSIGNED };
            for (int i = 1; i <= encoder_channels; ++i)
            {
                EncoderChannels.Add(ENCODER_CHANNER_PREFIX + i.ToString());
            }
            this._EncoderChannel = EncoderChannels[0];
        }

        /// <summary>
        /// Strips the prefix and parses the remainder, so "Encoder Channel 3" gives 3. "Not
        /// Assigned" fails to parse and TryParse leaves 0, so 0 means unassigned.
        /// </summary>
        public int GetSelectedEncoderChannel() // returns 1 based channel number
        {
            int channel = 0;
            if(!string.IsNullOrWhiteSpace(this._EncoderChannel))
            {
                string replaced = this._EncoderChannel.Replace(ENCODER_CHANNER_PREFIX, string.Empty);
                int.TryParse(replaced, out channel);
            }
            return channel;
        }

        /// <summary>
        /// Any number missing from the list, such as 0 or a removed channel, falls back to Not
        /// Assigned. Both branches go through the setter, so listeners are notified either way.
        /// </summary>
        public void SetSelectedEncoderChannel(int channel) // channel is 1 based 
        {
            if (EncoderChannels.Contains(ENCODER_CHANNER_PREFIX + channel.ToString()))
                EncoderChannel = ENCODER_CHANNER_PREFIX + channel.ToString();
            else
                EncoderChannel = ENCODER_CHANNER_NOTASSIGNED;        
        }

        /// <summary>
        /// Stores a 0-based camera index as 1-based text, so camera 0 becomes "NVR Camera 1".
        /// GetNVRCameraNumber reverses this and returns -1 when the text is empty or unparsable.
        /// </summary>
        public void SetNVRCameraNumber(int camera)
        {
            NVRCameraNumber = NVR_CAMERANUMBER_PREFIX + (camera + 1).ToString();
        }

        public int GetNVRCameraNumber() // returns 0 based 
        {
            int channel = 0;
            if (!string.IsNullOrWhiteSpace(NVRCameraNumber))
            {
                string replaced = NVRCameraNumber.Replace(NVR_CAMERANUMBER_PREFIX, string.Empty);
                int.TryParse(replaced, out channel);
            }
            return channel - 1;
        }

        /// <summary>
        /// Keeps subscribers out of serialization, because the attribute applies to the event's
        /// backing field.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Drops each listed channel from the choices and resets the selection if it pointed at a
        /// removed channel. Numbers that are absent or repeated are passed over without error.
        /// </summary>
        public void RemmoveEncoderChannels(List<int> channels)
        {
            foreach (int i in channels)
            {
                if (EncoderChannels.Contains(ENCODER_CHANNER_PREFIX + i.ToString()))
                    EncoderChannels.Remove(ENCODER_CHANNER_PREFIX + i.ToString());

                if ((EncoderChannel == ENCODER_CHANNER_PREFIX + i.ToString()))
                    EncoderChannel = ENCODER_CHANNER_NOTASSIGNED;    
            }
        }
    }

    public class ChannelAssignmentDesignTimeData : System.Collections.ObjectModel.ObservableCollection<ChannelAssigmentDataSource>
    {
        public ChannelAssignmentDesignTimeData() : base()
        {   
            ChannelAssigmentDataSource channelSource = new ChannelAssigmentDataSource(8);
            channelSource.NVRCameraNumber = "NVR Camera 1";
            this.Add(channelSource);
        }
    }
}
