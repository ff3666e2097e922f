/*
 * Runs an external ffmpeg process through its standard pipes to turn MPEG-4 video object planes
 * into still images. The process's stdin takes the video bytes, and its stdout is split on the
 * JPEG start (FF D8) and end (FF D9) markers into separate images, while stderr is drained so the
 * process does not stall. M4VSequenceParser hands back one image per call: a reader thread stores
 * the image in a shared FFMPEGAutoResetData and sets an event the caller waits on.
 * M4VSequenceParser2 and M4VSequenceParser3 instead queue images in a ConcurrentQueue for the
 * caller to drain, and M4VSequenceParserQueued puts a timer-driven queue and a result event in
 * front of M4VSequenceParser. MP4StreamServer keeps one M4VStreamBuffer per connection, and
 * M4VParser starts a new ffmpeg for each single frame it decodes; Initialize must run before data
 * is fed, and Close stops the reader loops.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Threading;
using Timer = System.Threading.Timer;
using System.IO;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    /// <summary>
    /// Synchronous parser: StreamBuildVOPAdd writes a chunk to ffmpeg and blocks until the stdout
    /// reader thread signals an image or the timeout passes. The caller's thread and the reader
    /// thread share _auto_reset_data.
    /// </summary>
    public class M4VSequenceParser : LoggingBase
    {
        /// <summary>
        /// Volatile so reader loops on other threads see the flag that Close sets. The flag is
        /// checked only after a read returns, so a read that is blocked ends only when its stream
        /// closes or hits its end.
        /// </summary>
        volatile bool _stop_called = false;

        public string ErrorMessage { get; set; }

        Process nprocess = new Process();
        /// <summary>
        /// Holds the pipe wrappers, the last image, its result flag, a message and the two events.
        /// Initialize replaces it once ffmpeg has started.
        /// </summary>
        FFMPEGAutoResetData _auto_reset_data = new FFMPEGAutoResetData();

        public int ParseTimeout
        {
            get
            {
                return _ParseTimeout;
            }
            set
            {
                _ParseTimeout = value;
            }
        }
        /// <summary>
        /// Milliseconds, passed straight to WaitOne in StreamBuildVOPAdd.
        /// </summary>
        int _ParseTimeout = 1000;

        /// <summary>
        /// When ffmpeg_exe is blank, FFMPEGResource extracts a copy and its path is used instead.
        /// If extraction or Process.Start fails, no reader is started and no error is recorded.
        /// </summary>
        public void Initialize(string ffmpeg_exe)
        {
            string arguments = string.Empty;

            bool ffmpeg_found = true;
            _stop_called = false;

            // Reads a raw m4v stream decoded as mpeg4 from stdin ("pipe:") and writes each decoded
            // frame to stdout ("-") as image2pipe at quality scale 2. The reader below expects
            // JPEG markers in this output.
            arguments = " -f m4v -vcodec mpeg4 -i pipe: -q:v 2 -f image2pipe -";
            FFMPEGResource resource = new FFMPEGResource();

            if (string.IsNullOrWhiteSpace(ffmpeg_exe)) ffmpeg_found = resource.ExtractFFMPEG(out ffmpeg_exe);

            if (ffmpeg_found)
            {
                nprocess.StartInfo.FileName = ffmpeg_exe;
                nprocess.StartInfo.Arguments = arguments;
                nprocess.EnableRaisingEvents = false;
                // Redirecting the standard streams requires UseShellExecute to be false.
                nprocess.StartInfo.UseShellExecute = false;
                nprocess.StartInfo.CreateNoWindow = true;
                nprocess.StartInfo.RedirectStandardInput = true;
                nprocess.StartInfo.RedirectStandardOutput = true;
                nprocess.StartInfo.RedirectStandardError = true;

                ffmpeg_found = nprocess.Start();

                if (ffmpeg_found)
                {
                    // A new holder for each start, so the events and data from an earlier run
                    // don't carry over.
                    _auto_reset_data = new FFMPEGAutoResetData();
                    StreamReader ERROR = nprocess.StandardError;
                    BinaryWriter BW = new BinaryWriter(nprocess.StandardInput.BaseStream);
                    BinaryReader BR = new BinaryReader(nprocess.StandardOutput.BaseStream);

                    _auto_reset_data.BinaryInputStream = BW;
                    _auto_reset_data.BinaryOutputStream = BR;
                    _auto_reset_data.ErrorOutputStream = ERROR;

                    // stdout gets its own thread because its reads block for long periods. stderr
                    // is drained on the thread pool so ffmpeg does not stall when that pipe's
                    // buffer fills.
                    Thread thd = new Thread(new ParameterizedThreadStart(_ReadBinaryData));
                    thd.Start(BR);

                    ThreadPool.QueueUserWorkItem(_ReadConsoleOutput, ERROR);
                }
            }

        }

        /// <summary>
        /// Returns Error with an empty frame_data for an empty chunk, without touching ffmpeg. A
        /// chunk that is not empty gives Success only when the reader signals in time, DataResult
        /// is true and Data is not empty. A signal with empty Data gives NoFrameParsed, and no
        /// signal gives Timeout. A null data array throws, because the length check sits outside
        /// the try.
        /// </summary>
        public FFMPEGResult StreamBuildVOPAdd(byte[] data, out byte[] frame_data)
        {
            FFMPEGResult result = FFMPEGResult.Error;
            frame_data = new byte[0];
            if (data.Length != 0)
            {
                try
                {
                    // Reset before writing, so a signal left over from an image that arrived after
                    // an earlier call timed out cannot end this wait at once.
                    _auto_reset_data.BinaryAutoReset.Reset();

                    _auto_reset_data.BinaryInputStream.Write(data);
                    _auto_reset_data.BinaryInputStream.Flush();

                    // Blocks the calling thread for up to _ParseTimeout ms, which is 1000 by
                    // default.
                    if (_auto_reset_data.BinaryAutoReset.WaitOne(_ParseTimeout))
                        result = FFMPEGResult.Success;
                    else
                        result = FFMPEGResult.Timeout;
                }
                catch (System.Exception exp)
                {
                    // A failing write, for example to a pipe whose process has exited, is reported
                    // as Error, and the exception text goes to DataString.
                    _auto_reset_data.DataString = "StreamBuildVOPAdd, ERROR : " + exp.Message;
                    result = FFMPEGResult.Error;
                }

                if (result == FFMPEGResult.Success)
                {
                    // The reader sets DataResult to true only when it stores an image longer than
                    // 2 bytes, and this class never sets it back to false.
                    if (_auto_reset_data.DataResult == false)
                        result = FFMPEGResult.Error;
                    else
                    {
                        // The reader stores an empty array when an end marker arrives with nothing
                        // before it.
                        if (_auto_reset_data.Data.Length == 0) 
                            result = FFMPEGResult.NoFrameParsed;
                    }
                }

                if (result == FFMPEGResult.Success)
                {
                    frame_data = _auto_reset_data.Data;
                }

                // DataString is not cleared between calls, so ErrorMessage can carry text from an
                // earlier failure even after a Success.
                ErrorMessage = _auto_reset_data.DataString;
            }

            return result;
        }
        /// <summary>
        /// Sets the stop flag and closes stdin, so ffmpeg sees the end of its input, then closes
        /// the stdout reader and releases the Process object. Process.Close frees the component but
        /// does not kill the process. Both events are set at the end so a blocked StreamBuildVOPAdd
        /// wakes up; the method always returns true.
        /// </summary>
        public bool Close()
        {
            _stop_called = true;

            bool result = true;

            if (_auto_reset_data.BinaryInputStream != null)
            {
                _auto_reset_data.BinaryInputStream.Close();

                if (_auto_reset_data.BinaryOutputStream != null) _auto_reset_data.BinaryOutputStream.Close();
                
                try
                {
                    nprocess.Close();
                }
                catch (System.Exception)
                {
                }

            }
            else
                ErrorMessage = "StreamBuildComplete, Input stream unassugned.";

            // A caller woken this way sees its wait succeed and is then judged by DataResult and
            // Data.
            _auto_reset_data.ErrorAutoReset.Set();
            _auto_reset_data.BinaryAutoReset.Set();

            return result;
        }



      

        /// <summary>
        /// Scans stdout in 2000-byte reads and keeps the marker state across reads in SOI_found and
        /// EOI_found. Bytes from a start marker up to its end marker build up in STR; at each end
        /// marker the image is stored and BinaryAutoReset is set. The loop ends when a read returns
        /// nothing (ffmpeg closed stdout) or the stop flag is set.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            BinaryReader BR = (BinaryReader)state;
            MemoryStream STR = new MemoryStream();
            byte[] buffer = new byte[] { };

            try
            {
                bool SOI_found = false;
                bool EOI_found = false;
                // A start marker can be split across two 2000-byte reads. The last byte of an
                // image in progress, or a trailing FF between images, is held back here and put
                // in front of the next read, so the pair is still seen.
                byte? remainder_byte = null;
                do
                {
                    // ReadBytes returns only after 2000 bytes have arrived or the stream has
                    // ended. An end marker is therefore seen only after enough later output has
                    // come in, or after ffmpeg exits.
                    buffer = BR.ReadBytes(2000);

                    MemoryStream s = new MemoryStream();

                    // Example: one read ends with FF held back and the next begins D8 01. The
                    // merged buffer FF D8 01 lets the pair test below find the start marker.
                    if (remainder_byte.HasValue)
                    {
                        s.WriteByte(remainder_byte.Value);
                        s.Write(buffer, 0, buffer.Length);
                        buffer = s.ToArray();

                        remainder_byte = null;
                    }

                    for (int i = 0; i < buffer.Length; i++)
                    {


                        // A pair needs index i+1, so the last byte of a buffer can never start a
                        // pair here. That is why it is held back as remainder_byte.
                        if (buffer.Length > (i + 1))
                        {
                            // FF D8 opens an image and cancels any pending end.
                            if (buffer[i] == 0xFF && buffer[i + 1] == 0xD8)
                            {
                                SOI_found = true;
                                EOI_found = false;
                            }
                             
                            else if (buffer[i] == 0xFF & buffer[i + 1] == 0xD9)
                            {
                                // FF D9 closes the image. It is handled in the EOI branch below on
                                // this same i, where FF is at i and D9 at i+1.
                                SOI_found = false;
                                EOI_found = true;
                            }
                            
                        }


                        // Inside an image every byte is copied. The last byte is held back rather
                        // than written, because writing it and also putting it in front of the
                        // next read would duplicate it.
                        if (SOI_found)
                        {
                            if (i == (buffer.Length - 1)) // Keep last byte for the next read
                            {
                                remainder_byte = buffer[i]; 
                            }
                            else
                                STR.WriteByte(buffer[i]);
                        }
                        else if (EOI_found)
                        {
                            // The pair test guaranteed that i+1 is in range, so both marker bytes
                            // are written here.
                            STR.WriteByte(buffer[i]);
                            STR.WriteByte(buffer[i + 1]);
                          
                            // A bare end marker with no image before it leaves only 2 bytes, and
                            // that is reported as an empty image.
                            if (STR.Length > 2)
                            {
                                // Data is assigned before the event is set, so a woken caller
                                // reads the new image.
                                _auto_reset_data.Data = STR.ToArray();

                                _auto_reset_data.DataResult = true;


                            }
                            else
                                _auto_reset_data.Data = new byte[0];

                            // A new stream for the next image. Bytes between an end marker and the
                            // next start marker are never copied.
                            STR = new MemoryStream();

                            // Steps past the D9 that was just written so it is not scanned again.
                            i = i + 1;

                            EOI_found = false;

                             
                            // Set for a real image and for an empty one alike, so
                            // StreamBuildVOPAdd can tell Success from NoFrameParsed.
                            _auto_reset_data.BinaryAutoReset.Set();

                        }
                        else if (i == (buffer.Length - 1) && buffer[i] == 0xFF) // Keep a possible start marker byte
                        {
                            // If the next read does not begin with D8, this FF is just scanned
                            // again outside an image and dropped.
                            remainder_byte = buffer[i];
                        }
                    }

                }
                while (buffer.Length != 0 && (!_stop_called));

            }
            catch (System.Exception exp)
            {
                // Any read failure, including a reader closed by Close, ends the loop. The message
                // is kept and ErrorAutoReset is set.
                _auto_reset_data.DataString = "ERROR,  _ReadBinaryData Exception, " + exp.Message;

                _auto_reset_data.ErrorAutoReset.Set();

            }
            // Set on every exit so a waiting caller is not held for its full timeout.
            _auto_reset_data.BinaryAutoReset.Set();

        }

        private void _Extractbytes(byte[] buffer, byte[] marker_start, byte[] marker_end, byte[] buffer_remainder)
        {

        }

        /// <summary>
        /// The same marker scan, but an unfinished image is carried over by putting all of its
        /// bytes in front of the next read and scanning them again. Bytes outside an image are not
        /// carried, and a bare end marker leaves Data unchanged.
        /// </summary>
        private void _ReadBinaryDataOld(object state)
        {
            BinaryReader BR = (BinaryReader)state;
            MemoryStream STR = new MemoryStream();
            byte[] buffer = new byte[] { };

            try
            {
                bool SOI_found = false;
                bool EOI_found = false;

                do
                {
                    buffer = BR.ReadBytes(2000);

                    STR.Write(buffer, 0, buffer.Length);


                    // Example: 1500 bytes of an unfinished image plus a 2000-byte read give a
                    // 3500-byte buffer to scan.
                    buffer = STR.ToArray();

                    // The carried bytes are copied again during the scan, because SOI_found is
                    // still true or is set again by their leading FF D8.
                    STR = new MemoryStream();

                    for (int i = 0; i < buffer.Length; i++)
                    {


                        if (buffer.Length > (i + 1))
                        {
                            if (buffer[i] == 0xFF && buffer[i + 1] == 0xD8)
                            {
                                SOI_found = true;
                                EOI_found = false;
                            }

                            else if (buffer[i] == 0xFF & buffer[i + 1] == 0xD9)
                            {
                                SOI_found = false;
                                EOI_found = true;
                            }

                        }


                        if (SOI_found)
                        {
                            STR.WriteByte(buffer[i]);
                        }
                        else if (EOI_found)
                        {
                            STR.WriteByte(buffer[i]);
                            STR.WriteByte(buffer[i + 1]);

                            if (STR.Length > 2)
                            {
                                _auto_reset_data.Data = STR.ToArray();

                                _auto_reset_data.DataResult = true;


                            }

                            STR = new MemoryStream();

                            i = i + 1;

                            EOI_found = false;


                            _auto_reset_data.BinaryAutoReset.Set();

                        }
                    }

                }
                while (buffer.Length != 0 && (!_stop_called));

            }
            catch (System.Exception exp)
            {
                _auto_reset_data.DataString = "ERROR,  _ReadBinaryData Exception, " + exp.Message;

                _auto_reset_data.ErrorAutoReset.Set();

            }
            _auto_reset_data.BinaryAutoReset.Set();

        }


        /// <summary>
        /// Reads stderr line by line and drops the text, so the pipe never fills. It stops at the
        /// end of the stream, on a read error, or once the stop flag is seen after a line, and sets
        /// ErrorAutoReset on the way out.
        /// </summary>
        private void _ReadConsoleOutput( object state )
        {
            StreamReader ERROR = (StreamReader)state;
            try
            {
                do
                {
                    string outmessage = ERROR.ReadLine();

                }
                while ((!ERROR.EndOfStream) && (!_stop_called));

                ERROR.Close();

            }
            catch (System.Exception exp)
            {
                _auto_reset_data.DataString = "ERROR, " + exp.Message;

            }
            _auto_reset_data.ErrorAutoReset.Set();

        }

    }


    /// <summary>
    /// Producer and consumer are split here: AddVOP writes to ffmpeg and returns at once, the
    /// reader thread queues each finished image, and GetImage takes them off the queue. Images are
    /// not matched to the chunks that produced them.
    /// </summary>
    public class M4VSequenceParser2 : LoggingBase
    {
        volatile bool _stop_called = false;

        public string ErrorMessage { get; set; }
        Process nprocess = new Process();

        /// <summary>
        /// Filled by the reader thread. Its size is kept in check only when GetImage(bool) trims
        /// it.
        /// </summary>
        ConcurrentQueue<byte[]> _data = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();

        StreamReader _error_stream;
        BinaryWriter _binary_writer;
        BinaryReader _binary_reader;

        /// <summary>
        /// The trim limit for GetImage(bool). The reader thread itself never checks it.
        /// </summary>
        int _max_images_to_queue = 30;

        public int ParseTimeout
        {
            get
            {
                return _ParseTimeout;
            }
            set
            {
                _ParseTimeout = value;
            }
        }
        int _ParseTimeout = 1000;

        public void Initialize(string ffmpeg_exe)
        {
            string arguments = string.Empty;

            bool ffmpeg_found = true;
            _stop_called = false;

            // Without -f, ffmpeg probes the input format from the piped bytes. -vsync 2 asks for
            // variable-rate output, so frames are not duplicated to fill a fixed rate.
            arguments = " -vcodec mpeg4 -i pipe: -vsync 2 -q:v 2 -f image2pipe -";




            FFMPEGResource resource = new FFMPEGResource();

            if (string.IsNullOrWhiteSpace(ffmpeg_exe)) ffmpeg_found = resource.ExtractFFMPEG(out ffmpeg_exe);

            

            if (ffmpeg_found)
            {
                nprocess.StartInfo.FileName = ffmpeg_exe;
                nprocess.StartInfo.Arguments = arguments;
                nprocess.EnableRaisingEvents = false;
                nprocess.StartInfo.UseShellExecute = false;
                nprocess.StartInfo.CreateNoWindow = true;
                nprocess.StartInfo.RedirectStandardInput = true;
                nprocess.StartInfo.RedirectStandardOutput = true;
                nprocess.StartInfo.RedirectStandardError = true;

                ffmpeg_found = nprocess.Start();

                if (ffmpeg_found)
                {
                    _error_stream = nprocess.StandardError;
                    _binary_writer = new BinaryWriter(nprocess.StandardInput.BaseStream);
                    _binary_reader = new BinaryReader(nprocess.StandardOutput.BaseStream);

                    Thread thd = new Thread(new ParameterizedThreadStart(_ReadBinaryData));
                    thd.Start(_binary_reader);

                    // stderr is drained on the pool for the same reason as in M4VSequenceParser: a
                    // full pipe would stall ffmpeg.
                    ThreadPool.QueueUserWorkItem(_ReadConsoleOutput, _error_stream);
                }
            }

        }
        /// <summary>
        /// Takes the oldest image, or an empty array if none is queued, then drops the oldest
        /// entries until at most 30 remain, or 2 when clear_buffer is true. Example: with 40
        /// queued, one image is returned and 9 are dropped, leaving 30; with clear_buffer, 37 are
        /// dropped, leaving 2.
        /// </summary>
        public byte[] GetImage(bool clear_buffer = false)
        {
            byte[] result = new byte[] { };

            // TryDequeue sets the out value to null when the queue is empty, so the empty array is
            // assigned again.
            if (_data.TryDequeue(out result) == false)
                result = new byte[] { };


            int max_buffer = _max_images_to_queue;
            if (clear_buffer) max_buffer = 2;


            while(_data.Count > max_buffer)
            {
                byte[] discarded;
                _data.TryDequeue(out discarded);
            }

            return result;
        }

        /// <summary>
        /// Drains only as many items as were counted at the start; images the reader adds meanwhile
        /// wait for the next call. A call written as GetImage() binds to this overload, because C#
        /// prefers a candidate that needs no default arguments.
        /// </summary>
        public List<byte[]> GetImage()
        {
            List<byte[]> result = new List<byte[]>();

            int max_buffer = _max_images_to_queue;

            int count = _data.Count;

            for (int i = 0; i < count; i++)
            {
                byte[] item;

                if (_data.TryDequeue(out item))
                    result.Add(item);
            }

            return result;
        }



        /// <summary>
        /// Returns false for an empty chunk or a failed write. Before Initialize the writer is null
        /// and the exception is caught, so false comes back. A null array throws before the try.
        /// </summary>
        public bool AddVOP(byte[] data)
        { 


            bool result = false;
             
            if (data.Length != 0)
            {
                try
                {
                   
                    _binary_writer.Write(data);
                    _binary_writer.Flush();

                    result = true;


                   
                }
                catch (System.Exception)
                {
                     
                }

              
            }

            return result;
        }
        /// <summary>
        /// Closing stdin lets ffmpeg finish. The reader thread ends when its read fails or the
        /// stream ends, and no event is signalled here.
        /// </summary>
        public bool Close()
        {
            _stop_called = true;

            bool result = true;

            if (_binary_writer != null)
            {
                _binary_writer.Close();

                if (_binary_reader != null) _binary_reader.Close();
                
                try
                {
                    nprocess.Close();
                }
                catch (System.Exception)
                {
                }

            }
            else
                ErrorMessage = "StreamBuildComplete, Input stream unassugned.";
             
            return result;
        }



        /// <summary>
        /// Each finished image longer than 2 bytes is queued. An unfinished image is carried to the
        /// next read by putting its bytes in front, as in _ReadBinaryDataOld. Any exception ends
        /// the thread silently and keeps the queue as it is.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
             
            BinaryReader BR = (BinaryReader)state;
            MemoryStream STR = new MemoryStream();
            byte[] buffer = new byte[] { };

            try
            {
                bool SOI_found = false;
                bool EOI_found = false;

                do
                {
                    buffer = BR.ReadBytes(2000);

                    STR.Write(buffer, 0, buffer.Length);
                    // The unfinished image from the last read followed by the new bytes, which are
                    // then scanned together.
                    buffer = STR.ToArray();
                    STR = new MemoryStream();

                    for (int i = 0; i < buffer.Length; i++)
                    { 

                        if (buffer.Length > (i + 1))
                        {
                            if (buffer[i] == 0xFF && buffer[i + 1] == 0xD8)
                            {
                                SOI_found = true;
                                EOI_found = false;
                            }
                             
                            else if (buffer[i] == 0xFF & buffer[i + 1] == 0xD9)
                            {
                                SOI_found = false;
                                EOI_found = true;
                            }
                            
                        }


                        if (SOI_found)
                        {
                            STR.WriteByte(buffer[i]); 
                        }
                        else if (EOI_found)
                        {
                            STR.WriteByte(buffer[i]);
                            STR.WriteByte(buffer[i + 1]);
                          
                            // A bare FF D9 with no image before it gives only 2 bytes and is not
                            // queued.
                            if (STR.Length > 2)
                            {
                                _data.Enqueue(STR.ToArray());
                            }

                            STR = new MemoryStream();

                            // Skips the D9 that has already been written.
                            i = i + 1;

                            EOI_found = false;
                        }
                    }
                     
                }
                while (buffer.Length != 0 && (!_stop_called));

            }
            catch (System.Exception)
            {
             

            }
             
        }

        /// <summary>
        /// Sends each stderr line to Debug output. The line read ahead of the end check may be null
        /// on the last pass.
        /// </summary>
        private void _ReadConsoleOutput(object state)
        {
             
            StreamReader ERROR = (StreamReader)state;
           
            try
            {
                do
                {
                    string outmessage = ERROR.ReadLine();
                    Debug.WriteLine(outmessage);
                    
                }
                while ((!ERROR.EndOfStream) && (!_stop_called));

                ERROR.Close();

            }
            catch (System.Exception)
            {
           

            }
            
        }

    }

    /// <summary>
    /// Its shown code matches M4VSequenceParser2: the same ffmpeg arguments, the same queue
    /// trimming and the same marker scan feeding _data.
    /// </summary>
    public class M4VSequenceParser3 : LoggingBase
    {
        volatile bool _stop_called = false;

        public string ErrorMessage { get; set; }
        Process nprocess = new Process();

        ConcurrentQueue<byte[]> _data = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();

        StreamReader _error_stream;
        BinaryWriter _binary_writer;
        BinaryReader _binary_reader;

        int _max_images_to_queue = 30;

        public int ParseTimeout
        {
            get
            {
                return _ParseTimeout;
            }
            set
            {
                _ParseTimeout = value;
            }
        }
        int _ParseTimeout = 1000;

        public void Initialize(string ffmpeg_exe)
        {
            string arguments = string.Empty;

            bool ffmpeg_found = true;
            _stop_called = false;

            arguments = " -vcodec mpeg4 -i pipe: -vsync 2 -q:v 2 -f image2pipe -";




            FFMPEGResource resource = new FFMPEGResource();

            if (string.IsNullOrWhiteSpace(ffmpeg_exe)) ffmpeg_found = resource.ExtractFFMPEG(out ffmpeg_exe);

            

            if (ffmpeg_found)
            {
                nprocess.StartInfo.FileName = ffmpeg_exe;
                nprocess.StartInfo.Arguments = arguments;
                nprocess.EnableRaisingEvents = false;
                nprocess.StartInfo.UseShellExecute = false;
                nprocess.StartInfo.CreateNoWindow = true;
                nprocess.StartInfo.RedirectStandardInput = true;
                nprocess.StartInfo.RedirectStandardOutput = true;
                nprocess.StartInfo.RedirectStandardError = true;

                ffmpeg_found = nprocess.Start();

                if (ffmpeg_found)
                {
                    _error_stream = nprocess.StandardError;
                    _binary_writer = new BinaryWriter(nprocess.StandardInput.BaseStream);
                    _binary_reader = new BinaryReader(nprocess.StandardOutput.BaseStream);

                    Thread thd = new Thread(new ParameterizedThreadStart(_ReadBinaryData));
                    thd.Start(_binary_reader);

                    ThreadPool.QueueUserWorkItem(_ReadConsoleOutput, _error_stream);
                }
            }

        }
        /// <summary>
        /// Returns the oldest image, then trims the queue to 30 entries, or 2 when clear_buffer is
        /// set.
        /// </summary>
        public byte[] GetImage(bool clear_buffer = false)
        {
            byte[] result = new byte[] { };

            if (_data.TryDequeue(out result) == false)
                result = new byte[] { };


            int max_buffer = _max_images_to_queue;
            if (clear_buffer) max_buffer = 2;


            while(_data.Count > max_buffer)
            {
                byte[] discarded;
                _data.TryDequeue(out discarded);
            }

            return result;
        }

        /// <summary>
        /// Drains a snapshot of the queue count; later arrivals stay queued.
        /// </summary>
        public List<byte[]> GetImage()
        {
            List<byte[]> result = new List<byte[]>();

            int max_buffer = _max_images_to_queue;

            int count = _data.Count;

            for (int i = 0; i < count; i++)
            {
                byte[] item;

                if (_data.TryDequeue(out item))
                    result.Add(item);
            }

            return result;
        }



        /// <summary>
        /// False for an empty chunk or when the write throws, including before Initialize has
        /// created the writer.
        /// </summary>
        public bool AddVOP(byte[] data)
        { 


            bool result = false;
             
            if (data.Length != 0)
            {
                try
                {
                   
                    _binary_writer.Write(data);
                    _binary_writer.Flush();

                    result = true;


                   
                }
                catch (System.Exception)
                {
                     
                }

              
            }

            return result;
        }
        /// <summary>
        /// Stops the readers by setting the flag and closing both pipe wrappers; always returns
        /// true.
        /// </summary>
        public bool Close()
        {
            _stop_called = true;

            bool result = true;

            if (_binary_writer != null)
            {
                _binary_writer.Close();

                if (_binary_reader != null) _binary_reader.Close();
                
                try
                {
                    nprocess.Close();
                }
                catch (System.Exception)
                {
                }

            }
            else
                ErrorMessage = "StreamBuildComplete, Input stream unassugned.";
             
            return result;
        }



        private void _ReadBinaryData(object state)
        {
             
            BinaryReader BR = (BinaryReader)state;
            MemoryStream STR = new MemoryStream();
            byte[] buffer = new byte[] { };

            try
            {
                bool SOI_found = false;
                bool EOI_found = false;

                do
                {
                    // Blocks until 2000 bytes arrive or stdout ends.
                    buffer = BR.ReadBytes(2000);

                    STR.Write(buffer, 0, buffer.Length);
                    // The unfinished image carried from the last read comes first, then the new
                    // bytes.
                    buffer = STR.ToArray();
                    STR = new MemoryStream();
                    

                    for (int i = 0; i < buffer.Length; i++)
                    { 

                        if (buffer.Length > (i + 1))
                        {
                               
                            if (buffer[i] == 0xFF && buffer[i + 1] == 0xD8)
                            {
                                SOI_found = true;
                                EOI_found = false;
                            }
                             
                            else if (buffer[i] == 0xFF & buffer[i + 1] == 0xD9)
                            {
                                SOI_found = false;
                                EOI_found = true;
                            }
                            
                        }


                        if (SOI_found)
                        {
                           
                            STR.WriteByte(buffer[i]); 
                        }
                        else if (EOI_found)
                        {
                            
                            STR.WriteByte(buffer[i]);
                            STR.WriteByte(buffer[i + 1]);
                          
                            // A bare end marker, 2 bytes long, is not queued.
                            if (STR.Length > 2)
                            {
                                _data.Enqueue(STR.ToArray());
                            }

                            STR = new MemoryStream();

                            i = i + 1;

                            EOI_found = false;
                        }
                    }
                     
                }
                while (buffer.Length != 0 && (!_stop_called));

            }
            catch (System.Exception)
            {
             

            }
             
        }

        /// <summary>
        /// Drains stderr to Debug output until it ends or Close is seen.
        /// </summary>
        private void _ReadConsoleOutput(object state)
        {
             
            StreamReader ERROR = (StreamReader)state;
           
            try
            {
                do
                {
                    string outmessage = ERROR.ReadLine();
                    Debug.WriteLine(outmessage);
                    
                }
                while ((!ERROR.EndOfStream) && (!_stop_called));

                ERROR.Close();

            }
            catch (System.Exception)
            {
           

            }
            
        }

    }



    /// <summary>
    /// Keeps one M4VStreamBuffer per connection id and rebuilds it when the requested resolution
    /// changes. One lock covers every connection, so all calls run one at a time.
    /// </summary>
    public class MP4StreamServer
    {
        object _sync_packet_request = new object();
        /// <summary>
        /// Maps each connection id to the resolution its current buffer was built for.
        /// </summary>
        Dictionary<string, int> _last_transmit_resolution = new Dictionary<string, int>();
        Dictionary<string, M4VStreamBuffer> _m4builder = new Dictionary<string, M4VStreamBuffer>();

        public int GOPLength { get; set; }

        /// <summary>
        /// An empty image returns an empty list and leaves last_packetid and all state untouched.
        /// Otherwise the image is added to the connection's buffer. last_packetid -2 returns only
        /// the header and sets -1; any other value asks GetFrame for VOPs and moves last_packetid
        /// to the ID of the last one returned.
        /// </summary>
        public List<byte[]> GetNextVOPs(string connectionid, byte[] image_to_add, ref int last_packetid, int resolution)
        {
            System.Diagnostics.Debug.WriteLine("packet id received " + last_packetid.ToString());


            System.Diagnostics.Debug.WriteLine("MP4Streamer connection id : " + connectionid + ",  last packet id : " + last_packetid.ToString());

            List<byte[]> result = new List<byte[]>();

            if (image_to_add.Length != 0)
            {
                lock (_sync_packet_request)
                {

                    // Seeding -1 makes the first call with any other resolution take the rebuild
                    // path below. With resolution -1, the plain buffer from the next line is kept
                    // without GOPLength or OutputSize being set.
                    if (_last_transmit_resolution.ContainsKey(connectionid) == false) _last_transmit_resolution[connectionid] = -1;

                    if (_m4builder.ContainsKey(connectionid) == false) _m4builder[connectionid] = new M4VStreamBuffer();

                    // The old buffer is closed and set to null, so the block below builds a new
                    // one sized for the new resolution.
                    if (resolution != _last_transmit_resolution[connectionid])
                    {
                        if (_m4builder[connectionid] != null)
                        {
                            _m4builder[connectionid].Close();
                            _m4builder[connectionid] = null;
                        }

                    }


                    if (_m4builder[connectionid] == null)
                    {
                        _m4builder[connectionid] = new M4VStreamBuffer();
                        // GOPLength is copied when the buffer is built, so a later change reaches
                        // only buffers built after it.
                        _m4builder[connectionid].GOPLength = GOPLength;
                        _last_transmit_resolution[connectionid] = resolution;
                        _m4builder[connectionid].OutputSize = General.ParseResolution(General.GetSupportedResolution(resolution), new Size(640, 480));
                    }

                     

                    _m4builder[connectionid].AddImage(image_to_add);

                    // A client passes -2 to get the header, which then sets last_packetid to -1
                    // for its next call.
                    if (last_packetid == -2)  //send header
                    {
                        byte[] header = _m4builder[connectionid].GetHeader();

                        result.Add(header);

                        System.Diagnostics.Debug.WriteLine(" header length " + header.Length.ToString());

                        last_packetid = -1;
                    }
                    else
                    {
                        List<M4VStreamBuffer.VOPPacket> vops = _m4builder[connectionid].GetFrame(last_packetid);
                        for (int i = 0; i < vops.Count; i++)
                        {
                            result.Add(vops[i].Data);
                        }
                        // When GetFrame returns nothing, last_packetid is left as it was, so the
                        // next call asks from the same point.
                        if (vops.Count > 0) last_packetid = vops[vops.Count - 1].ID;

                        System.Diagnostics.Debug.WriteLine("VOPs sent " + vops.Count.ToString());
                        System.Diagnostics.Debug.WriteLine("last packet id send " + last_packetid.ToString());
                    }
                    
                }

            }

            return result;
        }

        public MP4StreamServer()
        {
            // The default copied into each new M4VStreamBuffer.
            GOPLength = 15;
        }

    }

    /// <summary>
    /// Callers enqueue chunks without blocking. A 1 ms timer feeds them one per tick through the
    /// blocking M4VSequenceParser and raises M4VParseResult on the timer's pool thread. _is_busy
    /// keeps ticks that overlap from using the parser at the same time.
    /// </summary>
    public class M4VSequenceParserQueued 
    {
        public string ErrorMessage { get; set; }

        M4VSequenceParser _parser = new M4VSequenceParser();

        public event EventHandler<M4VParseResultEventArgs> M4VParseResult;

        ConcurrentQueue<IncomingData> _incoming_queue = new System.Collections.Concurrent.ConcurrentQueue<IncomingData>();

        Timer _t_incoming;

        /// <summary>
        /// 0 means idle and 1 means a tick holds the parser. It is taken with
        /// Interlocked.CompareExchange.
        /// </summary>
        int _is_busy = 0;

        public void Initialize(string ffmpeg_exe)
        {
            _parser.Initialize(ffmpeg_exe);

            // Due after 1 ms and repeating every 1 ms. Threading timer callbacks run on pool
            // threads and can overlap, which is why _t_cb checks _is_busy.
            _t_incoming = new Timer(_t_cb, null, 1, 1);
        }


        /// <summary>
        /// state is passed back untouched in the event args so the caller can match a result to its
        /// chunk.
        /// </summary>
        public void StreamBuildVOPAdd(byte[] data, object state)
        {
            IncomingData item = new IncomingData(data,state);

            _incoming_queue.Enqueue(item);
        }

        void _t_cb(object state)
        {
            // Changes 0 to 1 as one atomic step. Example: tick A turns 0 into 1 and works; tick B,
            // arriving meanwhile, sees 1 and returns without doing anything.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                IncomingData item = null ;

                if (_incoming_queue.TryDequeue(out item))
                {
                    byte[] frame_data = new byte[] { };
                    // Blocks this tick for up to the parser's ParseTimeout, so only one chunk is
                    // handled per busy period.
                    FFMPEGResult result = _parser.StreamBuildVOPAdd(item.Data, out frame_data);

                    // A local copy, so a handler removed between the null check and the call
                    // cannot lead to a call on null.
                    EventHandler<M4VParseResultEventArgs> temp = M4VParseResult;

                    if (temp != null)
                    {
                        M4VParseResultEventArgs args = new M4VParseResultEventArgs();
                        
                        args.FrameData = frame_data;
                        args.Result = result;
                        args.State = item.State;
                        args.VOPData = item.Data;
                        // The number of chunks still waiting after this one.
                        args.QueueCount = _incoming_queue.Count;
                        args.ErrorMessage = _parser.ErrorMessage;

                        // The handler runs while _is_busy is still 1, so a slow handler holds back
                        // the next chunk.
                        temp(this, args);
                    }

                }

                _is_busy = 0;
            

            }

        }
        public void Close()
        {
            // -1 for both times disables the timer; chunks still queued are not processed. A tick
            // already inside the parser is woken by the events Close sets.
            _t_incoming.Change(-1, -1);
            _parser.Close();
        }

        /// <summary>
        /// Pairs a queued chunk with the caller's state object.
        /// </summary>
        class IncomingData
        {
            public object State { get; set; }
            public byte[] Data { get; set; } 

            public IncomingData() { }
            public IncomingData(byte[] data, object state)
            {
                Data = data;
                State = state;
            }
        }
        /// <summary>
        /// FrameData is an empty array unless Result is Success; VOPData is the chunk that was sent
        /// in.
        /// </summary>
        public class M4VParseResultEventArgs:EventArgs
        {
            public FFMPEGResult Result { get; set; }
            public byte[] FrameData { get; set; }
            public object State  { get; set;}
            public byte[] VOPData { get; set; }
            public int QueueCount { get; set; }
            public string ErrorMessage { get; set; }
        }

    }

    /// <summary>
    /// Decodes one frame by starting a new ffmpeg for each call and feeding it a header plus the
    /// object planes needed to reach that frame.
    /// </summary>
    public class M4VParser
    {
        /// <summary>
        /// vop[0] is always sent first as the header, and display_frame selects vop[display_frame +
        /// 1], so display_frame + 2 must not exceed vop.Count. Example: with 10 entries,
        /// display_frame 8 uses vop[9]. The result is true only when stderr reports frame
        /// FrameCount and stdout yielded a non-empty image.
        /// </summary>
        public bool MemoryBufferedGetFrame(List<byte[]> vop, int display_frame, AutoResetData ardata)
        {
            bool result = false;
            // readERROR_Threaded compares the last frame number ffmpeg reports with this value, 1,
            // which matches -vframes 1.
            ardata.FrameCount = 1;
            string time = string.Empty;

            if ((display_frame + 2) <= vop.Count)
            {
                int seek_time=0;

                ObjectPlaneParser parser = new ObjectPlaneParser();

                List<byte[]> sequence = new List<byte[]>();

                sequence.Add(vop[0]);

                // An I-VOP decodes without earlier frames, so only it follows the header.
                if (parser.GetVOPType(vop[display_frame + 1]) == ObjectPlaneParser.VOPType.I_VOP)
                {
                    sequence.Add(vop[display_frame + 1]);
                }
                else
                {


                        parser.GetVOPSequence(vop);

                        // The returned index is used directly into vop. Example: i_vop 5 with
                        // display_frame 8 sends vop[5] through vop[9]. When it is -1, only the
                        // header is sent and seek_time stays 0.
                        int i_vop = parser.GetNearestIVOPIndex(display_frame, out seek_time);
                        if (i_vop > -1)
                        {
                            for (int i = i_vop; i < (display_frame + 2); i++)
                            {
                                sequence.Add(vop[i]);
                            }

                        }
                    
                }

                Process nprocess = new Process();



                // A bare "ffmpeg.exe" is left to the system's executable search.
                nprocess.StartInfo.FileName = string.IsNullOrEmpty(ardata.FFMPEGFileName) ? "ffmpeg.exe" : ardata.FFMPEGFileName;
                // -ss comes after -i, so it works on the output: frames before that point are
                // decoded and thrown away, and ffmpeg reads the bare number as seconds. -vframes 1
                // stops after one image, written to stdout.
                nprocess.StartInfo.Arguments = " -f m4v -vcodec mpeg4 -i pipe: -vframes 1 -ss " + seek_time.ToString() + " -f image2 -";

                nprocess.EnableRaisingEvents = false;
                nprocess.StartInfo.UseShellExecute = false;
                nprocess.StartInfo.CreateNoWindow = true;
                nprocess.StartInfo.RedirectStandardInput = true;
                nprocess.StartInfo.RedirectStandardOutput = true;
                nprocess.StartInfo.RedirectStandardError = true;

                // Measures only Process.Start, in 100 ns ticks, for Debug output.
                DateTime t1 = DateTime.UtcNow;
                result = nprocess.Start();
                TimeSpan ts = new TimeSpan();
                DateTime t2 = DateTime.UtcNow;
                ts = t2 - t1;
                time = ts.Ticks.ToString();

                Debug.WriteLine("Extract Frame Speed : " + time);

                if (result)
                {
                    StreamReader ERROR = nprocess.StandardError;
                    BinaryWriter BW = new BinaryWriter(nprocess.StandardInput.BaseStream);
                    BinaryReader BR = new BinaryReader(nprocess.StandardOutput.BaseStream);
                    ardata.BinaryOutputStream = BR;
                    ardata.ErrorOutputStream = ERROR;


                    // Both readers run while the writes below happen, so neither output pipe fills
                    // and blocks ffmpeg mid-input.
                    Thread readbr = new Thread(new ParameterizedThreadStart(readBR_Data_Threaded));
                    readbr.Start(ardata);
                    Thread readerrorthread = new Thread(new ParameterizedThreadStart(readERROR_Threaded));
                    readerrorthread.Start(ardata);



                    for (int i = 0; i < sequence.Count; i++)
                    {
                        try
                        {
                            // The first write that fails ends the loop.
                            BW.Write(sequence[i]);
                        }
                        catch (System.Exception)
                        {
                            result = false;
                            break;
                        }
                    }

                    BW.Flush();

                    // Closing stdin gives ffmpeg the end of its input, so it finishes decoding and
                    // exits, which ends both reader loops.
                    BW.Close();

                    nprocess.Close();

                    // These waits only bound the time spent waiting for each reader, up to 10 s
                    // apiece. The result is then taken from DataResult and Data.
                    result = ardata.BinaryAutoReset.WaitOne(10 * 1000);
                    result = ardata.ErrorAutoReset.WaitOne(10 * 1000);

                    readbr = null;
                    readerrorthread = null;
                    result = ardata.DataResult;
                    // Both conditions must hold: the frame count on stderr matched, and the stdout
                    // image is not empty.
                    if (result) result = (ardata.Data.Length != 0);
                }
                else
                    ardata.DataString = "FFMPEG Failed to start.";
            }
            else
                ardata.DataString = "Selected frame not found, " + display_frame.ToString();

            return result;
        }


        /// <summary>
        /// Reads all of stdout in 8000-byte pieces until it ends. Data is replaced only when
        /// something arrived, otherwise it keeps its starting empty array. The event is set either
        /// way.
        /// </summary>
        void readBR_Data_Threaded(object state)
        {
            AutoResetData _ardata = (AutoResetData)state;
            BinaryReader BR = _ardata.BinaryOutputStream;
            MemoryStream MS = new MemoryStream();
            byte[] buffer = new byte[] { };

            try
            {
                do
                {
                    buffer = BR.ReadBytes(8000);
                    MS.Write(buffer, 0, buffer.Length);

                }
                while (buffer.Length != 0);
            }
            catch (System.Exception exp)
            {
                Debug.WriteLine("FFMPEG Erro : " + exp.Message);
            }



            BR.Close();


            if (MS.Length > 0)
            {
                _ardata.Data = MS.ToArray();
            }
            _ardata.BinaryAutoReset.Set();

        }

        /// <summary>
        /// Builds up stderr text and notes the frame number from each progress line that
        /// Utility.ParseFrameNumber accepts, clearing the text whenever one is found. DataString
        /// therefore holds what came after the last progress line, and DataResult records whether
        /// the last frame number equalled FrameCount.
        /// </summary>
        void readERROR_Threaded(object state)
        {
            string error_string = string.Empty;
            int frame_number_cached = 0;

            AutoResetData _ardata = (AutoResetData)state;
            StreamReader ERROR = _ardata.ErrorOutputStream;

            do
            {
                string outmessage = ERROR.ReadLine();

                // A null ReadLine result at the end adds only a newline, because concatenating
                // null gives an empty string.
                error_string = error_string + outmessage + Environment.NewLine;

                int frame_number = 0;

                if (Utility.ParseFrameNumber(outmessage, out frame_number))
                {
                    frame_number_cached = frame_number;
                    error_string = string.Empty;
                }

                // The whole text is cleared once it passes 200 characters. Example: three
                // 80-character lines come to over 240 characters with their newlines and are all
                // dropped.
                if (error_string.Length > 200)
                    error_string = string.Empty;
            }
            while (!ERROR.EndOfStream);

             

            _ardata.DataString = error_string;

             

            // Example: with FrameCount 1, a last progress line reporting frame 1 gives true, and
            // no progress line at all leaves 0 and gives false.
            if (frame_number_cached == _ardata.FrameCount)
                _ardata.DataResult = true;
            else
                _ardata.DataResult = false;


            _ardata.ErrorAutoReset.Set();

        }


        /// <summary>
        /// Shared by MemoryBufferedGetFrame and its two reader threads for a single call. Both
        /// events start unsignalled, and a new instance per call keeps an earlier call's Data from
        /// being read as this call's image.
        /// </summary>
        public class AutoResetData
        {
            public string DataString { get; set; }
            public bool DataResult { get; set; }
            public byte[] Data { get; set; }
            public AutoResetEvent BinaryAutoReset { get; set; }
            public AutoResetEvent ErrorAutoReset { get; set; }
            public int FrameCount { get; set; }

            public BinaryReader BinaryOutputStream { get; set; }
            public StreamReader ErrorOutputStream { get; set; }

            public string FFMPEGFileName { get; set; }

            public AutoResetData()
            {
                _AutoResetData(string.Empty);
            }

            /// <summary>
            /// An empty FFMPEGFileName makes MemoryBufferedGetFrame fall back to "ffmpeg.exe".
            /// </summary>
            void _AutoResetData(string ffmpeg_filename)
            {
                FFMPEGFileName = ffmpeg_filename;
                DataString = string.Empty;
                DataResult = false;
                Data = new byte[] { };
                BinaryAutoReset = new AutoResetEvent(false);
                ErrorAutoReset = new AutoResetEvent(false);
                FrameCount = 1;
            }


        }
    }
}
