/*
 * Builds the label rows of the ESL page and keeps every connected page up to date. GetRows merges
 * the stored label status table with the live list from the stations, and CreateRow turns each
 * label into cells and statuses. Matches and Sort apply a connection's search, filters and order,
 * and Render turns the rows into HTML through the _ESLRows partial. Label and link events only
 * mark a MAC in a shared set; a one-second timer drains that set and pushes the changed rows. Hub
 * calls and the timer both change a connection's Client, under a lock on that object.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Timers;
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;
using EslCoreWebApplication.Models;

namespace EslCoreWebApplication
{
    /// <summary>
    /// The live label list of /ESL (hub /ESLHub, _ESLListUpdater): one row per label the base
    /// stations know (EslImageUpdater.EslList) or the label status table holds, with its links and
    /// products. Each connection keeps its search, filters and sort; labels that change are pushed
    /// once a second to the connections whose user keeps AutoUpdate on.
    /// </summary>
    public class ESLHubMethods : IDisposable
    {
        /// <summary>
        /// Only names in these two arrays can be columns or sort keys. GetRowsHtml drops any other
        /// name the page sends, and Sort falls back to ID.
        /// </summary>
        public static readonly string[] SimpleColumns = { "MAC", "ID", "Description", "Status", "BaseStation" };
        public static readonly string[] MoreColumns = { "Image", "Variant", "Signal", "Battery", "LastSeen" };

        /// <summary>The status filters of the page; a row shows when it has one of those chosen.</summary>
        public static readonly string[] StatusFilters = { "Online", "Offline", "Linked", "Unlinked", "Warning", "Error" };

        /// <summary>
        /// Display text lives in Cells, keyed by column name, while the status filters test the
        /// separate Statuses set, which ignores case.
        /// </summary>
        public class Row
        {
            public string MAC { get; set; }
            public Dictionary<string, string> Cells { get; } = new();
            public HashSet<string> Statuses { get; } = new(StringComparer.OrdinalIgnoreCase);
            public string StatusClass { get; set; }
            public string ImageClass { get; set; }
            public string Warning { get; set; }
            public string ProductId { get; set; }
        }

        /// <summary>The rows and the columns to render them with (_ESLRows).</summary>
        public record RowsModel(string[] Columns, List<Row> Rows);

        /// <summary>
        /// Created by AddClient, or with these defaults by Of for a connection not seen yet.
        /// Language defaults to the UI culture of the thread that creates it.
        /// </summary>
        private class Client
        {
            public string Language = CultureInfo.CurrentUICulture.Name;
            public bool AutoUpdate = true;
            public FilterAndSearchOptions Options = new();
            public string[] Filters = Array.Empty<string>();
            public string SortColumn = "ID";
            public bool Ascending = true;
            public string[] Columns = SimpleColumns;
            /// <summary>The labels in view, those the page was sent, and those that changed out of view.</summary>
            public HashSet<string> Visible = new(), Known = new(), Stale = new();
            /// <summary>Pushes start once the page asked for its list (UpdateFilterOptions).</summary>
            public bool Listed;
        }

        private readonly IHubContext<ESLHub> _hubContext;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ConcurrentDictionary<string, Client> _clients = new();
        /// <summary>
        /// Works as a concurrent set of MACs changed since the last tick; the value is ignored.
        /// Several changes to one label within a second therefore collapse into one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _changed = new();
        /// <summary>
        /// AutoReset is off and the handler restarts the timer only when it finishes, so ticks
        /// never overlap, even when a push takes longer than a second.
        /// </summary>
        private readonly System.Timers.Timer _timer = new(1000) { AutoReset = false };

        public ESLHubMethods(IHubContext<ESLHub> hubContext, IServiceScopeFactory serviceScopeFactory)
        {
            _hubContext = hubContext;
            _serviceScopeFactory = serviceScopeFactory;
            // These are static events, so Dispose must unsubscribe them, or the helpers keep
            // calling this instance.
            LabelStatusHelper.LabelStatusChanged += OnLabelChanged;
            LinkTableHelper.LinkChanged += OnLinkChanged;
            _timer.Elapsed += OnTimedUpdate;
            _timer.Start();
        }

        public void Dispose()
        {
            LabelStatusHelper.LabelStatusChanged -= OnLabelChanged;
            LinkTableHelper.LinkChanged -= OnLinkChanged;
            _timer.Dispose();
        }

        private void OnLabelChanged(MAC_Address mac) => _changed[mac.ToString()] = true;

        /// <summary>
        /// The link row's MAC is normalised through MAC_Address so the key has the same form as
        /// Row.MAC; the change type is not used.
        /// </summary>
        private void OnLinkChanged(DataRow row, string type) => _changed[new MAC_Address(Convert.ToString(row["MAC"])).ToString()] = true;

        public void AddClient(string connectionId, string language, bool autoUpdate)
        {
            _clients[connectionId] = new Client { Language = language, AutoUpdate = autoUpdate };
        }

        public void RemoveClient(string connectionId)
        {
            _clients.TryRemove(connectionId, out _);
        }

        /// <summary>
        /// A hub call for a connection missing from the dictionary gets a default client with
        /// AutoUpdate on, which stays until RemoveClient.
        /// </summary>
        private Client Of(string connectionId) => _clients.GetOrAdd(connectionId, _ => new Client());

        public void SetFilterOptions(string connectionId, FilterAndSearchOptions options, string[] filters)
        {
            Client client = Of(connectionId);
            client.Options = options;
            client.Filters = filters ?? Array.Empty<string>();
        }

        public void SetSort(string connectionId, string column, bool ascending)
        {
            Client client = Of(connectionId);
            client.SortColumn = column;
            client.Ascending = ascending;
        }

        /// <summary>Keeps the labels in view and pushes those among them that changed while out of view.</summary>
        public async Task SetVisible(string connectionId, string[] macs)
        {
            Client client = Of(connectionId);
            List<string> stale;
            lock (client)
            {
                // A null list empties the view. stale holds the labels that changed while out of
                // view and are now back in view; they leave Stale so each is sent only once.
                client.Visible = new HashSet<string>(macs ?? Array.Empty<string>());
                stale = client.Stale.Where(client.Visible.Contains).ToList();
                client.Stale.ExceptWith(stale);
            }
            if (client.AutoUpdate && stale.Count > 0)
            {
                // The rows are taken fresh from GetRows, so the page gets the labels' current
                // state.
                await _hubContext.Clients.Client(connectionId).SendAsync("UpdateESLList", await Render(client.Columns, GetRows().Where(r => stale.Contains(r.MAC)).ToList()));
            }
        }

        /// <summary>The rows of these labels, in this order, rendered with these columns (the connection keeps them for its pushes).</summary>
        public Task<string> GetRowsHtml(string connectionId, string[] columns, string[] macs)
        {
            Client client = Of(connectionId);
            // Unknown column names are dropped and null gives SimpleColumns. The result is kept,
            // so later pushes to this connection use the same columns.
            client.Columns = columns?.Where(c => SimpleColumns.Contains(c) || MoreColumns.Contains(c)).ToArray() ?? SimpleColumns;
            Dictionary<string, Row> rows = GetRows().ToDictionary(r => r.MAC);
            // MACs with no current row are skipped and duplicates are removed, keeping the
            // caller's order. For example, A, X, A with no row for X gives only A.
            var wanted = (macs ?? Array.Empty<string>()).Where(rows.ContainsKey).Distinct().Select(m => rows[m]).ToList();
            return Render(client.Columns, wanted);
        }

        /// <summary>The rows of every label the connection's search and filters keep, in its sort order.</summary>
        public Task<string> GetFilteredRowsHtml(string connectionId)
        {
            Client client = Of(connectionId);
            List<Row> rows = Sort(GetRows().Where(r => Matches(r, client)), client).ToList();
            lock (client)
            {
                // The page now holds exactly these rows, so Known is reset to them and Stale is
                // cleared. Listed lets the timer push to this connection from now on.
                client.Known = new HashSet<string>(rows.Select(r => r.MAC));
                client.Stale.Clear();
                client.Listed = true;
            }
            return Render(client.Columns, rows);
        }

        private async void OnTimedUpdate(object source, ElapsedEventArgs e)
        {
            try
            {
                if (_changed.IsEmpty)
                {
                    return;
                }
                // The keys are copied and then removed from the set, and only those MACs are
                // rebuilt from GetRows. A MAC that no longer has a row sends nothing.
                var macs = _changed.Keys.ToList();
                macs.ForEach(m => _changed.TryRemove(m, out _));
                List<Row> rows = GetRows().Where(r => macs.Contains(r.MAC)).ToList();
                foreach (var (connectionId, client) in _clients)
                {
                    List<Row> shown;
                    lock (client)
                    {
                        // Rows the page holds out of view are sent once they come into view (SetVisible).
                        shown = rows.Where(r => Matches(r, client) && (client.Visible.Contains(r.MAC) || !client.Known.Contains(r.MAC))).ToList();
                        // Matching changed rows that are not sent become stale. Example: the page
                        // knows A and B and shows only A, and A, B and C all change and match. A
                        // and C are sent, B joins Stale, and Known gains A and C.
                        client.Stale.UnionWith(rows.Where(r => Matches(r, client)).Select(r => r.MAC).Except(shown.Select(r => r.MAC)));
                        client.Known.UnionWith(shown.Select(r => r.MAC));
                    }
                    // Stale and Known are updated even when nothing is pushed, so a connection
                    // with AutoUpdate off or no list yet still keeps them current.
                    if (!client.AutoUpdate || !client.Listed || shown.Count == 0)
                    {
                        continue;
                    }
                    try
                    {
                        // The timer thread takes this client's UI culture before rendering, so the
                        // partial renders for that client's language. Each client sets it again.
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(client.Language);
                        await _hubContext.Clients.Client(connectionId).SendAsync("UpdateESLList", await Render(client.Columns, shown));
                    }
                    catch (Exception ex)
                    {
                        // A failing connection is logged and skipped, so the remaining connections
                        // still get their update.
                        Trace.WriteLine($"Could not update ESL client: {ex}");
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Could not process the ESL update timer: {ex}");
            }
            finally
            {
                // The restart sits in finally, so a failed tick still schedules the next one.
                // After Dispose, Start throws ObjectDisposedException, which is swallowed and ends
                // the cycle.
                try
                {
                    _timer.Start();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private async Task<string> Render(string[] columns, List<Row> rows)
        {
            // Each render resolves the renderer from its own scope, which is disposed when the
            // render ends, since this object is not tied to any request.
            using var scope = _serviceScopeFactory.CreateScope();
            var renderer = scope.ServiceProvider.GetRequiredService<IRazorPartialToStringRenderer>();
            return await renderer.RenderPartialToStringAsync("~/Views/ESL/_ESLRows.cshtml", new RowsModel(columns, rows));
        }

        /// <summary>A row for each label of the status table, replaced by the live one for the labels a station knows.</summary>
        public static List<Row> GetRows()
        {
            DataTable status = TableHelper.LabelStatus;
            var rows = new Dictionary<string, Row>();
            // Stored rows come first, and only those with a valid MAC are kept. A live label then
            // replaces the row with the same MAC string; with no stored row, it gets a null stored
            // row.
            foreach (DataRow stored in status.Rows)
            {
                var mac = new MAC_Address(Convert.ToString(stored["MAC"]));
                if (mac.IsValid)
                {
                    rows[mac.ToString()] = CreateRow(mac, null, stored);
                }
            }
            foreach (EslImageInfo info in EslImageUpdater.EslList.Filter())
            {
                // Find looks the MAC string up in the status table's primary key, so stored values
                // can fill the cells the live info lacks.
                rows[info.MAC.ToString()] = CreateRow(info.MAC, info, status.Rows.Find(info.MAC.ToString()));
            }
            return rows.Values.ToList();
        }

        private static Row CreateRow(MAC_Address mac, EslImageInfo info, DataRow stored)
        {
            // With no stored row, every stored column reads as empty text.
            string Stored(string column) => stored == null ? "" : Convert.ToString(stored[column]);
            List<EslLink> links;
            lock (LinkTableHelper.LinkTableLockObject)
            {
                // The links are copied while the link table lock is held, so they can be read
                // after it is released. No index or no entry gives an empty list.
                links = LinkTableHelper.IndexedLinksByMac != null && LinkTableHelper.IndexedLinksByMac.TryGetValue(mac.Int64, out var found) ? found.ToList() : new List<EslLink>();
            }
            var linkInfos = links.Select(l => new EslLinkModel.LinkInfo(l)).ToList();
            // Only a live label reported active counts as online, so a label known only from the
            // status table is always Offline.
            bool online = info?.IsActive == true;
            var row = new Row { MAC = mac.ToString(), ProductId = linkInfos.FirstOrDefault()?.Id };
            bool isError = false;
            // Warnings are looked up only for live labels; for other labels isError stays false.
            row.Warning = info == null ? null : EslImageInfo.WarningStatus(row.MAC, out isError);
            row.Statuses.Add(online ? "Online" : "Offline");
            row.Statuses.Add(links.Count > 0 ? "Linked" : "Unlinked");
            if (row.Warning != null)
            {
                row.Statuses.Add(isError ? "Error" : "Warning");
            }
            // Offline wins over any warning. An online label is good without a warning, bad with
            // an error and medium with a plain warning.
            row.StatusClass = !online ? "inactive" : row.Warning == null ? "good" : isError ? "bad" : "medium";

            var linkModel = new EslLinkModel { CurrentLink = linkInfos.FirstOrDefault(), ImageSlots = info?.Images ?? new List<EslImage>() };
            // A missing template overrides the computed image state. Without live info, the image
            // status counts as Idle.
            UnlinkedImageDisplayState image = linkModel.UnlinkedTemplateMissing ? UnlinkedImageDisplayState.NoTemplate
                : EslStatusPresentation.GetUnlinkedImageDisplayState(!online, linkModel.ImageSlots.Any(i => i.HasBitmap), info?.ImageStatus ?? UpdateFlags.Idle);
            row.ImageClass = EslStatusPresentation.GetUnlinkedImageCssClass(image);

            string state = Stored("STATUS");
            row.Cells["MAC"] = row.MAC;
            // Each link gives its Id, with the layer in brackets when it has one, for example 1234
            // (Top); the links are joined with commas.
            row.Cells["ID"] = string.Join(", ", linkInfos.Select(l => l.Layer == "" ? l.Id : l.Id + " (" + l.Layer + ")"));
            row.Cells["Description"] = string.Join(", ", linkInfos.Select(l => l.Description).Where(d => !string.IsNullOrEmpty(d)));
            // Online implies live info, so info.Esl is read only then. A stored status other than
            // Offline wins; an empty or Offline stored status falls back to the station's status.
            row.Cells["Status"] = online ? (state != "" && state != LabelStatusHelper.Offline ? state : info.Esl.Status.ToString()) : LabelStatusHelper.Offline;
            row.Cells["BaseStation"] = string.IsNullOrEmpty(info?.BaseName) ? Stored("BASESTATION") : info.BaseName;
            row.Cells["Image"] = image.ToString();
            // These cells prefer the live value and fall back to the stored one when there is no
            // live info or the value is null. LastSeen always comes from the status table.
            row.Cells["Variant"] = info?.Variant.ToString() ?? Stored("VARIANT");
            row.Cells["Signal"] = info?.Esl?.lqi?.ToString() ?? Stored("SIGNAL");
            row.Cells["Battery"] = info?.BatteryStatus?.ToString() ?? Stored("BATTERY");
            row.Cells["LastSeen"] = Stored("LASTSEEN");
            return row;
        }

        /// <summary>
        /// The row has one of the chosen statuses (any when none is chosen) and one of its cells
        /// holds the search text (equals it when exact; with smaller or bigger, a number below or
        /// above it); not keeps the rows that do not match the search.
        /// </summary>
        private static bool Matches(Row row, Client client)
        {
            // When filters are chosen, a row must have at least one of those statuses. No filter
            // keeps every row.
            if (client.Filters.Length > 0 && !client.Filters.Any(row.Statuses.Contains))
            {
                return false;
            }
            FilterAndSearchOptions o = client.Options;
            if (string.IsNullOrEmpty(o.SearchString))
            {
                return true;
            }
            StringComparison comparison = o.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // The search text is parsed with the invariant culture. If it is not a number, the
            // Smaller and Bigger searches match nothing.
            bool number = decimal.TryParse(o.SearchString, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal limit);
            // Example: searching 50 with Smaller keeps a row that has a cell 30, because 30 parses
            // and is below 50; cells that do not parse are skipped. Smaller and Bigger take
            // precedence over ExactMatch, and Smaller over Bigger.
            bool found = row.Cells.Values.Any(cell =>
                (o.Smaller || o.Bigger) ? number && decimal.TryParse(cell, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) && (o.Smaller ? value < limit : value > limit)
                : o.ExactMatch ? string.Equals(cell, o.SearchString, comparison)
                : cell.Contains(o.SearchString, comparison));
            // Not flips only the search result. A row the status filter rejected has already
            // returned false.
            return found != o.Not;
        }

        private static IEnumerable<Row> Sort(IEnumerable<Row> rows, Client client)
        {
            // The sort column is matched to the known columns ignoring case; any other name sorts
            // by ID.
            string column = SimpleColumns.Concat(MoreColumns).FirstOrDefault(c => c.Equals(client.SortColumn, StringComparison.OrdinalIgnoreCase)) ?? "ID";
            // Signal sorts as a number, and cells that do not parse count as int.MinValue, so they
            // come first in ascending order. Every other column sorts by its text, so all keys in
            // one column share a type, as Comparer<object>.Default needs.
            Func<Row, object> key = column == "Signal" ? r => int.TryParse(r.Cells[column], out int n) ? n : int.MinValue : r => r.Cells[column];
            IOrderedEnumerable<Row> sorted = client.Ascending ? rows.OrderBy(key, Comparer<object>.Default) : rows.OrderByDescending(key, Comparer<object>.Default);
            // Ties are broken by MAC, so rows with equal keys come out in the same order on every
            // render.
            return sorted.ThenBy(r => r.MAC);
        }
    }
}
