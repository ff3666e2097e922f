/*
 * Turns MPEG-4 video packets into decoded images through a single M4VSequenceParser that it
 * creates on first use and keeps. The FrameData and SearchImage overloads pass their PacketID by
 * reference into the main overload and store the marker it writes back. The main overload also
 * keeps rolling average sizes and counters for failed and zero-length packets. After a reset
 * marker or a 54-byte packet, it returns the caller's placeholder image until a packet decodes to
 * output again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.FFMPEG.RawVideo;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Logging;

namespace ValriRen.NVR.FFMPEG
{
    public class FrameDecoder : IFrameDecoder
    {
        /// <summary>
        /// Defaults to 100 ms and is copied to the parser's ParseTimeout on every decode, so
        /// changes apply from the next call.
        /// </summary>
        public TimeSpan DecodeTimeout { get; set; }
        public int AveragePacketSize { get; private set; }
        public int AverageDecodedSize { get; private set; }
        public int InvalidPackets { get; private set; }

        public ILogMessaging Logging { get; set; }

        /// <summary>
        /// Kept across calls, so the parser's state carries over from one packet to the next.
        /// </summary>
        private M4VSequenceParser _parser;

        /// <summary>
        /// Rolling windows: packet sizes are trimmed back to 100 entries and decoded sizes to 25,
        /// each after its average is taken.
        /// </summary>
        private List<int> _packet_size = new List<int>();
        private List<int> _decoded_size = new List<int>();
        public int DecodeFailures { get; private set; }
        /// <summary>
        /// Set once a packet decodes to output; cleared by a -2 marker or a 54-byte packet, which
        /// brings the placeholder image back.
        /// </summary>
        bool _display_started = false;

        public FrameDecoder()
        {
            DecodeTimeout = new TimeSpan(0, 0, 0, 0, 100);
        }

        private void _LogMessage(string section, string message)
        {
            System.Diagnostics.Debug.WriteLine(section + ", " + message);
            if (this.Logging != null)
                this.Logging.Message(LoggingBase.LogActivityType.DebugData, "FrameDecoder", section, message);
        }
        
        /// <summary>
        /// Creates and initializes the parser only once; the timeout is refreshed on every call.
        /// </summary>
        private void _Init()
        {
            if (_parser == null)
            {
                _parser = new M4VSequenceParser();
                _parser.Initialize(string.Empty);
            }
            _parser.ParseTimeout = Convert.ToInt32(DecodeTimeout.TotalMilliseconds);
        }
        
        /// <summary>
        /// Only the first buffer in fd.Data is decoded; fd.PacketID is replaced by the marker the
        /// main overload writes back.
        /// </summary>
        public byte[] Decode(FrameData fd,byte[] waiting_for_data_image)
        {
            int last_packetid = fd.PacketID;
            byte[] dec = Decode(fd.Data[0], ref last_packetid, waiting_for_data_image);
            fd.PacketID = last_packetid;
            return dec;
        }

        public byte[] Decode(SearchImage si, byte[] waiting_for_data_image)
        {
            int last_packetid = si.PacketID;
            byte[] dec = Decode(si.Data, ref last_packetid, waiting_for_data_image);
            si.PacketID = last_packetid;
            return dec;
        }

        /// <summary>
        /// Skips the statistics and placeholder logic and returns whatever the parser writes to its
        /// out argument.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            _Init();
            byte[] decoded = new byte[0];
            _parser.StreamBuildVOPAdd(data, out decoded);
            return decoded;
        }
       
        /// <summary>
        /// The marker written back is -1 after a -2 marker or a 54-byte packet, and -3 otherwise.
        /// An incoming -1 forces -3 even for a 54-byte packet.
        /// </summary>
        public byte[] Decode(byte[] data,ref int last_packetid,byte[] waiting_for_data_image)
        {
            //Normally the nvr upon segmenting the video file will send 54 a good size bytes with
            //a header, size -2. But just incase its source material is set to a low fps say 3 instead of 25
            //we cannot rely on the 54 byte header being -2 as it will most likey be -1, then we rely on the packetid
            //ffmpeg will throw away the frames anyway... so it doesnt matter
            int MSG_PACKEDID_RESET = -3;
            byte[] ret_val = new byte[0];
            if (data.Length != 0)
            {
                if (last_packetid == -2 || data.Length == 54)
                {
                    MSG_PACKEDID_RESET = -1;
                    _display_started = false;
                }
                if (last_packetid == -1)
                    MSG_PACKEDID_RESET = -3;

                // Averages use integer division; for example, sizes 1000 and 1001 average to 1000.
                _packet_size.Add(data.Length);
                if (_packet_size.Count > 0)
                {
                    this.AveragePacketSize = _packet_size.Sum() / _packet_size.Count;
                }

                if (_packet_size.Count > 100)
                    _packet_size.RemoveAt(0);

                ret_val = this.Decode(data);
                _decoded_size.Add(ret_val.Length);
                if (_decoded_size.Count > 0)
                {
                    this.AverageDecodedSize = _decoded_size.Sum() / _decoded_size.Count;
                }

                if (_decoded_size.Count > 25)
                    _decoded_size.RemoveAt(0);

                // Every empty result counts as a decode failure, including those hidden behind the
                // placeholder.
                if (ret_val.Length == 0)
                {
                    _LogMessage("Decode", "Nothing decoded");
                    this.DecodeFailures++;
                }

                // Before the first decoded output, the placeholder is returned instead of an empty
                // array. After that, empty results are passed through as they are.
                if (ret_val.Length == 0 && !_display_started)
                { 
                    ret_val = waiting_for_data_image;

                    _LogMessage("Decode", string.Format("Waiting for ffmpeg to start decoding. (analyzeduration) , packets so far {0}", this.DecodeFailures));
                }
                else
                {
                    _display_started = true;
                    
                }
            }
            else
            {
                _LogMessage("Decode", "Zero length packet received");
                this.InvalidPackets++;
            }
            last_packetid = MSG_PACKEDID_RESET;
            return ret_val;
        }
    }
}
