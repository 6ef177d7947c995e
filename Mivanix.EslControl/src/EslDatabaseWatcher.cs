namespace Mivanix.EslControl
{
    /// <summary>
    /// Reads the product table from the data source at start and then on the refresh schedule
    /// of the database settings; can be paused while the settings change.
    /// </summary>
    public static class EslDatabaseWatcher
    {
        private static readonly object SyncLock = new();
        private static Timer _timer;
        private static int _pauseCount;

        /// <summary>The next synchronisation in Unix seconds, or -1 when none is scheduled.</summary>
        public static int TimeToUpdate { get; set; } = -1;

        public static bool Paused
        {
            get { return Volatile.Read(ref _pauseCount) > 0; }
        }

        public static void Start()
        {
            PerformSyncOnce();
            TimeToUpdate = NextUpdateTime();
            _timer = new Timer(_ => Tick(), null, 1000, 1000);
        }

        public static void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>
        /// The first moment of the refresh schedule after now, in Unix seconds; -1 without a
        /// schedule or with refreshing disabled.
        /// </summary>
        public static int NextUpdateTime()
        {
            Data data = DatabaseSettings.Default.Settings.Data;
            RefreshSchedule schedule = data.RefreshSchedule;
            if (schedule == null || data.RefreshMethod == null || data.RefreshMethod == DataRefreshMethod.Disabled)
            {
                return -1;
            }
            DateTimeOffset now = DateTimeOffset.Now;
            DateTimeOffset next = schedule.Initial;
            if (next <= now)
            {
                if (schedule.Interval <= TimeSpan.Zero)
                {
                    return -1;
                }
                long periods = (now - next).Ticks / schedule.Interval.Ticks + 1;
                next += TimeSpan.FromTicks(schedule.Interval.Ticks * periods);
            }
            return (int)next.ToUnixTimeSeconds();
        }

        public static void Pause()
        {
            Interlocked.Increment(ref _pauseCount);
        }

        public static void Resume()
        {
            Resume(false);
        }

        /// <summary>
        /// Ends one pause; with reschedule the next synchronisation is worked out again from the
        /// (possibly changed) schedule.
        /// </summary>
        public static void Resume(bool reschedule)
        {
            if (Interlocked.Decrement(ref _pauseCount) < 0)
            {
                Interlocked.Exchange(ref _pauseCount, 0);
            }
            if (reschedule)
            {
                TimeToUpdate = NextUpdateTime();
            }
        }

        public static void PerformSyncOnce()
        {
            lock (SyncLock)
            {
                ProductTableHelper.ReloadProducts();
                ProductTableHelper.ResetStagingAndTriggerCheck();
            }
        }

        private static void Tick()
        {
            if (Paused || TimeToUpdate < 0 || DateTimeOffset.Now.ToUnixTimeSeconds() < TimeToUpdate || !Monitor.TryEnter(SyncLock))
            {
                return;
            }
            try
            {
                PerformSyncOnce();
                TimeToUpdate = NextUpdateTime();
            }
            finally
            {
                Monitor.Exit(SyncLock);
            }
        }
    }
}
