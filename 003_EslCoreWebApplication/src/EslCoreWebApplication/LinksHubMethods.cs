using System.Data;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Sends the changes of the link table to the SSE clients of "links-changes" (a row as insert,
    /// update or delete; a reset when the table was read anew) and records them in the change
    /// epoch store.
    /// </summary>
    public class LinksHubMethods : BaseHubMethods, IDisposable
    {
        public const string Channel = "links-changes";
        private readonly ChangeEpochStore _changeEpochStore;

        public LinksHubMethods(IHubContext<Hub> hubContext, IServiceScopeFactory serviceScopeFactory, ChangeEpochStore changeEpochStore)
            : base(hubContext, serviceScopeFactory)
        {
            _changeEpochStore = changeEpochStore;
            LinkTableHelper.LinkChanged += OnLinkChanged;
            LinkTableHelper.LinkTableReset += OnLinkTableReset;
        }

        private void OnLinkChanged(DataRow row, string changeType)
        {
            _changeEpochStore.Touch(Channel);
            OnDataChangedEvent(row, Channel, changeType);
        }

        private void OnLinkTableReset()
        {
            _changeEpochStore.Touch(Channel);
            OnTableReset(Channel);
        }

        public void Dispose()
        {
            LinkTableHelper.LinkChanged -= OnLinkChanged;
            LinkTableHelper.LinkTableReset -= OnLinkTableReset;
        }
    }
}
