/*
 * Turns a series of still images into MPEG-4 video units and keeps a rolling buffer of them for
 * clients to poll. The first AddImage creates and starts the VideoBuilderToBuffer encoder and a 1
 * ms timer. Each timer tick moves the encoder's queued units into _vop_buffer as numbered
 * VOPPackets. When a batch holds an I-VOP, the buffer restarts from the last one. Clients call
 * GetFrame with the last ID they received to get the newer packets. The buffer is shared between
 * the timer thread and callers and is guarded by _sync. GetHeader needs a prior AddImage.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    public class M4VStreamBuffer : LoggingBase
    {
        /// <summary>
        /// One encoded unit plus the sequence ID that _t_cb gave it; IDs start at 1 and rise by one
        /// per packet.
        /// </summary>
        public class VOPPacket
        {
            public int ID { get; set; }
            public byte[] Data { get; set; }

            public VOPPacket(int id, byte[] data)
            {
                ID = id;
                Data = data;
            }
        }

        /// <summary>
        /// Created only after BeginStreamBuild succeeds. It fires _t_cb after 1 ms and then every 1
        /// ms, so _t_cb never sees a null _vb.
        /// </summary>
        private Timer _t;

        /// <summary>
        /// GOPLength and OutputSize are copied into the encoder only when the first AddImage
        /// creates it; changing them afterwards does not affect the running stream.
        /// </summary>
        public int GOPLength { get; set; }
        public Size OutputSize { get; set; }

        private VideoBuilderToBuffer _vb = null;
        /// <summary>
        /// 0 or 1. It is claimed with Interlocked.CompareExchange so that a tick arriving while the
        /// previous tick still runs does nothing.
        /// </summary>
        private int _is_busy = 0;
        private List<VOPPacket> _vop_buffer = new List<VOPPacket>();
        private object _sync = new object();
        /// <summary>
        /// Last ID handed out. It is pre-incremented, so IDs start at 1 and never equal the -1 that
        /// GetFrame treats as "from the start".
        /// </summary>
        private int _vop_id_count = 0;

        public M4VStreamBuffer()
        {
            GOPLength = 15;
            OutputSize = new Size(320, 240);
        }

        /// <summary>
        /// Returns false, and logs the encoder's ErrorMessage, if starting the stream or adding the
        /// image fails; on success the image goes to the encoder and reaches the buffer later
        /// through the timer.
        /// </summary>
        public bool AddImage(byte[] image_data)
        {
            bool result = true;
            if (_vb == null)
            {
                _vb = new VideoBuilderToBuffer();
                _vb.BitRate = 0;
                _vb.Codec = VideoBuilderToBuffer.VideoBuilderCodec.MPEG4;
                _vb.FrameRate = 1;
                _vb.GOPlength = GOPLength;
                _vb.OutputSize = OutputSize;
                string message = string.Empty;
                result = _vb.BeginStreamBuild(out message);
                if (result)
                {
                    _t = new Timer(new TimerCallback(_t_cb), null, 1, 1);
                }
                else
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "AddImage", "M4VStreamBuffer ERROR 1 " + _vb.ErrorMessage);
                }
            }
            if (result)
            {
                int frames = 0;
                result = _vb.StreamBuildImagesAdd(image_data, out frames);
                if (!result) _WriteToLog(LoggingBase.LogActivityType.Error, "AddImage", "M4VStreamBuffer ERROR 2 " + _vb.ErrorMessage);
            }
            return result;
        }

        private void _t_cb(object state)
        {
            // CompareExchange returns the old value. Only the caller that sees 0 has switched the
            // flag to 1 and runs the body; any other concurrent tick skips.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                List<byte[]> queue = new List<byte[]>();
                queue = _vb.GetQueue();
                Debug.WriteLine("build vop queue " + queue.Count.ToString());
                if (queue.Count > 0)
                {
                    lock (_sync)
                    {
                        // Index of the last I-VOP in the batch. Clearing first drops every older
                        // packet, so the buffer then begins at a unit that can be decoded alone.
                        // Example: a batch of P, I, P, I, P gives 3, so the buffer is cleared and
                        // the last two units are added.
                        int start_index = _ContainsIFrame(queue);
                        if (start_index > -1)
                        {
                            _vop_buffer.Clear();
                        }
                        else start_index = 0;

                        for (int i = start_index; i < queue.Count; i++)
                        {
                            _vop_id_count++;
                            _vop_buffer.Add(new VOPPacket(_vop_id_count, queue[i]));
                        }
                    }
                }
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Delegates to the encoder, so AddImage must have run first or _vb is null.
        /// </summary>
        public byte[] GetHeader()
        {
            return _vb.GetGOPHeader();
        }

        /// <summary>
        /// Returns the packets after the one with ID last_id_got. Example: with IDs 5, 6, 7 and 8,
        /// passing 6 returns 7 and 8, and passing 8 returns nothing. Passing -1, or an ID no longer
        /// in the buffer (such as 3 after a clear), returns the whole buffer.
        /// </summary>
        public List<VOPPacket> GetFrame(int last_id_got)
        {
            List<VOPPacket> result = new List<VOPPacket>();
            lock (_sync)
            {
                Debug.WriteLine("GetFrame VOP buffer count " + _vop_buffer.Count.ToString());
                bool found = last_id_got == -1;
                for (int i = 0; i < _vop_buffer.Count; i++)
                {
                    if (found) result.Add(_vop_buffer[i]);
                    else
                    {
                        found = _vop_buffer[i].ID == last_id_got;
                    }
                }
                // The ID was not found, so the client is resynchronised by sending every buffered
                // packet.
                if (!found)
                {
                    for (int i = 0; i < _vop_buffer.Count; i++)
                    {
                        result.Add(_vop_buffer[i]);
                    }
                }
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "GetFrame", "VOP buffer count " + _vop_buffer.Count.ToString() + ", last id " + last_id_got.ToString() + ", vops returned to client : " + result.Count.ToString());
                if (_vop_buffer.Count > 0) _WriteToLog(LoggingBase.LogActivityType.DebugData, "GetFrame", "index 0 VOP size : " + _vop_buffer[0].Data.Length.ToString());
            }
            return result;
        }

        /// <summary>
        /// Count taken under the lock, so it is a consistent snapshot that the timer may change
        /// right after.
        /// </summary>
        public int BufferCount()
        {
            int count = 0;
            lock (_sync)
            {
                count = _vop_buffer.Count;
            }
            return count;
        }

        /// <summary>
        /// Ends the encoder's stream build and logs its message; does nothing if AddImage never
        /// created the encoder.
        /// </summary>
        public void Close()
        {
            string message = string.Empty;
            if (_vb != null)
            {
                _vb.StreamBuildComplete(out message);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Close", message);
            }
        }

        /// <summary>
        /// Scans every unit without stopping early, so it returns the index of the last I-VOP, or
        /// -1 when there is none.
        /// </summary>
        private int _ContainsIFrame(List<byte[]> vop)
        {
            int index = -1;
            ObjectPlaneParser parser = new ObjectPlaneParser();
            for (int i = 0; i < vop.Count; i++)
            {
                if (parser.GetVOPType(vop[i]) == ObjectPlaneParser.VOPType.I_VOP)
                {
                    index = i;
                }
            }
            return index;
        }
    }

}
