/*
 * Keeps one BASESTATIONSTATUS row per base station, identified by MAC, in step with the station
 * events that EslNetworkController raises. Start attaches the handlers and Stop detaches them.
 * Every handled event updates the row, or inserts it when no row exists yet.
 */
namespace Mivanix.EslControl
{
    /// <summary>
    /// The base-station status table (BASESTATIONSTATUS): one row per station, written when it
    /// connects, disconnects, times out or tells new settings.
    /// </summary>
    public static class BaseStationTableHelper
    {
        public const string BaseStationStatusTable = "BASESTATIONSTATUS";

        public static string[] BaseStationColumns { get; } = { "MAC", "NAME", "IP", "VARIANT", "VERSION", "CONNECTED", "LASTSEEN" };

        internal static void Start()
        {
            // Detaching first means a repeated Start never attaches the handlers twice; removing a
            // handler that is not attached does nothing.
            Stop();
            EslNetworkController.BaseStationConnectionEvent += OnBaseStationEvent;
            EslNetworkController.BaseStationTimeoutEvent += OnBaseStationEvent;
            EslNetworkController.BaseStationCommandEvent += OnCommand;
        }

        internal static void Stop()
        {
            EslNetworkController.BaseStationConnectionEvent -= OnBaseStationEvent;
            EslNetworkController.BaseStationTimeoutEvent -= OnBaseStationEvent;
            EslNetworkController.BaseStationCommandEvent -= OnCommand;
        }

        /// <summary>Commands count only when they change the station's settings.</summary>
        private static void OnCommand(EbsEventArgs e)
        {
            if (e.InfoChanged)
            {
                OnBaseStationEvent(e);
            }
        }

        /// <summary>A station not known by its address yet is left out.</summary>
        private static void OnBaseStationEvent(EbsEventArgs e)
        {
            EslBaseStation bs = e.ebs;
            // Nothing is written while the logging database connection is not OK, so events during
            // that time are not recorded.
            if (bs?.MAC == null || !LogTableHelper.LoggingConnectionOK)
            {
                return;
            }
            // The order of the values must match @p0 to @p6, with MAC first. CONNECTED is 1 for a
            // connection event, or for a settings change on a station that is connected. A
            // timeout, or the disconnect that EslNetworkController.Remove raises, carries neither
            // Connected nor InfoChanged, so it writes 0.
            object[] values = { bs.MAC.ToString(), bs.Name, bs.IpAddress?.ToString(), bs.VariantAsText, bs.Version, (e.Connected || e.InfoChanged && bs.Connected) ? 1 : 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
            try
            {
                // The UPDATE runs first; when it affects zero rows, the station is new and the row
                // is inserted with the same values.
                if (DatabaseHelper.ExecuteNonQuery("UPDATE " + BaseStationStatusTable + " SET NAME = @p1, IP = @p2, VARIANT = @p3, VERSION = @p4, CONNECTED = @p5, LASTSEEN = @p6 WHERE MAC = @p0", values) == 0)
                {
                    DatabaseHelper.ExecuteNonQuery("INSERT INTO " + BaseStationStatusTable + " (MAC, NAME, IP, VARIANT, VERSION, CONNECTED, LASTSEEN) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", values);
                }
            }
            catch (System.Data.Common.DbException ex)
            {
                // Database errors are logged with the station's prefix and are not rethrown, so
                // the code raising the station event carries on.
                EslController.LogException(bs, "Base station status: " + ex.Message);
            }
        }
    }
}
