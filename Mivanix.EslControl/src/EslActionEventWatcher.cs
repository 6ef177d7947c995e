namespace Mivanix.EslControl
{
    /// <summary>
    /// Raises the timed events: DailyMidnightEvent at every local midnight, from the first use of
    /// the class on.
    /// </summary>
    public static class EslActionEventWatcher
    {
        public delegate void DailyEventHandler(object sender, EventArgs e, DateTime triggerDate);

        public static event DailyEventHandler DailyMidnightEvent;

        private static DateTime _nextMidnight;
        private static readonly Timer MidnightTimer;

        static EslActionEventWatcher()
        {
            _nextMidnight = DateTime.Today.AddDays(1);
            MidnightTimer = new Timer(OnTimer, null, _nextMidnight - DateTime.Now, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// A timer that wakes early is set again; one that wakes late raises the day it was set for.
        /// </summary>
        private static void OnTimer(object state)
        {
            DateTime triggerDate = _nextMidnight;
            if (DateTime.Now >= triggerDate)
            {
                _nextMidnight = DateTime.Today.AddDays(1);
            }
            MidnightTimer.Change(_nextMidnight - DateTime.Now, Timeout.InfiniteTimeSpan);
            if (_nextMidnight == triggerDate)
            {
                return;
            }
            foreach (DailyEventHandler handler in DailyMidnightEvent?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    handler(null, EventArgs.Empty, triggerDate);
                }
                catch (Exception ex)
                {
                    EslController.LogException("Midnight event failed: " + ex.Message);
                }
            }
        }
    }
}
