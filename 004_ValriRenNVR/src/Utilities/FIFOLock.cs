using System;
using System.Threading;


namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Grants entry in ticket order. Every Enter must be matched by exactly one Exit on the same
    /// thread, or all later tickets wait forever.
    /// </summary>
    public class FIFOLock
    {
        private object innerLock;
        public BasicPropertyBag SharedState { get; set; }
        private int ticketsCount = 0;
        private int ticketToRide = 1;

        /*
           The Constructor of the FIFOLock   
         */

        public FIFOLock()
        {
            innerLock = new Object();
            SharedState = new BasicPropertyBag();
        }


        /*              
            The method is invoked at the entering of the lock. 
            A ticket is obtained atomically for the entering thread.
            Then the thread waits until it is its turn to enter the lock
            and continue the execution
         */


        public void Enter()
        {
            // Tickets start at 1 to match ticketToRide. On int overflow both counters wrap alike,
            // so equality still holds.
            int myTicket = Interlocked.Increment(ref ticketsCount);
            Monitor.Enter(innerLock);

            while (true)
            {
                if (myTicket == ticketToRide)
                {
                    return;
                }
                else
                {
                    // Wait releases the monitor while blocked. PulseAll in Exit wakes every
                    // waiter, and each one rechecks its ticket.
                    Monitor.Wait(innerLock);
                }
            }
        }

        /*              
            The method is invoked on leaving the lock.
            It atomically increments the ticket allowed to enter, 
            so that another thread could enter the lock.
            Then it pulses all waiting thread 
            and exits from the monitor       
         */


        public void Exit()
        {
            Interlocked.Increment(ref ticketToRide);
            Monitor.PulseAll(innerLock);
            Monitor.Exit(innerLock);
        }
    }
}
