/*
 * Splits an MPEG-4 elementary stream into units and classifies them. _ReadM4VData slides a 4-byte
 * window over a stream and cuts a new unit at each 00 00 01 B6 (VOP) or 00 00 01 B0 start code.
 * GetVOPType labels a unit from its start code or from the top bits of its fifth byte. When
 * VOPSequence has been created by GetVOPSequence, reading also appends each cut unit's type to it.
 * GetNearestIVOPIndex then uses that list to find where decoding must begin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    public class ObjectPlaneParser
    {
        public enum FFMPEGDataType
        {
            GVOP,
            Image,
            MPEG4File,
            Test
        }

        /// <summary>
        /// I, P, B and S follow the order of the two-bit values 0 to 3 that GetVOPType reads;
        /// GOP_CONFIG marks the unit that starts with the B0 start code.
        /// </summary>
        public enum VOPType
        {
            I_VOP,
            P_VOP,
            B_VOP,
            S_VOP,
            UNKNOWN_VOP,
            GOP_CONFIG
        }

        public int GOPHeaderLength()
        {
            return 54;
        }

        /// <summary>
        /// Reads the top two bits of byte 4, the byte right after a 4-byte start code, and maps 0,
        /// 64, 128 and 192 to I, P, B and S. Input of 5 bytes or fewer stays UNKNOWN_VOP. A unit
        /// that starts with the 00 00 01 B0 start code is the configuration unit, GOP_CONFIG.
        /// </summary>
        public VOPType GetVOPType(byte[] data)
        {
            var vopType = VOPType.UNKNOWN_VOP;
            if (data.Length > 3 && data[0] == 0 && data[1] == 0 && data[2] == 1 && data[3] == 0xb0) return VOPType.GOP_CONFIG;

            int vopByte = 192;
            if (data.Length > 5)
            {
                // Example: a fifth byte of 0x47 masked with 192 (0xC0) gives 0x40, which is 64, so
                // the unit is a P_VOP.
                int obj = vopByte & data[4];
                if (obj == 0) vopType = VOPType.I_VOP;
                if (obj == 64) vopType = VOPType.P_VOP;
                if (obj == 128) vopType = VOPType.B_VOP;
                if (obj == 192) vopType = VOPType.S_VOP;
            }
            return vopType;
        }

        /// <summary>
        /// Null until GetVOPSequence runs. While it is non-null, _ReadM4VData appends one type per
        /// unit it cuts, so types line up by index with the returned units.
        /// </summary>
        public List<VOPType> VOPSequence { get; set; }

        /// <summary>
        /// Replaces any earlier list with one type per input unit, in input order.
        /// </summary>
        public void GetVOPSequence(List<byte[]> vop)
        {
            VOPSequence = new List<VOPType>();
            for (int i = 0; i < vop.Count; i++)
            {
                VOPSequence.Add(GetVOPType(vop[i]));
            }
        }

        /// <summary>
        /// Walks back from frame_to_display + 1 to the nearest I_VOP and returns its index. The out
        /// value is the offset of the start position from that I_VOP. Example: for I, P, P, I, P, P
        /// and frame_to_display 4, the walk checks 5, 4 and 3, returns 3, and sets the offset to 2.
        /// With no I_VOP it returns -1. VOPSequence must be set and hold index frame_to_display +
        /// 1.
        /// </summary>
        public int GetNearestIVOPIndex(int frame_to_display, out int new_frame_to_display)
        {
            int new_ivop_index = -1;
            int start_index = frame_to_display + 1;     //we want to display this vop so start with it included in result
            for (int index = start_index; index >= 0; index--)
            {
                if (VOPSequence[index] == VOPType.I_VOP)
                {
                    new_ivop_index = index;
                    break;
                }
            }
            new_frame_to_display = start_index - new_ivop_index;
            return new_ivop_index;
        } 

        /// <summary>
        /// Reads the first four bytes into the window and then advances one byte per pass. At each
        /// start code, everything collected before that start code becomes one unit. Collection
        /// then restarts with the start code itself.
        /// </summary>
        private List<byte[]> _ReadM4VData(Stream ms, out byte[] remaining_data)
        {
            bool get_seq = (VOPSequence != null);

            remaining_data = new byte[0];
            // Filled with 0xff so that slots left unread by a stream shorter than four bytes
            // cannot look like part of a 00 00 01 start code.
            byte[] buffer = new byte[4];
            buffer[0] = 0xff;
            buffer[1] = 0xff;
            buffer[2] = 0xff;
            buffer[3] = 0xff;
            ms.Read(buffer, 0, 4);
            List<byte> current_frame = new List<byte>();
            current_frame.Add(buffer[0]);
            current_frame.Add(buffer[1]);
            current_frame.Add(buffer[2]);
            current_frame.Add(buffer[3]);

            List<byte[]> m4v_list = new List<byte[]>();

            while (ms.Position < ms.Length)
            {
                if ((buffer[0] == 00 && buffer[1] == 00 && buffer[2] == 01 && buffer[3] == 0xb6) // VOP
                    || (buffer[0] == 00 && buffer[1] == 00 && buffer[2] == 01 && buffer[3] == 0xb0)) // GVOP
                {
                    byte[] bs = new byte[0];
                    // A start code at the very beginning leaves only its own four bytes collected,
                    // so no empty unit is added.
                    if (current_frame.Count - 4 > 0)
                    {
                        bs = new byte[current_frame.Count - 4];
                        current_frame.CopyTo(0, bs, 0, current_frame.Count - 4);
                        m4v_list.Add(bs);
                    }
                    current_frame.Clear();
                    current_frame.Add(buffer[0]);
                    current_frame.Add(buffer[1]);
                    current_frame.Add(buffer[2]);
                    current_frame.Add(buffer[3]);
                    // Records the type of the unit just closed, not of the one just started.
                    if (get_seq && bs.Length != 0)  VOPSequence.Add(GetVOPType(bs));
                    // add as a frame
                }
                {
                    buffer[0] = buffer[1];
                    buffer[1] = buffer[2];
                    buffer[2] = buffer[3];
                    buffer[3] = (byte)ms.ReadByte();
                    current_frame.Add(buffer[3]);
                }
            }

            // The bytes from the last start code to the end of the stream are not in the list.
            // They are returned as remaining_data, and each public overload decides whether to
            // append them or hand them back.
            bool remaining = ms.Position == ms.Length;
            if (remaining)
            {
                remaining_data = new byte[current_frame.Count];
                current_frame.CopyTo(0, remaining_data, 0, current_frame.Count);
            }

            return m4v_list;
        }

        /// <summary>
        /// Opens the file with a FileStream and a BinaryReader, both of which are closed here.
        /// The trailing piece is appended as the last element, even when it is empty.
        /// </summary>
        public List<byte[]> ReadM4VData(string filename)
        {
            List<byte[]> M4VData = null;
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            using (BinaryReader br = new BinaryReader(fs))
            {
                byte[] nothing = new byte[0];
                M4VData = _ReadM4VData(fs, out nothing);
                M4VData.Add(nothing);
            }

            return M4VData;
        }

        /// <summary>
        /// Same result as the file overload for an in-memory array: the trailing piece is appended
        /// as the last element, even when it is empty.
        /// </summary>
        public List<byte[]> ReadM4VData(byte[] m4vdata)
        {
            MemoryStream ms = new MemoryStream(m4vdata);
            byte[] nothing = new byte[0];
            List<byte[]> M4VData = _ReadM4VData(ms, out nothing);
            M4VData.Add(nothing);

            return M4VData;
        }

        /// <summary>
        /// Leaves the trailing piece out of the list and returns it through remainder.
        /// </summary>
        public List<byte[]> ReadM4VData(byte[] m4vdata, out byte[] remainder)
        {
            MemoryStream ms = new MemoryStream(m4vdata);

            return _ReadM4VData(ms, out remainder);
        }

        public List<byte[]> ReadM4VData(MemoryStream ms, out byte[] remainder)
        {
            // Rewinds first, so the whole stream is parsed wherever its position was left.
            ms.Position = 0;

            return _ReadM4VData(ms, out remainder);
        }
    }

}
