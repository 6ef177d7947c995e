using System.Data;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.SignalR;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Sends the changes of one table to the SSE clients of its channel (a row as insert, update or
    /// delete; a reset when the table was read anew) and records them in the change epoch store.
    /// </summary>
    public abstract class TableChangeHubMethods : BaseHubMethods
    {
        private readonly ChangeEpochStore _changeEpochStore;
        private readonly string _channel;

        protected TableChangeHubMethods(IHubContext<Hub> hubContext, IServiceScopeFactory serviceScopeFactory, ChangeEpochStore changeEpochStore, string channel)
            : base(hubContext, serviceScopeFactory)
        {
            _changeEpochStore = changeEpochStore;
            _channel = channel;
        }

        protected void OnRowChanged(DataRow row, string changeType)
        {
            _changeEpochStore.Touch(_channel);
            OnDataChangedEvent(row, _channel, changeType);
        }

        protected void OnReset()
        {
            _changeEpochStore.Touch(_channel);
            OnTableReset(_channel);
        }
    }
}
