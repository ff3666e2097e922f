/*
 * Runs an ffmpeg process that decodes a caller-supplied input into 16-bit mono PCM on standard
 * output and sends the bytes two ways: into a small bounded queue that callers drain with
 * GetNextSample, and, while local audio is on, into the nested WavePlayer for playback through
 * NAudio's WaveOut. Start builds the player, launches ffmpeg and queues two thread-pool workers,
 * one reading stdout in SampleRate-sized chunks and one logging stderr lines. Stop halts the
 * player, asks ffmpeg to quit by writing "q" to its stdin, and kills the process if repeated
 * requests fail. The reader thread and GetNextSample share the queue under _sync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Timer = System.Threading.Timer;
using NAudio.Wave;
using ValriRen.Utilities;

namespace ValriRen.NVR.FFMPEG
{
    public class WaveCapturePlayer : LoggingBase
    {
        /// <summary>
        /// Each Start creates a new player; until the first Start it is null, so Stop skips it.
        /// </summary>
        private WavePlayer _player = null;

        /// <summary>
        /// Null when ffmpeg is not running, including after a failed Start or after Stop.
        /// </summary>
        private Process _nprocess = null;
        private object _sync = new object();

        /// <summary>
        /// The reader thread reads this without a lock on each chunk, so a toggle applies from the
        /// next chunk on.
        /// </summary>
        private bool _local_audio = false;

        /// <summary>
        /// When the queue is full it is emptied rather than trimmed (see _ReadBinaryData).
        /// </summary>
        private Queue<byte[]> _stream_samples = new Queue<byte[]>();

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Must match the pcm_s16le and -ac 1 options passed in Start, so the player and
        /// GetWavePlayerSpecifications describe the bytes actually produced.
        /// </summary>
        private int _waveplayer_bits = 16;
        private int _waveplayer_channels = 1;
        /// <summary>
        /// Used both as ffmpeg's -ar value and as the byte count of each read, so at 8000 Hz an
        /// 8000-byte chunk holds 4000 16-bit samples, which is half a second.
        /// </summary>
        public int SampleRate { get; set; }

        public string ID { get; set; }

        /// <summary>
        /// Maximum number of queued chunks; with the defaults this is 5 chunks of 8000 bytes, about
        /// 2.5 seconds of audio.
        /// </summary>
        public int StreamSampleBufferSize { get; set; }

        public WaveCapturePlayer()
        {
            SampleRate = 8000;


            StreamSampleBufferSize = 5;

        }

        /// <summary>
        /// Returns the oldest queued chunk, or an empty array when none is waiting, so callers
        /// never get null.
        /// </summary>
        public byte[] GetNextSample()
        {
            byte[] _ret = new byte[0];

            lock (_sync)
            {
                if (_stream_samples.Count > 0)
                    _ret = _stream_samples.Dequeue();
            }

            return _ret;
        }

        public void TurnOnLocalAudio()
        {
            _local_audio = true;
        }

        public void TurnOffLocalAudio()
        {
            _local_audio = false;
        }

        public bool IsLocalAudioOn()
        {
            return _local_audio;
        }

        /// <summary>
        /// Describes the format of the chunks returned by GetNextSample so that a consumer can
        /// configure its playback.
        /// </summary>
        public Networking.WavePlayerSpecifications GetWavePlayerSpecifications()
        {
            Networking.WavePlayerSpecifications _ret = new Networking.WavePlayerSpecifications();

            _ret.SampleRate = SampleRate;
            _ret.Bits = _waveplayer_bits;
            _ret.Channels = _waveplayer_channels;

            return _ret;
        }
        /// <param name="ffmpeg_exe">Full path to ffmpeg.exe</param>
        public bool Start(string input_args, string ffmpeg_exe = "")
        {
            // Returns false and sets ErrorMessage when ffmpeg cannot be located or started.
            _WriteToLog(LogActivityType.Information, "Input Args : " + input_args);

            bool _started = true;

            // The player is built before ffmpeg is checked, and its timer starts firing at once.
            _player = new WavePlayer(SampleRate, _waveplayer_bits, _waveplayer_channels);

            FFMPEGResource _ffmr = new FFMPEGResource();

            // With no path given, ExtractFFMPEG supplies one through its out parameter, and its
            // result decides whether to go on.
            if (string.IsNullOrWhiteSpace(ffmpeg_exe))
                _started = _ffmr.ExtractFFMPEG(out ffmpeg_exe);

            if (_started)
            {
                try
                {
                    _nprocess = new Process();

                    _nprocess.StartInfo.FileName = ffmpeg_exe;
                    // Output options are WAV to stdout ("-"), one channel, SampleRate, 16-bit
                    // little-endian PCM and no video.
                    _nprocess.StartInfo.Arguments = (input_args + " -f wav -ac 1 -ar " + SampleRate.ToString() + " -acodec pcm_s16le -vn -");
                    _WriteToLog(LogActivityType.DebugData, "ffmpeg command : " + _nprocess.StartInfo.Arguments);

                    _nprocess.EnableRaisingEvents = false;
                    _nprocess.StartInfo.UseShellExecute = false;
                    _nprocess.StartInfo.CreateNoWindow = true;

                    // Stdin is redirected so that Stop can send "q"; stderr is drained by its own
                    // worker alongside stdout.
                    _nprocess.StartInfo.RedirectStandardInput = true;
                    _nprocess.StartInfo.RedirectStandardOutput = true;
                    _nprocess.StartInfo.RedirectStandardError = true;

                    _started = _nprocess.Start();
                    if (_started)
                    {
                        StreamReader _error_output_reader = _nprocess.StandardError;
                        BinaryReader _binary_data_reader = new BinaryReader(_nprocess.StandardOutput.BaseStream);
                        ThreadPool.QueueUserWorkItem(_StreamBuildReadERROR, _error_output_reader);
                        ThreadPool.QueueUserWorkItem(_ReadBinaryData, _binary_data_reader);
                    }
                    else
                    {
                        // Clearing the field makes Stop treat ffmpeg as not running.
                        _nprocess = null;
                        ErrorMessage = "Failed to start ffmpeg.exe process";
                        _WriteToLog(LogActivityType.Error, ErrorMessage);
                    }
                }
                catch (Exception __ex)
                {
                    _started = false;
                    _nprocess = null;
                    ErrorMessage = __ex.Message;
                    _WriteToLog(LogActivityType.Error, ErrorMessage);
                }
            }
            else
            {
                ErrorMessage = "Failed to create ffmpeg.exe instance.";
                _WriteToLog(LogActivityType.Error, ErrorMessage);
            }
            return _started;
        }

        public bool Stop()
        {
            // Turning local audio off first stops the reader from pushing more chunks into the
            // player.
            TurnOffLocalAudio();
            _WriteToLog(LogActivityType.Information, "Stop() called");

            bool _ret = false;

            if (_player != null)
                _player.Stop();

            // Returns false on every path; this early return covers the case where Start was never
            // called or failed.
            if (_nprocess == null)
                return _ret;

            _WriteToLog(LogActivityType.DebugData, "Stop() called, sending quit command q");
            _SendQuit();

            int _quit = 0;

            // After the first quit and 50 ms, it retries up to five times at 500 ms intervals,
            // about 2.55 s at most; _quit reaches 5 only when all five retries ran.
            System.Threading.Thread.Sleep(50);
            while (_nprocess.HasExited == false && _quit < 5)
            {
                _quit++;
                _SendQuit();
                System.Threading.Thread.Sleep(500);
            }

            if (_quit >= 5)
            {
                _nprocess.Kill();
                _WriteToLog(LogActivityType.DebugData, "Stop() called, quit command failed, terminating process");
            }

            // Setting the field to null after Close makes a second Stop return early.
            _nprocess.Close();
            _nprocess = null;

            return _ret;

        }

        private void _SendQuit()
        {
            try
            {
                // Failures writing to stdin, for example after ffmpeg has exited, are only logged.
                _nprocess.StandardInput.WriteLine("q\n");
            }
            catch (Exception __ex)
            {
                _WriteToLog(LogActivityType.DebugData, "Stop", __ex.Message);
            }
        }

        /// <summary>
        /// ReadBytes blocks until _size bytes arrive or the stream ends, so each chunk is full
        /// except possibly the last; an empty result means stdout has closed and ends the loop.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            BinaryReader _binary_data_reader = (BinaryReader)state;

            byte[] _data = new byte[0];

            int _size = SampleRate;

            try
            {


                do
                {
                    _data = _binary_data_reader.ReadBytes(_size);

                    if (_local_audio)
                    {
                        if (_data.Length != 0)
                            _player.AddSamples(_data);
                    }

                    if (_data.Length != 0)
                    {
                        lock (_sync)
                        {
                            // Clearing everything when the consumer falls behind drops the
                            // backlog, so GetNextSample resumes near live data instead of stale
                            // audio.
                            if (_stream_samples.Count >= StreamSampleBufferSize)
                                _stream_samples.Clear();

                            _stream_samples.Enqueue(_data);
                        }
                    }
                } while (_data.Length != 0);

            }
            catch (Exception __ex)
            {
                _WriteToLog(LogActivityType.Error, "_ReadBinaryData", __ex.Message);
            }

            // Closing the reader also closes ffmpeg's stdout stream.
            _binary_data_reader.Close();
        }

        private void _StreamBuildReadERROR(object state)
        {
            StreamReader _reader = (StreamReader)state;

            try
            {
                // EndOfStream is checked after each read, so the first line is read and logged
                // before any check is made.
                do
                {
                    string _line = _reader.ReadLine();
                    _WriteToLog(LogActivityType.DebugData, "_StreamBuildReadERROR", _line);
                } while (_reader.EndOfStream == false);
            }
            catch (Exception __ex)
            {
                _WriteToLog(LogActivityType.DebugData, "_StreamBuildReadERROR", __ex.Message);
            }
        }

        /// <summary>
        /// AddSamples queues chunks, and a 100 ms timer moves at most one chunk per tick into a
        /// BufferedWaveProvider with 20 s of capacity, starting WaveOut on the first tick where
        /// Init and Play succeed.
        /// </summary>
        public class WavePlayer
        {
            WaveFormat waveFormat = null;
            WaveOut _waveout = new WaveOut();

            /// <summary>
            /// Set to 1 through Interlocked so that a tick arriving while another is still running
            /// skips its work instead of running alongside it.
            /// </summary>
            int _is_busy = 0;
            bool _playing = false;

            Queue<byte[]> _buffer = new Queue<byte[]>();
            object _sync = new object();

            bool _stop = false;

            BufferedWaveProvider bufferedWaveProvider;

            System.Threading.Timer _t;

            public int SampleSize { get; set; }

            public WavePlayer(int rate, int bits, int channels)
            {
                // Here _t is still null, so this Stop only stops the field-initialised WaveOut;
                // _stop is then reset so that samples are accepted.
                Stop();
                _stop = false;
                _playing = false;
                SampleSize = rate;

                waveFormat = new WaveFormat(rate, bits, channels);

                bufferedWaveProvider = new BufferedWaveProvider(waveFormat);
                bufferedWaveProvider.BufferDuration = TimeSpan.FromSeconds(20);

                // At most ten chunks per second are drained, while the outer reader produces two
                // 8000-byte chunks per second at 8 kHz.
                _t = new Timer(_t_play, null, 100, 100);
            }

            public void Stop()
            {
                _stop = true;

                // Change(-1, -1) disables the timer, so no further chunks reach the provider.
                if (_t != null)
                    _t.Change(-1, -1);

                if (_waveout != null)
                    _waveout.Stop();

                lock (_sync)
                {
                    _buffer.Clear();
                }
            }

            public void AddSamples(byte[] array)
            {
                if (_stop == false)
                {
                    lock (_sync)
                    {
                        _buffer.Enqueue(array);

                        // Above 500 chunks the whole queue is dropped, which bounds its memory
                        // use.
                        if (_buffer.Count > 500)
                        {
                            _buffer.Clear();
                        }
                    }
                }
            }

            private bool IsBufferNearlyFull()
            {
                // At 8 kHz, 16-bit mono, 20 s is 320000 bytes, so the buffer counts as nearly full
                // once more than 312000 bytes are buffered.
                return bufferedWaveProvider != null && bufferedWaveProvider.BufferLength - bufferedWaveProvider.BufferedBytes < SampleSize;
            }

            private void _t_play(object state)
            {
                if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
                {

                    if (IsBufferNearlyFull() == false)
                    {
                        // The unlocked count check skips the lock when the queue is empty, and the
                        // count is checked again under the lock because AddSamples or Stop may
                        // change it in between.
                        if (_buffer.Count > 0)
                        {
                            byte[] _d = new byte[0];
                            lock (_sync)
                            {
                                if (_buffer.Count > 0)
                                    _d = _buffer.Dequeue();
                            }

                            bufferedWaveProvider.AddSamples(_d, 0, _d.Length);
                        }
                    }

                    if (_playing == false)
                    {
                        // Exceptions are swallowed and _playing stays false, so the next tick
                        // tries Init and Play again.
                        try
                        {
                            _waveout.Init(bufferedWaveProvider);
                            _waveout.Play();
                            _playing = true;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Releasing the busy flag lets the next tick do its work.
                    _is_busy = 0;
                }
            }
        }
    }
}
