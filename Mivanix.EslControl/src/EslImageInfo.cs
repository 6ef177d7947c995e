using System.Globalization;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// One row of the label list: a label the network reports (live values read from it) or one
    /// that went offline and is kept until it is removed as a ghost.
    /// </summary>
    public class EslImageInfo
    {
        /// <summary>Weakest signal still counted as good: LQI for radio labels, RSSI (dBm) for BLE labels.</summary>
        internal const int WeakLqi = 9, WeakRssi = -80;

        [Flags]
        public enum TotalStatusSeverity
        {
            NoError = 0,
            LinkedButOffline = 1,
            WeakConnectionCondition = 2,
            LowBattery = 4,
            EmptyBattery = 8,
            LabelForcedInactive = 16,
            ProductMissing = 32,
            AuthenticationError = 64,
            AssociationKeyMismatch = 128,
            Warning = WeakConnectionCondition | LowBattery | LabelForcedInactive,
            TagSpecific = LinkedButOffline | EmptyBattery | ProductMissing | AuthenticationError | AssociationKeyMismatch
        }

        /// <summary>The culture warning texts are written in.</summary>
        public static CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;

        public MAC_Address MAC { get; }
        public EslLabel Esl { get; internal set; }
        internal DateTime LastSeen { get; set; } = DateTime.UtcNow;

        internal EslImageInfo(MAC_Address mac, EslLabel esl)
        {
            MAC = mac;
            Esl = esl;
        }

        public EslVariant Variant => Esl?.Variant ?? EslVariant.UNKNOWN;

        public string BaseName => Esl?.BaseStation?.Name ?? "";

        public bool IsActive => Esl != null && Esl.BaseStation?.Connected == true &&
            Esl.Status is not (EslStatus.DISASSOCIATED or EslStatus.POLL_TIMEOUT or EslStatus.DELETED or EslStatus.DEACTIVATED);

        /// <summary>Linked to a product, as the link table (EslImageUpdater.SetLinkResolver) tells.</summary>
        public bool IsLinked => EslImageUpdater.LinkState(MAC) != null;

        public bool SignalIsRssi => MAC.IsBle;

        public int Signal => Esl?.lqi ?? (SignalIsRssi ? -127 : 0);

        public BatteryLevels? BatteryStatus => Esl?.BatteryStatus;

        /// <summary>The label's image layers with their last update state.</summary>
        public List<EslImage> Images => Esl switch
        {
            RfEslLabel rf => rf.Images.List,
            BLE_Label ble => ble.Images ?? new List<EslImage>(),
            _ => new List<EslImage>()
        };

        /// <summary>Images on an ESLConnect gateway are sent by the phone app, not by this server.</summary>
        public bool IsEslConnectManagedImage => Esl?.BaseStation?.Variant == EslBaseStationVariant.EslConnect;

        public UpdateFlags ImageStatus
        {
            get
            {
                UpdateFlags all = UpdateFlags.Idle;
                foreach (var image in Images)
                    all |= image.Status;
                if (IsLinked && Images.Count == 0)
                    all |= UpdateFlags.NoTemplate;
                return all;
            }
        }

        public TotalStatusSeverity TotalStatus
        {
            get
            {
                var s = TotalStatusSeverity.NoError;
                bool? link = EslImageUpdater.LinkState(MAC);
                if (link != null && !IsActive)
                    s |= TotalStatusSeverity.LinkedButOffline;
                if (link == false)
                    s |= TotalStatusSeverity.ProductMissing;
                if (IsActive && (SignalIsRssi ? Signal <= WeakRssi : Signal <= WeakLqi))
                    s |= TotalStatusSeverity.WeakConnectionCondition;
                BatteryLevels battery = BatteryStatus ?? BatteryLevels.NotPresent;
                if ((battery & BatteryLevels.Empty) != 0)
                    s |= TotalStatusSeverity.EmptyBattery;
                else if ((battery & (BatteryLevels.Low | BatteryLevels.Critical)) != 0)
                    s |= TotalStatusSeverity.LowBattery;
                if (Esl?.Status == EslStatus.DEACTIVATED)
                    s |= TotalStatusSeverity.LabelForcedInactive;
                if (Esl is BLE_Label && !Esl.Encrypted)
                    s |= TotalStatusSeverity.AuthenticationError;
                return s;
            }
        }

        /// <summary>Whether id is the product id that stands for "not linked" (the default image).</summary>
        public static bool IsConfiguredUnlinkedId(string id) =>
            !string.IsNullOrEmpty(id) && string.Equals(id, Settings.Default.UnlinkedId, StringComparison.OrdinalIgnoreCase);

        /// <summary>What is wrong with the label (null when nothing); isError for the serious problems.</summary>
        public static string WarningStatus(string mac, out bool isError)
        {
            isError = false;
            EslImageInfo row = EslImageUpdater.EslList.GetItem(new MAC_Address(mac));
            if (row == null)
                return null;
            TotalStatusSeverity s = row.TotalStatus & ~TotalStatusSeverity.ProductMissing;
            if (s == TotalStatusSeverity.NoError)
                return null;
            isError = (s & TotalStatusSeverity.TagSpecific) != 0;
            string text = s.ToString();
            if ((s & TotalStatusSeverity.LinkedButOffline) != 0)
                text += " (" + row.LastSeen.ToLocalTime().ToString("g", CultureInfo) + ")";
            return text;
        }
    }
}
