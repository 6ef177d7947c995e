/*
 * Builds the dashboard summary. The constructor walks the base station list and the full ESL
 * status list once, tallying counts into readonly fields that the public properties then expose
 * unchanged. Other properties read database, product and link state live on each access, and the
 * status strings combine the tallies with thresholds from settings. Because the tallies are fixed
 * at construction, a fresh instance is needed to see new station or ESL states.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class OverViewModel
    {
        /// <summary>
        /// A reading counts as good only when strictly above these values: an RSSI of -79 or higher
        /// qualifies but -80 does not, and for the other signal type an LQI of 10 or higher
        /// qualifies.
        /// </summary>
        private const int BleGoodSignalRssiThreshold = -80;
        private const int RfGoodSignalLqiThreshold = 9;
        private readonly List<EslBaseStation>? _baseStationList;
        private readonly int _unconfiguredEslConnectCount;
        private readonly int _offlineBaseStationCount;
        private readonly int _busyBaseStationCount;
        private readonly int _eslCount;
        private readonly int _linkedEslCount;
        private readonly int _unlinkedEslCount;
        private readonly int _inactiveEslCount;
        private readonly int _activeLinkedEslCount;
        private readonly int _errorLinkedEslCount;
        private readonly int _warningLinkedEslCount;
        private readonly int _linkedBatteryEmpty;
        private readonly int _linkedBatteryLow;
        private readonly int _linkedBatteryFull;
        private readonly int _linkedStatusPending;
        private readonly int _linkedStatusError;
        private readonly int _linkedGoodLqi;

        public ProductSyncResult ProductSync { get; } = ProductSyncResult.Latest;

        public OverViewModel()
        {
            // Each base station lands in at most one tally; the continue statements stop later
            // checks from counting it twice.
            _baseStationList = EslNetworkController.BaseStations;
            if (_baseStationList != null)
            {
                foreach (EslBaseStation baseStation in _baseStationList)
                {
                    // MQTT gateways are only ever counted as offline, never as busy.
                    if (MqttGatewayModel.IsMqttGateway(baseStation.Variant))
                    {
                        if (!baseStation.Connected) _offlineBaseStationCount++;
                        continue;
                    }

                    if (baseStation.Variant == EslBaseStationVariant.EslConnect)
                    {
                        // When no user holds an API key, an ESL Connect station is tallied as
                        // unconfigured instead of offline, and BaseStationCount later leaves it
                        // out.
                        if (!AccountTableHelper.HasUsersWithApiKey) _unconfiguredEslConnectCount++;
                        else if (!baseStation.Connected) _offlineBaseStationCount++;
                        continue;
                    }

                    if (!baseStation.Connected)
                    {
                        _offlineBaseStationCount++;
                        continue;
                    }

                    // Only connected stations reach this check, so the busy and offline counts
                    // never overlap.
                    if (baseStation.Reactivating || baseStation.EnergyScanning || baseStation.ExternallyConnected)
                    {
                        _busyBaseStationCount++;
                    }
                }
            }

            // Every row increments EslCount, but an unlinked row is tallied only when it is
            // active, so inactive unlinked ESLs appear in no other count.
            List<EslImageInfo>? statusRows = EslImageUpdater.EslList.Filter(EslList.StatusFilter.All);
            if (statusRows != null)
            {
                foreach (EslImageInfo ei in statusRows)
                {
                    _eslCount++;

                    bool linked = ei.IsLinked;
                    bool active = ei.IsActive;
                    EslImageInfo.TotalStatusSeverity tS = ei.TotalStatus;

                    if (linked)
                    {
                        _linkedEslCount++;
                        if (active)
                        {
                            _activeLinkedEslCount++;
                            // SignalIsRssi decides which of the two thresholds applies.
                            if ((ei.SignalIsRssi && ei.Signal > BleGoodSignalRssiThreshold) || (!ei.SignalIsRssi && ei.Signal > RfGoodSignalLqiThreshold))
                                _linkedGoodLqi++;
                        }
                        else
                        {
                            // InactiveEslCount therefore counts linked ESLs only.
                            _inactiveEslCount++;
                        }

                        // TagSpecific severity takes precedence, so a linked ESL with both bits
                        // set counts as an error and not as a warning.
                        if ((tS & EslImageInfo.TotalStatusSeverity.TagSpecific) != 0)
                            _errorLinkedEslCount++;
                        else if ((tS & EslImageInfo.TotalStatusSeverity.Warning) != 0)
                            _warningLinkedEslCount++;

                        // A null battery status is treated as NotPresent and falls into no battery
                        // tally; Low is grouped with Full and Good, while Critical feeds
                        // LinkedBatteryLow.
                        var battery = ei.BatteryStatus ?? BatteryLevels.NotPresent;
                        if (battery.HasFlag(BatteryLevels.Empty))
                            _linkedBatteryEmpty++;
                        else if (battery.HasFlag(BatteryLevels.Critical))
                            _linkedBatteryLow++;
                        else if (battery.HasFlag(BatteryLevels.Full) || battery.HasFlag(BatteryLevels.Good) || battery.HasFlag(BatteryLevels.Low))
                            _linkedBatteryFull++;

                        var imgFlags = ei.ImageStatus;
                        // NoTemplate or Error counts as an error whatever other bits are set; a
                        // pending ESL needs NotSent or Sending without Complete.
                        if (imgFlags.HasFlag(UpdateFlags.NoTemplate) || imgFlags.HasFlag(UpdateFlags.Error))
                        {
                            _linkedStatusError++;
                        }
                        else if ((imgFlags.HasFlag(UpdateFlags.NotSent) || imgFlags.HasFlag(UpdateFlags.Sending)) && !imgFlags.HasFlag(UpdateFlags.Complete))
                        {
                            _linkedStatusPending++;
                        }
                    }
                    else if (active)
                    {
                        _unlinkedEslCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Example: 5 stations, 2 of them unconfigured ESL Connect units, gives a count of 3.
        /// </summary>
        public int BaseStationCount => (_baseStationList?.Count ?? 0) - _unconfiguredEslConnectCount;
        public int OfflineBaseStationCount => _offlineBaseStationCount;
        public int BusyBaseStationCount => _busyBaseStationCount;
        public int EslCount => _eslCount;
        public int LinkedEslCount => _linkedEslCount;
        public int UnlinkedEslCount => _unlinkedEslCount;
        public int InactiveEslCount => _inactiveEslCount;
        public int ActiveLinkedEslCount => _activeLinkedEslCount;
        public int ErrorLinkedEslCount => _errorLinkedEslCount;
        public int WarningLinkedEslCount => _warningLinkedEslCount;
        public int LinkedBatteryEmpty => _linkedBatteryEmpty;
        public int LinkedBatteryLow => _linkedBatteryLow;
        public int LinkedBatteryFull => _linkedBatteryFull;
        public int LinkedStatusPending => _linkedStatusPending;
        public int LinkedStatusError => _linkedStatusError;
        public int LinkedGoodLQI => _linkedGoodLqi;
        public int LinksCount
        {
            get
            {
                // Rows are counted while holding the link table lock, the same object that other
                // link table code locks on.
                lock (LinkTableHelper.LinkTableLockObject)
                {
                    return CountLinkedRows(TableHelper.Links, Mivanix.EslControl.Properties.Settings.Default.UnlinkedId);
                }
            }
        }

        /// <summary>
        /// A null table counts as 0, and deleted rows are always skipped. Without an unlinked ID
        /// setting or an ID column, every remaining row counts; otherwise rows whose ID equals the
        /// unlinked ID under ordinal comparison are excluded.
        /// </summary>
        internal static int CountLinkedRows(System.Data.DataTable? links, string? unlinkedId)
        {
            if (links == null) return 0;

            IEnumerable<System.Data.DataRow> rows = links.Rows
                .Cast<System.Data.DataRow>()
                .Where(row => row.RowState != System.Data.DataRowState.Deleted);
            if (string.IsNullOrEmpty(unlinkedId) || !links.Columns.Contains("ID"))
            {
                return rows.Count();
            }

            return rows.Count(row => !string.Equals(row["ID"]?.ToString(), unlinkedId, StringComparison.Ordinal));
        }
        public bool ProductConnectionAvailable => ProductTableHelper.DataConnectionOK;
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the product side passes either with a working
        /// connection and a valid primary key or when the refresh method is NONE; logging must be
        /// connected in both cases.
        /// </summary>
        public bool DatabaseConnected => LogTableHelper.LoggingConnectionOK
            && (ProductTableHelper.DataConnectionOK && ProductTableHelper.HasValidPrimaryKey
                || DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.NONE);
        /// <summary>
        /// Only an IMPORT refresh method can report a rejected import.
        /// </summary>
        public bool DataImportRejected =>
            DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.IMPORT
            && SftpHelper.LastImportRejected;
        public bool DatabaseOK => LogTableHelper.LoggingConnectionOK && ProductTableHelper.DataConnectionOK && ProductTableHelper.DataOk;
        public bool LinkDatabaseConnected => LogTableHelper.LoggingConnectionOK;
        public bool StagingAndTriggersOK => LinkTableHelper.LinkStagingAndTriggersOK && ProductTableHelper.ProductStagingAndTriggersOK;
        public int ProductCount => ProductTableHelper.ProductTableCount;

        public string EBSStatus => GetEbsStatus(BaseStationCount, OfflineBaseStationCount, BusyBaseStationCount);

        /// <summary>
        /// Any offline station gives Error; otherwise having no stations, or any busy one, gives
        /// Warning. Example: 3 stations, 0 offline and 1 busy yields Warning.
        /// </summary>
        internal static string GetEbsStatus(int baseStationCount, int offlineBaseStationCount, int busyBaseStationCount)
        {
            if (offlineBaseStationCount > 0)
            {
                return "Error";
            }

            return baseStationCount == 0 || busyBaseStationCount > 0
                ? "Warning"
                : "OK";
        }

        public string ESLStatus
        {
            get
            {
                string eslStatus = "OK";
                int linkedCount = LinkedEslCount;
                // With no linked ESLs the division is 0/0, which is NaN, and every comparison with
                // NaN is false, so the status stays OK.
                double warnPct = WarningLinkedEslCount / Convert.ToDouble(linkedCount) * 100;
                if (warnPct >= Mivanix.EslControl.Properties.Settings.Default.WarnStatusLinkedProblemsPercentage)
                {
                    eslStatus = "Warning";
                }

                // Error is checked after Warning, so it overrides Warning when both percentages
                // reach their thresholds. Example: 20 linked ESLs with 2 errors gives 10%, which
                // is Error if the error threshold is 10 or less.
                double errPct = ErrorLinkedEslCount / Convert.ToDouble(linkedCount) * 100;
                if (errPct >= Mivanix.EslControl.Properties.Settings.Default.ErrStatusLinkedProblemsPercentage)
                {
                    eslStatus = "Error";
                }

                return eslStatus;
            }
        }

        public string DatabaseType
        {
            get
            {
                // SQL sources report the configured SQL format, defaulting to SQLServer when no
                // SQL settings exist; every other method, including an unset one read as the
                // enum's default value, reports its display name.
                if (DatabaseSettings.Default.Settings.Data.RefreshMethod.HasValue)
                {
                    if (DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.SQL)
                    {
                        return (DatabaseSettings.Default.DataConnection.Sql?.SqlFormat ?? DBaseType.SQLServer).ToString();
                    }
                }

                return EnumHelper<DataRefreshMethod>.GetDisplayValue(DatabaseSettings.Default.Settings.Data.RefreshMethod.GetValueOrDefault(), "Name", true);
            }
        }

        public string LinkDatabaseType
        {
            get
            {
                return DatabaseSettings.Default.LoggingConnection.Sql.SqlFormat.ToString();
            }
        }
    }
}
