/*
 * Carries audio format settings as three serializable integers: sample rate, bits and channel
 * count. All three start at 0 and the empty constructor sets nothing, so a new instance reports 0
 * for each until a caller assigns values. No setter checks its range.
 */
namespace ValriRen.NVR.Networking
{
    [System.Runtime.Serialization.DataContract]
    public class WavePlayerSpecifications
    {
        private int _SampleRate = 0;
        private int _Bits = 0;
        private int _Channels = 0;

        /// <summary>
        /// Initializes a new instance of the WavePlayerSpecifications class.
        /// </summary>
        public WavePlayerSpecifications()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SampleRate
        {
            get
            {
                return _SampleRate;
            }
            set
            {
                _SampleRate = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Bits
        {
            get
            {
                return _Bits;
            }
            set
            {
                _Bits = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Channels
        {
            get
            {
                return _Channels;
            }
            set
            {
                _Channels = value;
            }
        }
    }
}
