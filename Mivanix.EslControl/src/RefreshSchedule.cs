namespace Mivanix.EslControl
{
    /// <summary>
    /// When the product source is reloaded: first at Initial (UTC), then every Interval.
    /// </summary>
    public class RefreshSchedule
    {
        public RefreshSchedule()
        {
        }

        public RefreshSchedule(DateTimeOffset initial, TimeSpan interval)
        {
            Initial = initial;
            Interval = interval;
        }

        public DateTimeOffset Initial { get; set; }

        public TimeSpan Interval { get; set; }
    }
}
