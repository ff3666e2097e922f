using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ValriRen.Utilities.CustomCollections
{
	/// <summary>
	/// This class is a custom hashtable with expiration element.
	/// </summary>
	public class TimedHashTable : Hashtable
	{
        /// <summary>
        /// The timer is created on the first add and then runs for the rest of the object's life.
        /// </summary>
        private System.Threading.Timer _t;   

        private Hashtable _expiration_times = new Hashtable();        

		/// <summary>
		/// Gets or sets how often the table will be checked, in milliseconds.
		/// </summary>
        public int CheckInterval
		{
			get
			{
				return _CheckInterval;
			}
			set
			{
				_CheckInterval = value;
			}
		}

		/// <summary>
		/// Gets or sets how long items wlll exists within the time table.
		/// </summary>
		public TimeSpan ExpirationTime
		{
			get
			{
				return _ExpirationTime;
			}
			set
			{
				// A new ExpirationTime applies only to items added or set afterwards; existing
				// deadlines are kept.
				lock (SyncRoot)
				{
					_ExpirationTime = value;
				}
			}
		}
		private TimeSpan _ExpirationTime = new TimeSpan(0, 0, 60);

		/// <summary>
		/// Gets or sets how often will the table be checked, in milliseconds.
		/// </summary>
        private int _CheckInterval = 1000;        

		/// <summary>
		/// Adds an item and sets its expiration time.
		/// </summary>
        public override void Add(object key, object value)
		{
			lock (this.SyncRoot)
			{
                // Because the deadline is added first, a duplicate key throws before the base
                // table changes, so both tables stay in step.
                _expiration_times.Add(key, DateTime.Now.Add(_ExpirationTime));
                base.Add(key, value);
				_InitializeTimer();
			}
		}

		/// <summary>
		/// Removes an item manually.
		/// </summary>
        public override void Remove(object key)
		{
			lock (this.SyncRoot)
			{
                _expiration_times.Remove(key);
                base.Remove(key);
			}
		}

		/// <summary>
		/// Removes all items and their expiration times.
		/// </summary>
        public override void Clear()
		{
			lock (this.SyncRoot)
			{
                _expiration_times.Clear();
                base.Clear();
			}
		}

		/// <summary>
		/// Gets or sets an object.
		/// </summary>
        public override object this[object key]
		{
			get
			{
                // Reading does not take the lock or extend the expiry.
                return base[key];
			}
			set
			{
				lock (this.SyncRoot)
				{
                    // Assigning through the indexer resets the expiry even when the key already
                    // exists.
                    _expiration_times[key] = DateTime.Now.Add(_ExpirationTime);
                    base[key] = value;
					_InitializeTimer();
				}
			}
		}

        /// <summary>
        /// Extends the expiration time of the given key by the given time span.
        /// </summary>
        public void AdjustExpirationTime(object key, TimeSpan timespan)
        {
            lock (this.SyncRoot)
            {
                if (_expiration_times.ContainsKey(key))
                {
                    DateTime current = (DateTime)_expiration_times[key];
                    // A negative timespan moves the deadline earlier. Keys that are not present
                    // are ignored.
                    _expiration_times[key] = current.Add(timespan);
                }
            }
        }

        /// <summary>
        /// Sets the expiration time of the given key to the given date and time.
        /// </summary>
        public void AdjustExpirationTime(object key, DateTime datetime)
        {
            lock (this.SyncRoot)
            {
                if (_expiration_times.ContainsKey(key))
                {
                    _expiration_times[key] = datetime;
                }
            }
        }

		/// <summary>
		/// This event will be triggered when an item time has expired.
		/// </summary>
		public event TimeExpiredDelegate TimeExpired;

		/// <summary>
		/// This event will be triggered after the time has expired.
		/// </summary>
		public event AfterTimeExpiredDelegate AfterTimeExpired;

		/// <summary>
		/// This function initializes the timer. The timer will be used to handle expired values.
		/// </summary>
		private void _InitializeTimer()
		{
			if (_t == null)
			{                
				_t = new System.Threading.Timer(_timer_tick);
                // CheckInterval is read only here, so a change made after the first add has no
                // effect.
                _t.Change(_CheckInterval, _CheckInterval);
			}
		}

		/// <summary>
		/// This function runs when the timer is ticked.
		/// </summary>
		private void _timer_tick(object state)
		{
			// Expired keys are collected under the lock and handled outside it, so event handlers
			// run without holding SyncRoot.
			ArrayList toRemove = new ArrayList();
			lock (this.SyncRoot)
			{
                foreach (object key in _expiration_times.Keys)
                {
                    DateTime t = (DateTime)_expiration_times[key];
                    if (DateTime.Compare(DateTime.Now, t) >= 0)
                    {
                        toRemove.Add(key);
                    }
                }
			}

            for (int i = 0; i < toRemove.Count; i++)
			{
				TimeExpiredEventArgs te = new TimeExpiredEventArgs();
				te.CancelRemoval = false;
				te.Key = toRemove[i];
				te.Value = this[toRemove[i]];

                bool is_expiration_time = false;
                lock (this.SyncRoot)
                {
                    // The key may have been removed or replaced between collecting and handling
                    // it, so it is checked again; in that case TimeExpired is skipped but removal
                    // still goes ahead.
                    if (_expiration_times.Contains(toRemove[i]))
                    {
                        te.ExpirationTime = (DateTime)_expiration_times[toRemove[i]];
                        is_expiration_time = true;
                    }
                }

                if (TimeExpired != null && is_expiration_time )
				{
					TimeExpired(this, te);
				}

				// A handler that cancels removal leaves the old deadline in place, so the same
				// item fires again on every tick until its time is pushed back.
				if (te.CancelRemoval == false)
				{
                    lock (this.SyncRoot)
                    {
                        if (this.ContainsKey(toRemove[i])) this.Remove(toRemove[i]);
                    }

					if (AfterTimeExpired != null)
					{
						AfterTimeExpired(this, new EventArgs());
					}
				}                
			}			
		}

        /// <summary>
        /// Returns back a list of the key names.
        /// </summary>
        /// <returns></returns>
        public List<object> GetKeys()
        {
            List<object> list = new List<object>();
            lock (this.SyncRoot)
            {
                // A copy is taken under the lock so callers can loop over the keys while the timer
                // removes entries.
                object[] data = new object[this.Keys.Count];
                this.Keys.CopyTo(data, 0);
                list = new List<object>(data);
            }
            return list;
        }


        #region Internal Classes
        /// <summary>
		/// This class encapsulates the event argument to be passed as an object.
		/// </summary>
		public class TimeExpiredEventArgs : EventArgs
		{
			/// <summary>
			/// Returns or sets a boolean indicating whether to cancel the removal of this expired object.
			/// </summary>
			public bool CancelRemoval { get; set; }

			/// <summary>
			/// Gets the key of the object.
			/// </summary>
			public object Key { get; set; }

			/// <summary>
			/// Gets the value of the object.
			/// </summary>
			public object Value { get; set; }

            /// <summary>
			/// Gets the date time value for when this item expires.
			/// </summary>
            public DateTime ExpirationTime { get; set; }

			/// <summary>
			/// This event arguments deals with objects that have expired.
			/// </summary>
			public TimeExpiredEventArgs()
			{
				CancelRemoval = false;
			}
		}

		/// <summary>
		/// This event occurs after the time is expired.
		/// </summary>
		public delegate void AfterTimeExpiredDelegate(object sender, EventArgs e);

		/// <summary>
		/// This event occurs when time on an object has expired.
		/// </summary>
		public delegate void TimeExpiredDelegate(object sender, TimeExpiredEventArgs e);
        #endregion
	}
}
