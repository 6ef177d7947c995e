using System.Data;
using System.Globalization;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// One page of a table, searched and sorted as the request asks, for the pagination views.
    /// </summary>
    public class PaginationModel
    {
        public PaginationModel(DataTable table) : this(table, new PaginationRequestModel())
        {
        }

        public PaginationModel(DataTable table, PaginationRequestModel request)
        {
            Request = request ?? new PaginationRequestModel();
            Request.TableId = string.IsNullOrEmpty(Request.TableId) ? "paginator" + Guid.NewGuid().ToString("N") : Request.TableId;
            Request.ItemsPerPage = Request.ItemsPerPage > 0 ? Request.ItemsPerPage : PaginationOptions.GetItemsPerPage(Request.PaginationController, Request.PaginationAction);
            Headers = table?.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray() ?? Array.Empty<string>();
            KeyColumn = table == null ? Array.Empty<int>() : table.PrimaryKey.Length > 0 ? table.PrimaryKey.Select(c => c.Ordinal).ToArray()
                : Mivanix.EslControl.DatabaseSettings.Default.Settings.Data.PrimaryKey.Select(k => table.Columns.IndexOf(k)).Where(i => i >= 0).ToArray();
            Datarows = new List<object[]>();
            if (table == null)
            {
                return;
            }

            IEnumerable<DataRow> rows = table.Rows.Cast<DataRow>();
            TotalRecords = table.Rows.Count;
            if (!string.IsNullOrEmpty(SearchTerm))
            {
                int[] searched = SearchColumn == -2 || SearchColumn == -1 && KeyColumn.Length == 0 ? Enumerable.Range(0, Headers.Length).ToArray()
                    : SearchColumn == -1 ? KeyColumn : SearchColumn < Headers.Length ? new[] { SearchColumn } : Array.Empty<int>();
                rows = rows.Where(r => searched.Any(i => Convert.ToString(r[i], CultureInfo.CurrentCulture).Contains(SearchTerm, StringComparison.CurrentCultureIgnoreCase)));
            }
            if (SortColumn >= 0 && SortColumn < Headers.Length)
            {
                Comparer<object> comparer = Comparer<object>.Create(CompareValues);
                rows = SortAscending ? rows.OrderBy(r => r[SortColumn], comparer) : rows.OrderByDescending(r => r[SortColumn], comparer);
            }
            List<DataRow> filtered = rows.ToList();
            FilteredRecords = filtered.Count;
            int lastPage = Math.Max(0, (FilteredRecords - 1) / ItemsPerPage);
            Request.CurrentPage = Math.Clamp(CurrentPage, 0, lastPage);
            Datarows = filtered.Skip(CurrentPage * ItemsPerPage).Take(ItemsPerPage).Select(r => r.ItemArray).ToList();
        }

        /// <summary>No table (an empty page) for the request.</summary>
        public PaginationModel(PaginationRequestModel request) : this((DataTable)null, request)
        {
        }

        /// <summary>A page with these columns whose rows are not fetched yet (null): the table view asks for them with the request.</summary>
        public PaginationModel(string[] columns, PaginationRequestModel request) : this((DataTable)null, request)
        {
            Headers = columns ?? Array.Empty<string>();
            Datarows = null;
        }

        /// <summary>A page cut already (its rows are the data), of nItems matching rows.</summary>
        public PaginationModel(PaginationRequestModel request, string[] columns, List<object[]> data, int nItems, int nPages) : this((DataTable)null, request)
        {
            Headers = columns ?? Array.Empty<string>();
            Datarows = data ?? new List<object[]>();
            TotalRecords = FilteredRecords = nItems;
        }

        /// <summary>The request this page answers (current page brought within range).</summary>
        public PaginationRequestModel Request { get; }

        public string TableId => Request.TableId;
        public TableTypeEnum TableType => Request.TableType;
        public int CurrentPage => Request.CurrentPage;
        public int ItemsPerPage => Request.ItemsPerPage;
        public string SearchTerm => Request.SearchTerm;

        public int SortColumn
        {
            get { return Request.SortColumn; }
            set { Request.SortColumn = value; }
        }

        public bool SortAscending
        {
            get { return Request.SortAscending; }
            set { Request.SortAscending = value; }
        }

        public int SearchColumn
        {
            get { return Request.SearchColumn; }
            set { Request.SearchColumn = value; }
        }

        public string[] Headers { get; }

        /// <summary>The positions of the key columns (of the primary key, else of the configured product key).</summary>
        public int[] KeyColumn { get; }

        /// <summary>The rows of this page (none without a table; null while they are still to be fetched).</summary>
        public List<object[]> Datarows { get; }

        /// <summary>Per row of the page, whether it is shown highlighted.</summary>
        public List<bool> DataRowIsHighlighted { get; } = new();

        public int TotalRecords { get; }
        public int FilteredRecords { get; }

        /// <summary>Searching the key columns together (-1) is offered when the table has key columns.</summary>
        public bool PrimaryColumnsSearchFilterEnabled => KeyColumn.Length > 0;

        /// <summary>Empty cells first, then by value where both are of one comparable type, else by text.</summary>
        private static int CompareValues(object a, object b)
        {
            bool aEmpty = a == null || a == DBNull.Value, bEmpty = b == null || b == DBNull.Value;
            if (aEmpty || bEmpty)
            {
                return aEmpty == bEmpty ? 0 : aEmpty ? -1 : 1;
            }
            return a.GetType() == b.GetType() && a is IComparable comparable ? comparable.CompareTo(b)
                : string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
