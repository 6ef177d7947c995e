namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The paging state of one table on a page: the pages post it back (JSON) to
    /// PaginationController/PaginationAction for every page, sort or search.
    /// </summary>
    public class PaginationRequestModel
    {
        public PaginationRequestModel()
        {
        }

        /// <param name="itemsPerPage">rows per page; null for the table's stored choice (PaginationOptions.GetItemsPerPage)</param>
        /// <param name="searchColumn">column searched: its index, -1 the key columns, -2 all columns</param>
        /// <param name="responseActionForRowRetrieval">controller that hands out a row's editor</param>
        /// <param name="responseTableActionForRowRetrieval">its action</param>
        public PaginationRequestModel(int? itemsPerPage, int currentPage, int sortColumn, bool sortAscending, int searchColumn, string searchTerm = "",
            string responseController = "", string responseAction = "", string responseActionForRowRetrieval = "", string responseTableActionForRowRetrieval = "",
            TableTypeEnum responseTableType = TableTypeEnum.Other, string responseTablesId = null, bool withFreezeColumns = false)
        {
            ItemsPerPage = itemsPerPage ?? PaginationOptions.GetItemsPerPage(responseController, responseAction);
            CurrentPage = currentPage;
            SortColumn = sortColumn;
            SortAscending = sortAscending;
            SearchColumn = searchColumn;
            SearchTerm = searchTerm;
            PaginationController = responseController;
            PaginationAction = responseAction;
            RowRetrievalController = responseActionForRowRetrieval;
            RowRetrievalAction = responseTableActionForRowRetrieval;
            TableType = responseTableType;
            TableId = responseTablesId;
            WithFreezeColumns = withFreezeColumns;
        }

        /// <summary>Rows per page; 0 until set: PaginationModel then opens the table with its stored choice.</summary>
        public int ItemsPerPage { get; set; }
        public int CurrentPage { get; set; }
        public int SortColumn { get; set; }
        public bool SortAscending { get; set; } = true;
        public int SearchColumn { get; set; } = -1;
        public string SearchTerm { get; set; } = "";
        public string PaginationController { get; set; } = "";
        public string PaginationAction { get; set; } = "";
        public string RowRetrievalController { get; set; } = "";
        public string RowRetrievalAction { get; set; } = "";
        public TableTypeEnum TableType { get; set; }
        public string TableId { get; set; }
        /// <summary>The key columns stay in view while the table scrolls sideways.</summary>
        public bool WithFreezeColumns { get; set; }
    }
}
