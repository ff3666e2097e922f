/*
 * Stores a frame index table inside a video file by appending it after the file's own bytes, and
 * reads, replaces or strips it again. AppendIndex validates and serializes the table, deflates the
 * bytes and writes an eight-byte marker, the data and a fixed-size footer struct at the end of the
 * file. ExtractIndex and RemoveIndex both begin by reading and checking that footer in
 * _GetAppendedDataFooter. Extraction then reads the data back and inflates it, while removal
 * truncates the file to its recorded original length. UpdateIndex is RemoveIndex followed by
 * AppendIndex, so it needs an existing valid footer.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ValriRen.Utilities;

namespace ValriRen.NVR.VideoCapture.VideoIndexing
{
    /// <summary>
    /// handles the serialization and deserialization of the index information.
    /// </summary>
    public class VideoFileIndexer
    {
        /// <summary>
        /// Footer written as the very last bytes of the file; Pack = 1 lays the fields out with no
        /// padding, so its byte form has a fixed size for reading it back from the end.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct APPENDED_DATA_INFO
        {
            public byte MarkerLength;							//marker size											
            public Int64 OriginalFileLength;					//size of the original file before the index was appended
            public Int64 AppenedDataLength;						//size of the data that is appended
            public Int64 EndMarker;								//the array encoded in an Int64						

            public void Init()
            {
                MarkerLength = 8;
                // EndMarker holds the same eight marker bytes reinterpreted as an Int64, so it can
                // be compared with a single ReadInt64 from the file.
                EndMarker = BitConverter.ToInt64(_Marker(), 0);
            }

            // byte array {0, 1, 2, 254, 254, 3, 4, 0};
            public byte[] GetMarker()
            {
                return _Marker();
            }

            private byte[] _Marker()
            {
                return new byte[] { 0, 1, 2, 254, 254, 3, 4, 0 };
            }

            /// <summary>
            /// Validates the Struct.
            /// </summary>
            /// <param name="file_length"></param>
            /// <returns></returns>
            public bool Validate(long file_length)
            {
                bool returnVal = false;
                // A footer is accepted only if the whole file length is exactly accounted for:
                // original bytes, plus appended data, plus this struct, plus the marker.
                if ((file_length == (OriginalFileLength + AppenedDataLength + BinaryStructConverter.GetSize<APPENDED_DATA_INFO>() + MarkerLength)) == true)
                {
                    returnVal = EndMarker == BitConverter.ToInt64(_Marker(), 0) ? true : false;
                }
                return returnVal;
            }
        }

        public bool AppendIndex(string filename, VideoFileFrameIndexTable index)
        {
            bool returnVal = false;

            returnVal = index.Validate();
            if (returnVal)
            {
                byte[] data = new byte[0];
                returnVal = index.ToByteArray(out data);
                if (returnVal)
                {
                    // An empty compressed result is treated as a failure, so nothing is appended.
                    data = _CompressData(data);
                    returnVal = data.Length > 0;
                    if (returnVal)
                        returnVal = _AppendData(filename, data);
                }
                else
                    System.Diagnostics.Debug.WriteLine("to byte array failed");
            }
            else
                System.Diagnostics.Debug.WriteLine("video index validate failed");

            return returnVal;
        }

        public bool ExtractIndex(string filename, out VideoFileFrameIndexTable index)
        {
            bool returnVal = false;
            // A fresh table is filled in here; on any failure the out value is set to null instead
            // of returning a partly loaded table.
            index = new VideoFileFrameIndexTable();

            byte[] data;
            if (_ExtractData(filename, out data))
            {
                data = _DeCompressData(data);
                returnVal = index.FromByteArray(data);
            }

            if (!returnVal)
                index = null;

            return returnVal;
        }

        public bool UpdateIndex(string filename, VideoFileFrameIndexTable index)
        {
            bool returnVal = false;

            if (index.Validate())
            {
                // Any existing appended index is stripped first. A file without a valid footer
                // makes RemoveIndex return false, so the update fails and nothing is appended.
                if (RemoveIndex(filename))
                {
                    returnVal = AppendIndex(filename, index);
                }
            }
            return returnVal;
        }

        private byte[] _CompressData(byte[] data)
        {
            MemoryStream ms_data = new MemoryStream();
            System.IO.Compression.DeflateStream zip = new System.IO.Compression.DeflateStream(ms_data, System.IO.Compression.CompressionMode.Compress);
            try
            {
                zip.Write(data, 0, data.Length);
            }
            catch (Exception)
            { }

            // Closing the deflate stream flushes its final compressed block into ms_data, so it
            // must come before ToArray.
            zip.Close();
            return ms_data.ToArray();
        }

        private byte[] _DeCompressData(byte[] data)
        {
            MemoryStream ms_data = new MemoryStream(data);

            System.IO.Compression.DeflateStream zip = new System.IO.Compression.DeflateStream(ms_data, System.IO.Compression.CompressionMode.Decompress);
            MemoryStream ms = new MemoryStream();
            byte[] byteBuffer = new byte[1024];
            int bytesRead = 0;
            do
            {
                // Reads in 1024-byte chunks until Read returns 0, since one Read call may return
                // less than the whole inflated output.
                bytesRead = zip.Read(byteBuffer, 0, byteBuffer.Length);
                if (bytesRead > 0)
                {
                    ms.Write(byteBuffer, 0, bytesRead);
                }
            } while (bytesRead > 0); // we keep reading until the stream returns no more data.
            zip.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Appends data to the end of the file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool _AppendData(string filename, byte[] data)
        {
            bool returnVal = false;
            try
            {
                FileStream fs2 = new FileStream(filename, FileMode.Open, FileAccess.Write);
                BinaryWriter bw = new BinaryWriter(fs2);

                // set the position to the end.
                fs2.Position = fs2.Length;

                APPENDED_DATA_INFO apdi = new APPENDED_DATA_INFO();
                apdi.Init();

                // The length is captured before anything is written, so RemoveIndex can later
                // truncate back to exactly the original content.
                apdi.OriginalFileLength = fs2.Length;

                // write the end marker
                bw.Write(apdi.GetMarker());

                // Write order is marker, data, footer. _ExtractData and the footer Validate depend
                // on this exact sequence.
                bw.Write(data);

                //record the length of the appened data
                apdi.AppenedDataLength = data.Length;

                //write the struct to disk.
                byte[] appended_data_struct_data = BinaryStructConverter.ToByteArray<APPENDED_DATA_INFO>(apdi);
                bw.Write(appended_data_struct_data);

                bw.Close();
                fs2.Close();

                returnVal = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("video index " + ex.Message);
            }

            return returnVal;
        }

        public bool RemoveIndex(string filename)
        {
            bool returnVal = false;
            AppendedDataFooterReadArgs args = _GetAppendedDataFooter(filename, FileAccess.ReadWrite);
            if (args != null)
            {
                try
                {
                    // Truncating to OriginalFileLength drops the marker, data and footer in one
                    // step, because they were all written after that point.
                    args.fs2.SetLength(args.append_info.OriginalFileLength);
                    returnVal = true;
                }
                catch (Exception)
                {
                }

                args.CloseStreams();
            }

            return returnVal;
        }

        /// <summary>
        /// Holds the open streams and decoded footer returned by _GetAppendedDataFooter. The caller
        /// owns the streams and must call CloseStreams when done.
        /// </summary>
        private class AppendedDataFooterReadArgs
        {
            public APPENDED_DATA_INFO append_info { get; set; }
            public FileStream fs2 { get; set; }
            public BinaryReader br { get; set; }
            public int struct_length { get; set; }

            public void CloseStreams()
            {
                try
                {
                    if (br != null) br.Close();
                    if (fs2 != null) fs2.Close();
                }
                catch (Exception)
                { }
            }
        }

        private AppendedDataFooterReadArgs _GetAppendedDataFooter(string filename, FileAccess access_mode)
        {
            bool returnVal = false;
            AppendedDataFooterReadArgs args = new AppendedDataFooterReadArgs();
            if (System.IO.File.Exists(filename))
            {
                try
                {
                    args.fs2 = new FileStream(filename, FileMode.Open, access_mode);
                    args.br = new BinaryReader(args.fs2);
                    args.struct_length = BinaryStructConverter.GetSize<APPENDED_DATA_INFO>();
                    // The footer is read from the final struct_length bytes. A file shorter than
                    // that gives a negative position, which throws and is caught, so null is
                    // returned.
                    args.fs2.Position = args.fs2.Length - args.struct_length;
                    byte[] data = args.br.ReadBytes(args.struct_length);
                    args.append_info = BinaryStructConverter.FromByteArray<APPENDED_DATA_INFO>(data);

                    returnVal = args.append_info.Validate(args.fs2.Length);
                }
                catch (Exception)
                { }
            }

            // On any failure the streams are closed here and null is returned, so callers only
            // ever receive open streams together with a footer that passed Validate.
            if (!returnVal)
            {
                args.CloseStreams();
                args = null;
            }

            return args;
        }

        private bool _ExtractData(string filename, out byte[] data)
        {
            bool returnVal = false;
            data = new byte[0];

            AppendedDataFooterReadArgs args = _GetAppendedDataFooter(filename, FileAccess.Read);
            if (args != null)
            {
                try
                {
                    //set the position to the begining of the appended data
                    args.fs2.Position = args.append_info.OriginalFileLength;

                    // Reads the eight marker bytes at the start of the appended block as one
                    // Int64, which is compared against the footer's EndMarker.
                    long value = args.br.ReadInt64();

                    // check this is actually a data file index, then move forward.
                    if (value == args.append_info.EndMarker)
                    {
                        // Recomputes the data length from the file size as a cross-check against
                        // the recorded value. For example, with a 1000-byte original, an 8-byte
                        // marker and 200 bytes of data, the file length minus the footer size,
                        // minus 1000, minus 8 gives 200, which must match AppenedDataLength.
                        int length = (int)(args.fs2.Length - args.struct_length - args.append_info.OriginalFileLength - (long)args.append_info.MarkerLength);
                        if (length == args.append_info.AppenedDataLength)
                        {
                            data = args.br.ReadBytes(length);
                            returnVal = true;
                        }
                    }
                }
                catch (Exception)
                {
                    returnVal = false;
                }

                // The streams are closed on both the success and the exception path, because the
                // catch above does not rethrow.
                args.CloseStreams();
            }

            return returnVal;
        }
    }
}
