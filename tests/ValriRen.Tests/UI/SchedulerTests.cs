/*
 * Checks ScheduleParameters on its own: its validation messages, its text description and a
 * DataContract round trip. Then it checks ScheduleProcessor, which runs the callback of each
 * SchedulerItem when its trigger is reached. The processor tests add and remove items before
 * Start, and they call Stop in a finally block so it runs even when an assertion fails.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using ValriRen.NVR.UI.InternalScheduler;
using Xunit;

namespace ValriRen.Tests.UI
{
    public class SchedulerTests
    {
        [Fact]
        public void IsValidRejectsImpossibleWindows()
        {
            DateTime now = DateTime.Now;
            // Turns IsValid into one value, null for a valid schedule and otherwise its message,
            // so each case is a single assertion.
            Func<ScheduleParameters, string> check = schedule =>
            {
                string message;
                return schedule.IsValid(out message) ? null : message;
            };
            // Monday is set so the recurring part is not empty; its end at 8:00 lies before its
            // start at 17:00.
            Recurring backwards = new Recurring { StartTime = now.Date.AddHours(17), EndTime = now.Date.AddHours(8) };
            backwards.DayOfTheWeek[DayOfWeek.Monday] = true;

            Assert.Null(check(new ScheduleParameters { StartDate = new StartDateTime(now), EndDate = new EndDateTime(now.AddHours(1)) }));
            Assert.Equal("End date is before start date", check(new ScheduleParameters { StartDate = new StartDateTime(now), EndDate = new EndDateTime(now.AddHours(-1)) }));
            Assert.Equal("Start date and end time cannot be the same", check(new ScheduleParameters { StartDate = new StartDateTime(now), EndDate = new EndDateTime(now) }));
            // There is no start date, only a two-hour delay, against an end one hour away, so the
            // delay alone runs past the end.
            Assert.Equal("Start delay will end after end time", check(new ScheduleParameters { StartTimeSpan = TimeSpan.FromHours(2), EndDate = new EndDateTime(now.AddHours(1)) }));
            Assert.Equal("Recurring end time must be greater than start time", check(new ScheduleParameters { RecurringTime = backwards }));
        }

        [Fact]
        public void DescriptionShowsTheStartDelayAndTheRecurringWindow()
        {
            Recurring recurring = new Recurring { StartTime = new DateTime(2000, 1, 1, 8, 0, 0), EndTime = new DateTime(2000, 1, 1, 17, 0, 0) };
            recurring.DayOfTheWeek[DayOfWeek.Wednesday] = true;
            recurring.DayOfTheWeek[DayOfWeek.Monday] = true;
            ScheduleParameters schedule = new ScheduleParameters { StartTimeSpan = TimeSpan.FromSeconds(90), RecurringTime = recurring };

            // 90 seconds reads as "1 min 30 sec". The days come out in week order, Mon before Wed,
            // even though Wednesday was set first. The times use ToLongTimeString, so the expected
            // text follows the current culture.
            Assert.Equal("On Start Wait 1 min 30 sec, every Mon,Wed from " + recurring.StartTime.ToLongTimeString() + " to " + recurring.EndTime.ToLongTimeString(), schedule.ToString());
        }

        [Fact]
        public void AScheduleWithAnEndSpanIsReadBackWithItsEndDate()
        {
            DateTime start = new DateTime(2021, 3, 5, 10, 0, 0);
            ScheduleParameters schedule = new ScheduleParameters { StartDate = new StartDateTime(start), EndTimeSpan = TimeSpan.FromHours(2) };
            DataContractSerializer serializer = new DataContractSerializer(typeof(ScheduleParameters));
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, schedule);
            // Rewinds the stream; otherwise ReadObject would start at the end of what was written.
            stream.Position = 0;

            ScheduleParameters read = (ScheduleParameters)serializer.ReadObject(stream);

            // Only the start and a two-hour span were set, and the read copy is expected to carry
            // the end date worked out from them.
            Assert.Equal(start.AddHours(2), read.EndDate.DateAndTime);
            Assert.Equal(TimeSpan.FromHours(2), read.EndTimeSpan);
        }

        [Fact]
        public void ProcessorFiresAStartedScheduleAndNotARemovedOne()
        {
            ManualResetEvent fired = new ManualResetEvent(false);
            int removed_fired = 0;
            ScheduleParameters past = new ScheduleParameters { StartDate = new StartDateTime(DateTime.Now.AddMinutes(-1)), TriggerOn = ScheduleStateSwitch.Started };
            ScheduleParameters removed_past = new ScheduleParameters { StartDate = new StartDateTime(DateTime.Now.AddMinutes(-1)), TriggerOn = ScheduleStateSwitch.Started };
            ScheduleProcessor processor = new ScheduleProcessor();
            processor.Add(new SchedulerItem(removed_past, state => Interlocked.Increment(ref removed_fired), null) { ID = "removed" });
            // The event is passed as the state and cast back inside the callback.
            processor.Add(new SchedulerItem(past, state => ((ManualResetEvent)state).Set(), fired) { ID = "kept" });
            // After this only the kept item is in the processor when it starts. Both start dates
            // already lie a minute in the past.
            processor.Remove("removed");

            processor.Start(20);
            try
            {
                Assert.True(fired.WaitOne(10000));
                // A removed item would have been queued in the same pass as the kept one.
                Thread.Sleep(300);
                Assert.Equal(0, removed_fired);
            }
            finally
            {
                processor.Stop();
            }
        }

        [Fact]
        public void ProcessorDoesNotFireAnEndedTriggerWhileTheScheduleHasNotRun()
        {
            int fired = 0;
            // The start is an hour away, so within the wait below the schedule has not run and an
            // Ended trigger has nothing to end.
            ScheduleParameters later = new ScheduleParameters { StartDate = new StartDateTime(DateTime.Now.AddHours(1)), TriggerOn = ScheduleStateSwitch.Ended };
            ScheduleProcessor processor = new ScheduleProcessor();
            processor.Add(new SchedulerItem(later, state => Interlocked.Increment(ref fired), null) { ID = "later" });

            processor.Start(20);
            try
            {
                Thread.Sleep(300);
                Assert.Equal(0, fired);
            }
            finally
            {
                processor.Stop();
            }
        }
    }
}
