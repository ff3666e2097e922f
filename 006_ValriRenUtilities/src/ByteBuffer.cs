using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections;
using System.Diagnostics;

namespace ValriRen.Utilities
{
    /// <summary>
    /// Receives the bytes held since the last flush and the same bytes as text.
    /// </summary>
    public delegate void OnDataFlushDelegate(byte[] data, string chars);

    public class ByteBuffer
    {
        #region Constants
        /// <summary>
        /// A size of 1 means any buffered byte is flushed on the next tick.
        /// </summary>
        private const int DEFAULT_MINIMUMFLUSHSIZE = 1;

        private const int DEFAULT_NOACTIVITYFLUSHTIMEOUT = 0;
        #endregion

        #region Events & Delegate
        public event OnDataFlushDelegate OnDataFlush;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the value in milliseconds elapsed with no activity to flush all current buffer.
        /// Negative values are set to 0.
        /// 
        /// Default value is 0.
        /// </summary>
        public int NoActivityFlushTimeOut { 
            get
            {
                return _NoActivityFlushTimeOut;
            }
            set
            {
                _NoActivityFlushTimeOut = value;

                // Values below zero are clamped to 0, so the "> -1" check in IsTimeOut always
                // passes.
                if (_NoActivityFlushTimeOut < 0)
                    _NoActivityFlushTimeOut = 0;
            }
        }

        /// <summary>
        /// Gets or sets the minimum limit of the buffer before you wish to flush. The flush occurs when the 
        /// buffer holds at least this many bytes.
        /// </summary>
        public int MinimumFlushSize
        {
            get
            {
                return _MinimumFlushSize;
            }
            set
            {
                _MinimumFlushSize = value;

                // Values below 1 are clamped, so an empty buffer never meets the size limit.
                if (_MinimumFlushSize < 1)
                    _MinimumFlushSize = 1;
            }
        }
        #endregion
        #region Class Variables
        private int _MinimumFlushSize;

        private System.Threading.Timer _timer_flush;

        private int _NoActivityFlushTimeOut;
        #endregion  

        #region Temporary Variables
        private Queue _parse_q = Queue.Synchronized(new Queue());

        private ArrayList _byte_q = new ArrayList();

        private Stopwatch _stop_watch = new Stopwatch();

        private int _is_flushing = 0;
        #endregion

        public ByteBuffer()
        {
            _MinimumFlushSize = DEFAULT_MINIMUMFLUSHSIZE;
            _NoActivityFlushTimeOut = DEFAULT_NOACTIVITYFLUSHTIMEOUT;
            _timer_flush = new System.Threading.Timer(FlushProc);
	        // The timer fires every 1 ms on thread-pool threads; a tick that comes while another
	        // still runs is skipped.
	        _timer_flush.Change(0, 1);
        }

        /// <summary>
        /// Returns true when _NoActivityFlushTimeOut milliseconds have elapsed without activity.
        /// </summary>
        /// <returns></returns>
        private bool IsTimeOut()
        {
            // The result is true whenever the stopwatch is stopped, including before any Add and
            // after a timeout, so the timeout only delays a flush while activity is being timed.
            bool is_timeout = true;
            if (_NoActivityFlushTimeOut > -1 && _stop_watch.IsRunning)
            {
                if (_stop_watch.ElapsedMilliseconds >= _NoActivityFlushTimeOut )
                {
                    _stop_watch.Reset();
                    is_timeout = true;
                }
                else
                {
                    is_timeout = false;
                }
            }            
            return is_timeout;
        }

        private void FlushProc(object state)
        {
            if (Interlocked.CompareExchange(ref _is_flushing, 1, 0) != 0)
                return;
            try
            {
                _FlushProc();
            }
            finally
            {
                _is_flushing = 0;
            }
        }

        private void _FlushProc()
        {
            // Only one queued string is moved into the byte list per tick, so a backlog drains at
            // about one entry per millisecond.
            if (_parse_q.Count > 0)
            {
                object current = _parse_q.Dequeue();
                if (current is byte[] || !string.IsNullOrEmpty((string)current))
                {
                    byte[] data = current as byte[] ?? StringToByteArray((string)current);
                    for (int i = 0; i < data.Length; i++)
                    {
                        _byte_q.Add(data[i]);
                    }
                }
            }

            // With the defaults (size 1, timeout 0), every non-empty tick flushes right away.
            if (_byte_q.Count >= _MinimumFlushSize || IsTimeOut())
            {
                if (_byte_q.Count > 0)
                {
                    try
                    {
                        // The count is taken once, so bytes queued after this point stay for the
                        // next flush.
                        int count = _byte_q.Count;
                        byte[] all_data = new byte[0];
                        string all_chars = string.Empty;

                        // resize the local all_data array to the size of the flush buffer
                        Array.Resize(ref all_data, count);

                        // copy the data            
                        _byte_q.CopyTo(0, all_data, 0, count);

                        // remove the copied data                                                
                        _byte_q.RemoveRange(0, count);

                        // now parse all_data
                        all_chars = ByteArrayToString(all_data);

                        // The data is encoded as ASCII, so characters outside 0 to 127 come back
                        // as '?'.
                        if (OnDataFlush != null && !string.IsNullOrEmpty(all_chars))
                            OnDataFlush(all_data, all_chars);
                    }
                    catch (Exception)
                    { }

                }
            }
        }

        /// <summary>
        /// Adds characters to the byte buffer.
        /// </summary>
        public void Add(string data)
        {
	        // Only the string overload restarts the inactivity stopwatch; byte input does not
	        // count as activity.
	        if(!string.IsNullOrEmpty(data))
	        {
		        // start stop watch is off, lets turn it on - having the timer running
		        // indicates that there has certain activity occurring
		        StartStopWatch();

                _parse_q.Enqueue(data);
	        }
        }

        /// <summary>
        /// Adds characters to the byte buffer.
        /// </summary>
        public void Add(byte[] data)
        {
            // A null array throws here, while the string overload ignores null.
            if(data.Length > 0)
	        {
                // A copy of the bytes is queued as it is, so binary data is flushed unchanged.
		        _parse_q.Enqueue(data.Clone());
	        }
        }

        private void StartStopWatch()
        {
	        if (!_stop_watch.IsRunning)
	        {
		        _stop_watch.Start();
	        }
	        else
	        {
		        _stop_watch.Reset();
		        _stop_watch.Start();
	        }
        }

        public byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetBytes(str);
        }

        public string ByteArrayToString(byte[] data)
        {
            string str;
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            str = enc.GetString(data);
            return str;
        }

        /// <summary>
        /// Copies the array and resizes its amount of properties.
        /// </summary>
        /// <param name="old_array"></param>
        /// <param name="new_size"></param>
        /// <returns></returns>
        public Array ResizeArray(Array old_array, int new_size)
        {
            int length = old_array.Length;
            Type type = old_array.GetType().GetElementType();
            Array new_array = Array.CreateInstance(type, new_size);
            // Example: when 10 elements are resized to 4, only the first 4 are copied; growing to
            // a larger size leaves the extra slots at their default values.
            int copyLength = System.Math.Min(length, new_size);
            if (copyLength > 0) Array.Copy(old_array, new_array, copyLength);
            return new_array;
        }
    }
}
