using System.Data;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The label status table (LABELSTATUS): one row per label a base station reported, written as
    /// the label associates, polls, takes an image or goes offline, with its signal and battery.
    /// TableHelper.LabelStatus holds the same rows in memory.
    /// </summary>
    public static class LabelStatusHelper
    {
        public const string LabelStatusTable = "LABELSTATUS";

        /// <summary>The status written for the labels of a station that disconnected or timed out.</summary>
        public const string Offline = "OFFLINE";

        public static IEnumerable<string> LabelStatusColumns { get; } = new[] { "MAC", "VARIANT", "BASESTATION", "SIGNAL", "BATTERY", "STATUS", "LASTSEEN" };

        /// <summary>Raised after a label's row was written.</summary>
        public static event Action<MAC_Address> LabelStatusChanged;

        internal static void Start()
        {
            Stop();
            EslNetworkController.EslAssociateEvent += OnLabelEvent;
            EslNetworkController.EslPollEvent += OnLabelEvent;
            EslNetworkController.EslImageUpdateEvent += OnLabelEvent;
            EslNetworkController.BaseStationConnectionEvent += OnBaseStationEvent;
            EslNetworkController.BaseStationTimeoutEvent += OnBaseStationEvent;
        }

        internal static void Stop()
        {
            EslNetworkController.EslAssociateEvent -= OnLabelEvent;
            EslNetworkController.EslPollEvent -= OnLabelEvent;
            EslNetworkController.EslImageUpdateEvent -= OnLabelEvent;
            EslNetworkController.BaseStationConnectionEvent -= OnBaseStationEvent;
            EslNetworkController.BaseStationTimeoutEvent -= OnBaseStationEvent;
        }

        /// <summary>The event told as the label's status; null for events that change nothing shown.</summary>
        private static EslStatus? StatusOf(EslEventArgs e) =>
            e.Disassociated && !e.Associated ? EslStatus.DISASSOCIATED
            : e.Associated ? EslStatus.ASSOCIATED
            : e.PollTimeout ? EslStatus.POLL_TIMEOUT
            : e.ImageUpdateCompleted ? EslStatus.IMAGE_UPDATE_COMPLETED
            : e.ImageUpdateFailed ? EslStatus.IMAGE_UPDATE_FAILED
            : e.ImageUpdateQueued || e.ImageUpdateVerifying ? EslStatus.IMAGE_UPDATE_STARTED
            : e.PollReceived || e.InfoChanged ? EslStatus.POLLING
            : null;

        private static void OnLabelEvent(EslBaseStation bs, EslEventArgs e)
        {
            EslStatus? status = StatusOf(e);
            if (e.esl?.MAC != null && status != null)
            {
                Write(e.esl.MAC, e.esl.Variant?.ToString(), (bs ?? e.esl.BaseStation)?.Name, e.esl.lqi, e.esl.BatteryStatus?.ToString(), status.ToString());
            }
        }

        /// <summary>The labels of a station that is no longer connected are written offline.</summary>
        private static void OnBaseStationEvent(EbsEventArgs e)
        {
            if (e.ebs == null || e.Connected)
            {
                return;
            }
            foreach (EslLabel esl in EslImageUpdater.EslList.Filter().Select(r => r.Esl).Where(l => l?.BaseStation == e.ebs))
            {
                Write(esl.MAC, esl.Variant?.ToString(), e.ebs.Name, esl.lqi, esl.BatteryStatus?.ToString(), Offline);
            }
        }

        /// <summary>Writes the label's row (a new one or over the old) to the table and to TableHelper.LabelStatus.</summary>
        internal static void Write(MAC_Address mac, string variant, string baseStation, int? signal, string battery, string status)
        {
            if (!LogTableHelper.LoggingConnectionOK)
            {
                return;
            }
            string lastSeen = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            object[] values = { mac.ToString(), variant, baseStation, signal, battery, status, lastSeen };
            try
            {
                if (DatabaseHelper.ExecuteNonQuery("UPDATE " + LabelStatusTable + " SET VARIANT = @p1, BASESTATION = @p2, SIGNAL = @p3, BATTERY = @p4, STATUS = @p5, LASTSEEN = @p6 WHERE MAC = @p0", values) == 0)
                {
                    DatabaseHelper.ExecuteNonQuery("INSERT INTO " + LabelStatusTable + " (MAC, VARIANT, BASESTATION, SIGNAL, BATTERY, STATUS, LASTSEEN) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", values);
                }
            }
            catch (System.Data.Common.DbException ex)
            {
                EslController.LogException("Label status " + mac + ": " + ex.Message);
                return;
            }
            TableHelper.SetLabelStatus(values);
            LabelStatusChanged?.Invoke(mac);
        }
    }
}
