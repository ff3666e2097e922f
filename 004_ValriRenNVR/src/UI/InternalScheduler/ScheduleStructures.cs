/*
 * Defines the data model for scheduled jobs. A SchedulerItem pairs a WaitCallback and its argument
 * with one or more ScheduleParameters. Each ScheduleParameters combines an optional start date or
 * start delay, an optional end date or end span, an optional weekly Recurring window and an
 * optional repeat ScheduleInterval. StartDateTime and EndDateTime wrap a DateTime and compare it
 * with the current local time, and Recurring checks the current weekday and time of day.
 * InitialStart is what turns a start delay into a concrete StartDate, and setting EndTimeSpan
 * derives EndDate from whatever StartDate is present at that moment, so StartDate must be set
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace ValriRen.NVR.UI.InternalScheduler
{
    /// <summary>
    /// Holds a callback, the object to pass to it, and the schedules it belongs to; neither
    /// constructor sets ID.
    /// </summary>
    public class SchedulerItem
    {
        public string ID { get; set; }
        public WaitCallback CallBack { get; set; }
        public object Data { get; set; }

        public List<ScheduleParameters> Schedules { get; set; }

        public SchedulerItem( List<ScheduleParameters> schedules, WaitCallback cb, object data )
        {
            _SchedulerItem(schedules, cb, data);
        }


        /// <summary>
        /// Wraps the single schedule in a one-element list, so Schedules is a list whichever
        /// constructor is used.
        /// </summary>
        public SchedulerItem ( ScheduleParameters schedule, WaitCallback cb, object data)
        {
            _SchedulerItem(new List<ScheduleParameters>(new ScheduleParameters[]{schedule}), cb, data);
        }

        /// <summary>
        /// This is the shared body of both constructors; it stores the list reference as given, so
        /// later changes the caller makes to that list show up in Schedules, and a null list is
        /// stored as null.
        /// </summary>
        public void _SchedulerItem(List<ScheduleParameters> schedules, WaitCallback cb, object data)
        {
            Schedules = schedules;
            CallBack = cb;
            Data = data;
        }
    }

    [Serializable]
  public   class StartDateTime
   {
       public   DateTime DateAndTime { get; set; }

      public  StartDateTime(DateTime start_time)
        {
            DateAndTime = start_time;
        }

      /// <summary>
      /// Defaults to the moment of construction, so a new ScheduleParameters starts now unless its
      /// StartDate is changed.
      /// </summary>
      public StartDateTime()
        {
            this.DateAndTime = DateTime.Now;
        }

      /// <summary>
      /// The comparison with local now is strict: a start equal to the current instant is not yet
      /// past.
      /// </summary>
      public bool IsPast()
      {
          return this.DateAndTime < DateTime.Now;
      }

      public override string ToString()
      {
          // Formats with the current culture's default date and time pattern.
          var to_return = this.DateAndTime.ToString();

          return to_return;
      }

    }
  
  [Serializable]
    public class EndDateTime
  {
      /// <summary>
      /// Defaults to the time of construction; the EndTimeSpan setter uses this constructor and
      /// then overwrites DateAndTime.
      /// </summary>
      public EndDateTime()
      {
          this.DateAndTime = DateTime.Now;
      }
      public DateTime DateAndTime { get; set; }

      public EndDateTime(DateTime end_time)
        {
            DateAndTime = end_time;
        }

      public bool IsPast()
      {
          return this.DateAndTime < DateTime.Now;
      }

      public override string ToString()
      {
          var to_return = this.DateAndTime.ToString();

          return to_return;
      }
    }

  /// <summary>
  /// A weekly window made of a set of selected weekdays plus a start and end time; IsWithinTime
  /// uses only the TimeOfDay parts, while ScheduleParameters.IsValid compares the full DateTime
  /// values.
  /// </summary>
  [Serializable]
  public class Recurring
    {
      public Dictionary<DayOfWeek, bool> DayOfTheWeek { get; set; }

      public DateTime StartTime { get; set; }
      public DateTime EndTime { get; set; }

      /// <summary>
      /// A new instance has all seven days present and unselected, so lookups by any DayOfWeek find
      /// a key.
      /// </summary>
      public Recurring()
      {
          this.DayOfTheWeek = new Dictionary<DayOfWeek, bool>();

          this.DayOfTheWeek[DayOfWeek.Friday] = false;
          this.DayOfTheWeek[DayOfWeek.Monday] = false;
          this.DayOfTheWeek[DayOfWeek.Saturday] = false;
          this.DayOfTheWeek[DayOfWeek.Sunday] = false;
          this.DayOfTheWeek[DayOfWeek.Thursday] = false;
          this.DayOfTheWeek[DayOfWeek.Tuesday] = false;
          this.DayOfTheWeek[DayOfWeek.Wednesday] = false;
      }

      /// <summary>
      /// Returns true as soon as one selected day is found, and false when no day is selected or
      /// the dictionary is empty.
      /// </summary>
      public bool IsDayOfWeekSelected()
      {
          bool is_selected = false;
          foreach (DayOfWeek day in this.DayOfTheWeek.Keys)
          {
              bool yes = this.DayOfTheWeek[day];

              if (yes)
              {
                  is_selected = true;
                  break;
              }
          }

          return is_selected;
      }

      /// <summary>
      /// ContainsKey covers a replacement dictionary that lacks today's key; a missing day counts
      /// as not selected.
      /// </summary>
      public bool IsToday()
      {
          bool is_today = false;

          if (this.DayOfTheWeek.ContainsKey(DateTime.Now.DayOfWeek))
          {
              is_today = this.DayOfTheWeek[DateTime.Now.DayOfWeek];
          }

          return is_today;
      }

      /// <summary>
      /// Builds text such as "every Mon from &lt;start&gt; to &lt;end&gt;", with the times in the
      /// culture's long time format; with no day selected it returns an empty string, which
      /// ScheduleParameters.ToString then skips.
      /// </summary>
      public override string ToString()
      {
          string days = string.Empty;
          foreach (DayOfWeek day in this.DayOfTheWeek.Keys)
          {
              bool check = this.DayOfTheWeek[day];

              if (check)
              {
                  if (  !string.IsNullOrEmpty(days) )
                  days += ",";
                  
                  // Each day is cut to its first three letters, e.g. Wednesday becomes Wed, and
                  // days are joined by commas with no spaces.
                  days += day.ToString().Substring(0, 3);
              }
          }

          if (!string.IsNullOrEmpty(days))
          {
              days = "every " + days;

              days += " from " + StartTime.ToLongTimeString() + " to " + EndTime.ToLongTimeString();
          }
          
          return days;
      }

      /// <summary>
      /// Only times of day are compared, and both ends are inclusive: with 08:00 to 17:00, exactly
      /// 17:00:00 is within. A window whose end time is earlier than its start never matches.
      /// </summary>
      public bool IsWithinTime()
      {
          bool within = false;

          TimeSpan current = DateTime.Now.TimeOfDay;

          if (TimeSpan.Compare(current, this.StartTime.TimeOfDay) >= 0)
          {
              if (TimeSpan.Compare(current, this.EndTime.TimeOfDay) <= 0)
              {
                  within = true;
              }
          }

          return within;
      }
    }

   [Serializable]
    public class ScheduleInterval
    {
        public DateTime? LastTick { get; set; }
      //The inteveral between occurances
    
        public TimeSpan OccuranceInterval { get; set; }

        public override string ToString()
        {
            string  to_return = "repeat every ";

            var interval = GetInterval();

            to_return += interval.Item2.ToString() + " " + interval.Item1;

            return to_return;
        }

        /// <summary>
        /// Picks the largest unit in which the period is a whole positive number. For example, 2 h
        /// gives ("hours", 2); 90 min has TotalHours 1.5, so it gives ("minutes", 90); 1.5 s gives
        /// ("milliseconds", 1500). A zero period falls through to ("milliseconds", 0).
        /// </summary>
        public Tuple<string, double> GetInterval()
        {
            string interval = "milliseconds";
            double occ = OccuranceInterval.TotalMilliseconds;
            if (OccuranceInterval.TotalHours > 0 & IsWholeNumber(OccuranceInterval.TotalHours))
            {
                interval = "hours";
                occ = OccuranceInterval.TotalHours;
            }
            else if (OccuranceInterval.TotalMinutes > 0 & IsWholeNumber(OccuranceInterval.TotalMinutes))
            {
                interval = "minutes";
                occ = OccuranceInterval.TotalMinutes;
            }
            else if (OccuranceInterval.TotalSeconds > 0 & IsWholeNumber(OccuranceInterval.TotalSeconds))
            {
                interval = "seconds";
                occ = OccuranceInterval.TotalSeconds;
            }

            return new Tuple<string, double>(interval, occ);

        }

        /// <summary>
        /// The tolerance is 100 times Double.Epsilon, a tiny subnormal value, so in practice only a
        /// fractional part of exactly zero counts as whole.
        /// </summary>
        bool IsWholeNumber(double d)
        {
            return Math.Abs(d % 1) <= (Double.Epsilon * 100);
        }
    }

   /// <summary>
   /// Describes one schedule of a SchedulerItem; only members marked DataMember take part in data
   /// contract serialization, so _initial_start is not carried.
   /// </summary>
   [Serializable]
   [DataContract]
    public class ScheduleParameters
    {
       /// <summary>
       /// Starts in the Ended state with StartDate set to now and a name made of the first eight
       /// characters of a new GUID string; EndDate, RecurringTime and Interval stay null.
       /// </summary>
       public  ScheduleParameters()
        {
            this.Name = Guid.NewGuid().ToString().Substring(0,8);
            this.CurrentScheduleState = ScheduleStateSwitch.Ended;

            this.StartDate = new StartDateTime();
        }

       bool _initial_start = true;
       /// <summary>
       /// Returns true only on the first call for this instance and false afterwards. On that first
       /// call a set StartTimeSpan moves StartDate to now plus the delay, e.g. a 30-second delay
       /// gives a start 30 s after this call, so the delay counts from here rather than from
       /// construction.
       /// </summary>
       public bool InitialStart()
       {
           bool is_initial = _initial_start;
           _initial_start = false;

           if (is_initial)
           {
               if (this.StartTimeSpan.HasValue)
               {
                   this.StartDate.DateAndTime = DateTime.Now.Add(this.StartTimeSpan.Value);
               }
           }
           return is_initial;
       }

        /// <summary>
        /// Order matters here: the start/end text is built first and, when a start delay is set,
        /// replaced by the delay text; the recurring and interval parts are then appended after
        /// commas. A null StartDate skips all of these.
        /// </summary>
        public override string ToString()
        {
            string descrip = string.Empty;

            if (this.StartDate != null)
            {
                descrip = this.StartDate.ToString() +
                    (this.EndDate == null ? string.Empty : " to " + this.EndDate.ToString());

                if (this.StartTimeSpan.HasValue)
                {
                   // The delay is truncated to whole seconds before it is formatted.
                   descrip = "On Start Wait " +   ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString( (int)   this.StartTimeSpan.Value.TotalSeconds);
                   
                }

                if (this.RecurringTime != null)
                {
                    string recurr = this.RecurringTime.ToString();

                    if (!string.IsNullOrEmpty(recurr))
                        descrip += ", " + recurr;

                }

                if (this.Interval != null)
                {
                    string inter = this.Interval.ToString();

                    if (!string.IsNullOrEmpty(inter))
                        descrip += ", " + inter;
                }
            }
            else
            {
                descrip = "No schedule set.";
            }

            return descrip;

        }

       public bool IsValid()
        {
            string info;

            return IsValid(out info);
        }

       /// <summary>
       /// Each failing check overwrites message, so when several checks fail the last one is
       /// reported and the result stays false.
       /// </summary>
       public bool IsValid(out string message)
        {
            bool to_return = true;
         
            message = string.Empty;

            if (this.EndDate != null)
            {
                // With a delay, the start is taken as now plus the delay: a 10-minute delay fails
                // when EndDate is less than 10 minutes away.
                if (this.StartTimeSpan.HasValue)
                {
                    //No need to check start day and time since it has started
                     
                    if (DateTime.Now.Add(this.StartTimeSpan.Value) >= this.EndDate.DateAndTime)
                    {
                        to_return = false;
                        message = "Start delay will end after end time";
                    }
                }
                else
                {
                    

                    if (this.EndDate.DateAndTime < this.StartDate.DateAndTime)
                    {
                        to_return = false;
                        message = "End date is before start date";
                    }

                    if (this.EndDate.DateAndTime == this.StartDate.DateAndTime)
                    {
                        to_return = false;
                        message = "Start date and end time cannot be the same";
                    }
                }
            }


            //Check the recurring time
            if (this.RecurringTime != null)
            {
                // The recurring times are checked only when at least one day is selected, and the
                // full DateTime values are compared, not just the times of day.
                if (RecurringTime.IsDayOfWeekSelected())
                {
                    if (this.RecurringTime.EndTime <= this.RecurringTime.StartTime)
                    {
                        to_return = false;
                        message = "Recurring end time must be greater than start time";
                    }
                }
            }

            return to_return;
        }
      
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public StartDateTime StartDate { get; set; }

        private TimeSpan? _StartTimeSpan;

        [DataMember]
        public TimeSpan? StartTimeSpan
        {
            get
            {
                return _StartTimeSpan;
            }
            set
            {
                _StartTimeSpan = value;
            }
        }

        [DataMember]
        public EndDateTime EndDate { get; set; }

        private TimeSpan? _EndTimeSpan;

        [DataMember]
        public TimeSpan? EndTimeSpan
        {
            get
            {
                return _EndTimeSpan;
            }
            // Setting a span also replaces EndDate with StartDate plus the span. Null, or a span
            // set while StartDate is still unset (as when a schedule is read back), is only kept.
            set
            {
                _EndTimeSpan = value;
                if (!value.HasValue || this.StartDate == null)
                    return;

                // For example, StartDate 10:00 with a span of 2 h gives EndDate 12:00; a later
                // change to StartDate does not move this end.
                this.EndDate = new EndDateTime();

                //Update end date
                this.EndDate.DateAndTime = this.StartDate.DateAndTime.Add(this.EndTimeSpan.Value);
            }
        }

        [DataMember]
        public Recurring RecurringTime { get; set; }

        [DataMember]
        public ScheduleInterval Interval { get; set; }

        [DataMember]
        public ScheduleStateSwitch CurrentScheduleState { get; set; }

        [DataMember]
        public ScheduleStateSwitch TriggerOn { get; set; }
    }

  }
