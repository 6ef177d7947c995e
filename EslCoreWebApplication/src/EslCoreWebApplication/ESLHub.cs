using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// The live label list (/ESLHub, _ESLListUpdater): the page asks for rows by MAC, tells which
    /// are in view and sets its search and filters; the server pushes UpdateESLList(html).
    /// </summary>
    public class ESLHub : Hub
    {
        private readonly ESLHubMethods _methods;

        public ESLHub(ESLHubMethods methods)
        {
            _methods = methods;
        }

        public override async Task OnConnectedAsync()
        {
            // Live updates follow the user's AutoUpdate preference (cookie of /Account/AutoUpdate, on by default).
            string cookie = Context.GetHttpContext()?.Request.Cookies["AutoUpdate"];
            bool autoUpdate = (bool?)StringCaster.Cast(cookie, typeof(bool?)) ?? true;
            _methods.AddClient(Context.ConnectionId, Thread.CurrentThread.CurrentUICulture.Name, autoUpdate);
            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            _methods.RemoveClient(Context.ConnectionId);
            await base.OnDisconnectedAsync(exception);
        }

        public Task<string> GetESLList(string[] columns, string[] macs)
        {
            return _methods.GetRowsHtml(Context.ConnectionId, columns, macs);
        }

        /// <summary>The rows in view: changes of rows out of view wait until they come into view.</summary>
        public Task SetVisibleMACs(string[] macs)
        {
            return _methods.SetVisible(Context.ConnectionId, macs);
        }

        /// <summary>Sets the search and filters and pushes the rows they keep to the caller.</summary>
        public async Task UpdateFilterOptions(string search, string[] filters, bool matchCase, bool exact, bool smaller, bool bigger, bool not)
        {
            var options = new FilterAndSearchOptions { SearchString = search ?? "", MatchCase = matchCase, ExactMatch = exact, Smaller = smaller, Bigger = bigger, Not = not };
            _methods.SetFilterOptions(Context.ConnectionId, options, filters);
            await Clients.Caller.SendAsync("UpdateESLList", await _methods.GetFilteredRowsHtml(Context.ConnectionId));
        }

        /// <summary>The column the pushed rows are sorted by (the page's column headers).</summary>
        public void SetSortColumn(string column, bool ascending)
        {
            _methods.SetSort(Context.ConnectionId, column, ascending);
        }
    }
}
