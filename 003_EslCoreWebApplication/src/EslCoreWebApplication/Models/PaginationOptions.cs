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
            return "ItemsPerPage_" + controller + "_" + action;
        }
    }
}
