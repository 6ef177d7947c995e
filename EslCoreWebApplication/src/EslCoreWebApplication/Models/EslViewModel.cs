/*
 * Holds the query state for the ESL list page; the status table itself is read live from
 * TableHelper.LabelStatus on each access.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;
    using System;
    using System.Data;

    public class EslViewModel
    {
        public DataTable ESLs => TableHelper.LabelStatus;
        /// <summary>
        /// True when either a filter or a search term is non-empty.
        /// </summary>
        public bool queryString => !string.IsNullOrEmpty(filter) || !string.IsNullOrEmpty(search);
        public string? filter { get; }
        public string? sort { get; } = "ID";
        public string? search { get; }
        public bool smallerThan { get; }
        public bool biggerThan { get; }

        public EslViewModel(
            string? filter = null,
            string? search = null,
            string? sort = null,
            string? smallerThan = null,
            string? biggerThan = null)
        {
            this.filter = filter;
            this.search = search;
            this.sort = sort;
            // Convert.ToBoolean returns false for null and parses "true" or "false"
            // case-insensitively; any other text throws a FormatException.
            this.smallerThan = Convert.ToBoolean(smallerThan);
            this.biggerThan = Convert.ToBoolean(biggerThan);
        }
    }
}
