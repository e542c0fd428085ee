/*
 * Time budget for a polling loop over panels, active only when PanelNumber is above 1. One
 * stopwatch times a single panel's turn and the other times the whole round. Turns over 5 seconds
 * raise LeaveLoop, and when messages are pending they clear LeavePool once per round. Rounds over
 * 20 seconds reset the round timer and set LeavePool again.
 */
using System.Diagnostics;

namespace Brarenix.Musketeer.Server
{
    internal class PanelPoolScheduler
    {
        private Stopwatch operationWatch;
        private Stopwatch loopWatch;
        private int _pnlNum;
        private bool canSetLeavPool = true;
        private object SyncObj = new object();
        public int PanelNumber
        {
            get { return _pnlNum; }
            // The setter creates any missing stopwatch, so the guarded methods find both even when
            // the number rises above 1 after construction.
            set
            {
                lock (SyncObj)
                {
                    _pnlNum = value;

                    if (operationWatch == null)
                    {
                        operationWatch = new Stopwatch();
                    }                    

                    if (loopWatch == null)
                    {
                        loopWatch = new Stopwatch();
                    }
                }
            }
        }
        public bool LeavePool 
        { 
            get; 
            private set; 
        }
        /// <summary>
        /// This class only ever sets LeaveLoop to true; clearing it is left to callers through the
        /// public setter.
        /// </summary>
        public bool LeaveLoop
        {
            get;
            set;
        }

        public PanelPoolScheduler(int p_pnlNum)
        {
            PanelNumber = p_pnlNum;
            if (PanelNumber > 1)
            {
                operationWatch = new Stopwatch();
                loopWatch = new Stopwatch();
            }
        }

        public void StartPoolLoop()
        {
            if (PanelNumber > 1)
            {
                // Start resumes without zeroing, so a round carries over earlier time unless
                // StopPoolOperation or CheckPoolOperationDuration reset it.
                loopWatch.Start();
            }

            LeavePool = true;
            canSetLeavPool = true;
        }

        public void ResetPanelLoop()
        {
            if (PanelNumber > 1)
            {
                operationWatch.Reset();
            }
        }

        public void StartPanelLoop()
        {
            if (PanelNumber > 1)
            {
                // Start resumes the stopwatch, so ResetPanelLoop has to run first for each panel's
                // turn to be timed from zero.
                operationWatch.Start();
            }            
        }

        public void CheckPanelOperationsDuration(int pnlMessageCount)
        {
            if (PanelNumber > 1)
            {
                // Elapsed.TotalSeconds is the whole elapsed time, not only the seconds part, so a
                // turn of 65 seconds passes the test as well.
                if (operationWatch.Elapsed.TotalSeconds > 5)
                {
                    LeaveLoop = true;

                    if (pnlMessageCount > 0)
                    {
                        // Example: a 6-second turn with 3 pending messages sets LeaveLoop, sets
                        // LeavePool false and disarms the flag, so a later slow panel in the same
                        // round leaves LeavePool alone.
                        if (canSetLeavPool)
                        {
                            LeavePool = false;
                            canSetLeavPool = false;
                        }
                    }
                }
            }
        }

        public void CheckPoolOperationDuration()
        {
            if (PanelNumber > 1)
            {
                // The whole elapsed time is used here too, so a round of 80 seconds
                // passes the check.
                if (loopWatch.Elapsed.TotalSeconds > 20)
                {
                    // Reset also stops the watch, so the round timer stays at zero until
                    // StartPoolLoop runs again.
                    loopWatch.Reset();

                    LeavePool = true;
                    canSetLeavPool = true;
                }
            }
        }

        public void StopPoolOperation()
        {
            if (PanelNumber > 1)
            {
                loopWatch.Reset();
            }
        }
    }
}
