/*
 * Settings bag for filtering and searching an ESL list: a search string, a status filter, an
 * optional column to search and boolean match flags. They default to an empty string, SelectAll,
 * no column and false flags.
 */
using Mivanix.EslControl;
using EslCoreWebApplication.Models;

namespace EslCoreWebApplication
{
    public class FilterAndSearchOptions
    {
        public string SearchString { get; set; } = "";
        public EslList.StatusFilter Filter { get; set; } = EslList.StatusFilter.SelectAll;
        public ESL_COLUMNS? SearchColumn { get; set; } = null;
        public bool MatchCase { get; set; } = false;
        public bool ExactMatch { get; set; } = false;
        public bool Smaller { get; set; } = false;
        public bool Bigger { get; set; } = false;
        public bool Not { get; set; } = false;
    }
}
