/*
 * Holds the displayed label rows in _rows, keyed by the 64-bit address and guarded by a lock on
 * that dictionary. Update adds or refreshes a row. Filter returns a new list sorted by address.
 * LiveFilter and Sort then rewrite or reorder the shared FilteredList under its own lock. The two
 * locks are never held together.
 */
namespace Mivanix.EslControl
{
    /// <summary>
    /// The label list: one row per label the network reported, filtered and sorted for display.
    /// FilteredList keeps its identity, so callers can lock it around LiveFilter, Sort and a read.
    /// </summary>
    public class EslList
    {
        public enum StatusFilter
        {
            All,
            Online,
            SelectAll
        }

        public enum SortOrder
        {
            ASC,
            DESC
        }

        /// <summary>
        /// Keyed by MAC.Int64, so two MAC_Address objects with the same value share one row.
        /// </summary>
        private readonly Dictionary<ulong, EslImageInfo> _rows = new Dictionary<ulong, EslImageInfo>();

        public List<EslImageInfo> FilteredList { get; } = new List<EslImageInfo>();

        public bool ContainsKey(MAC_Address mac)
        {
            // A null address returns false instead of throwing.
            lock (_rows) return mac != null && _rows.ContainsKey(mac.Int64);
        }

        public EslImageInfo GetItem(MAC_Address mac)
        {
            lock (_rows) return mac != null && _rows.TryGetValue(mac.Int64, out var row) ? row : null;
        }

        public List<EslImageInfo> Filter() => Filter(StatusFilter.All);

        public List<EslImageInfo> Filter(StatusFilter filter)
        {
            lock (_rows)
                return _rows.Values.Where(r => filter != StatusFilter.Online || r.IsActive).OrderBy(r => r.MAC.Int64).ToList();
        }

        /// <summary>Fills FilteredList with the rows whose column matches search ("" matches all).</summary>
        public void LiveFilter(string search, ESL_COLUMNS column, MatchType match, StatusFilter filter)
        {
            // Matching runs before FilteredList is locked, and the lock is held only for the swap.
            // A null search becomes "", which every cell contains, so it matches all rows except
            // under Exact, where it matches only empty cells.
            var rows = Filter(filter).Where(r => Matches(Cell(r, column), search ?? "", match)).ToList();
            lock (FilteredList)
            {
                FilteredList.Clear();
                FilteredList.AddRange(rows);
            }
        }

        public void Sort(ESL_COLUMNS column, SortOrder order)
        {
            lock (FilteredList)
            {
                // Lqi sorts by the numeric Signal, so 9 comes before 10, whereas as strings "10"
                // would come first. Every other column compares BaseName, because Cell returns
                // BaseName for any column but Lqi.
                Comparison<EslImageInfo> compare = column == ESL_COLUMNS.Lqi
                    ? (a, b) => a.Signal.CompareTo(b.Signal)
                    : (a, b) => string.Compare(Cell(a, column), Cell(b, column), StringComparison.OrdinalIgnoreCase);
                // DESC reuses the same comparison with its arguments swapped.
                FilteredList.Sort(order == SortOrder.DESC ? (a, b) => compare(b, a) : compare);
            }
        }

        /// <summary>Removes the row of a label that is no longer reported (an offline row).</summary>
        public void RemoveGhost(MAC_Address mac)
        {
            lock (_rows)
            {
                // Only rows with IsActive false are removed; an active row, or an unknown address,
                // is left as it is.
                if (mac != null && _rows.TryGetValue(mac.Int64, out var row) && !row.IsActive)
                    _rows.Remove(mac.Int64);
            }
        }

        internal EslImageInfo Update(EslLabel esl)
        {
            lock (_rows)
            {
                // esl.MAC must not be null, since it is read without a check. A new row is created
                // once per address; after that, the same row object gets the latest label and a
                // UTC LastSeen.
                if (!_rows.TryGetValue(esl.MAC.Int64, out var row))
                    _rows[esl.MAC.Int64] = row = new EslImageInfo(esl.MAC, esl);
                row.Esl = esl;
                row.LastSeen = DateTime.UtcNow;
                return row;
            }
        }

        internal void Clear()
        {
            lock (_rows) _rows.Clear();
            // Each lock is taken and released in turn, never nested, so a reader may briefly see
            // an empty _rows with the old FilteredList.
            lock (FilteredList) FilteredList.Clear();
        }

        private static string Cell(EslImageInfo r, ESL_COLUMNS column) => column == ESL_COLUMNS.Lqi ? r.Signal.ToString() : r.BaseName;

        /// <summary>
        /// Exact is ordinal equality, CaseSensitive is an ordinal substring match, and any other
        /// MatchType is a case-insensitive substring match.
        /// </summary>
        private static bool Matches(string cell, string search, MatchType match) => match switch
        {
            MatchType.Exact => cell == search,
            MatchType.CaseSensitive => cell.Contains(search, StringComparison.Ordinal),
            _ => cell.Contains(search, StringComparison.OrdinalIgnoreCase)
        };
    }
}
