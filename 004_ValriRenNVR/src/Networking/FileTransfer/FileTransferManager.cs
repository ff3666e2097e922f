/*
 * Holds scheduled transfers and starts each one once its start time has passed. A one-second timer
 * marks due transfers as started under the lock and calls QueueStart on them after releasing it.
 * Cancel, CancelAll and both IsTransferring checks take the same lock. A transfer counts as in
 * progress until it has been started and reports that it is no longer transferring.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;

using ValriRen.NVR.Networking.FileTransfer;
using System.Windows;
using ValriRen.Utilities.Logging;
using System.Diagnostics;

namespace ValriRen.NVR.Networking.FileTransfer
{
    public class FileTransferManager
    {
        /// <summary>
        /// Fires one second after construction and every second after that.
        /// </summary>
        private Timer _t = null;
        private List<FileTransferProperties> _transfers = new List<FileTransferProperties>();
        private object _sync = new object();
        private string _id = string.Empty;
        /// <summary>
        /// Set to 1 with Interlocked while a tick is in its locked section.
        /// </summary>
        private int _is_busy = 0;

        private class FileTransferProperties
        {
            public ITransfer Transfer { get; set; }
            public DateTime StartTime { get; set; }
            /// <summary>
            /// Set only by the timer, under _sync, so each transfer is queued to start at most
            /// once.
            /// </summary>
            public bool Started { get; set; }

            public FileTransferProperties(ITransfer file_transfer, DateTime start_time)
            {
                this.Transfer = file_transfer;
                this.StartTime = start_time;
            }
        }

        public FileTransferManager()
        {
            // First seven characters of a new GUID, used only to tell instances apart in debug
            // output.
            this._id = Guid.NewGuid().ToString().Substring(0, 7);
            _t = new Timer(new TimerCallback(_t_cb), null, 1000, 1000);
        }
        
        /// <summary>
        /// A start time already in the past makes the transfer start on the next tick.
        /// </summary>
        public void Add(ITransfer file_transfer, DateTime start_time)
        {
            lock (this._sync)
            {
                Debug.WriteLine(_id + " - lock in : Add");
                  this._transfers.Add(new FileTransferProperties(file_transfer,start_time));
                Debug.WriteLine(_id + " - lock out : Add");
            }
        }

        /// <summary>
        /// A tick that finds the busy flag set does nothing, because its start list stays empty.
        /// </summary>
        private void _t_cb(object state)
        { 
            List<FileTransferProperties> start_list = new List<FileTransferProperties>();
            if ( Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0 )
            {                                
                lock (this._sync)
                {
                    Debug.WriteLine(_id + " - lock in : _t_cb");
                    List<FileTransferProperties> remove_list = new List<FileTransferProperties>();
                    foreach (var item in this._transfers)
                    {
                        // Started is set inside the lock, so a later tick never picks the same
                        // transfer again.
                        if (DateTime.Now >= item.StartTime && item.Started == false)                        
                        {
                            item.Started = true;
                            start_list.Add(item);
                        }
                    }

                    foreach (var item in remove_list)
                    {
                        if (item.Transfer.IsTransferring() == false && this._transfers.Contains(item))
                        {
                            this._transfers.Remove(item);
                        }
                    }
                    
                }
                Debug.WriteLine(_id + " - lock out : _t_cb");
                // The busy flag stays set for another 500 ms, so ticks that arrive in that window
                // do nothing.
                Thread.Sleep(500);
                this._is_busy = 0;
            }
            // QueueStart runs outside the lock, so Add, Cancel and the IsTransferring calls are
            // not blocked while transfers start.
            foreach (var start in start_list)
            {
                start.Transfer.QueueStart();
            }
        }

        /// <summary>
        /// Calls Cancel on every transfer with a matching ReferenceID, then removes the list entry
        /// at the last match.
        /// </summary>
        public void Cancel( string reference_id )
        {
            lock (this._sync)
            {
                Debug.WriteLine(_id + " - lock in : Cancel");
                int? found = null;
                for (int i = 0; i < this._transfers.Count; i++)
                {
                    if (this._transfers[i].Transfer.ReferenceID == reference_id)
                    {
                        this._transfers[i].Transfer.Cancel();
                        found = i;
                        
                    }
                }
                if (found.HasValue)
                {
                    this._transfers.RemoveAt(found.Value);
                }                
                Debug.WriteLine(_id + " - lock out : Cancel");
            }
        }

        /// <summary>
        /// Cancels every transfer, started or not, then empties the list.
        /// </summary>
        public  void CancelAll()
        {
            lock (this._sync)
            {
                Debug.WriteLine(_id + " - lock in : CancelAll");
                foreach (var item in this._transfers)
                {
                    item.Transfer.Cancel();                    
                }
                this._transfers.Clear();
                Debug.WriteLine(_id + " - lock out : CancelAll");
            }
        }

        /// <summary>
        /// True if any transfer is still running or has not been started yet, so a newly added
        /// transfer counts as in progress even before its start time.
        /// </summary>
        public  bool IsTransferring()
        {
            bool result = false;
            lock (this._sync)
            {
                Debug.WriteLine(_id + " - lock in : IsTransferring NO PARAM"); 
                foreach (var item in this._transfers)
                {
                    if (item.Transfer.IsTransferring() || item.Started == false)
                    {
                        result = true;
                        break;
                    }
                }
                Debug.WriteLine(_id + " - lock out : IsTransferring NO PARAM");
            }
            return result;
        }

        /// <summary>
        /// Checks only the first transfer with a matching ReferenceID; an unknown id gives false.
        /// </summary>
        public bool IsTransferring(string reference_id)
        {
            bool result = false;
            lock (this._sync)
            {
                Debug.WriteLine(_id + " - lock in : IsTranferring PARAM"); 
                foreach (var item in this._transfers)
                {
                    if (item.Transfer.ReferenceID == reference_id)
                    {
                        result = item.Transfer.IsTransferring() || item.Started == false;
                        break;
                    }
                }
                Debug.WriteLine(_id + " - lock out : IsTranferring PARAM");
            }

            return result;
        }
    }
}
