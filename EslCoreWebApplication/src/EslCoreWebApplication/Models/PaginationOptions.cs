namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The rows-per-page choices of the tables and the cookie that remembers a table's choice.
    /// </summary>
    public static class PaginationOptions
    {
        public static IReadOnlyList<int> DefaultItemsPerPageOptions { get; } = new[] { 10, 25, 50, 100 };

        public static string GetItemsPerPagePreferenceKey(string controller, string action)
        {
            // an action may carry its query (the quick-link chooser's originalSearch): the cookie is named by the action alone
            return "ItemsPerPage_" + controller + "_" + action?.Split('?')[0];
        }

        /// <summary>
        /// The rows per page stored for the table (the cookie of AccountController.ItemsPerPagePaginator),
        /// else the first of DefaultItemsPerPageOptions.
        /// </summary>
        public static int GetItemsPerPage(string controller, string action)
        {
            string stored = Controllers.ApiClientHelper.Current?.Request.Cookies[GetItemsPerPagePreferenceKey(controller, action)];
            return int.TryParse(stored, out int itemsPerPage) && DefaultItemsPerPageOptions.Contains(itemsPerPage) ? itemsPerPage : DefaultItemsPerPageOptions[0];
        }
    }
}
