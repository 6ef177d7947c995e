/*
 * Wires link-table change events to the SSE channel "links-changes". The constructor subscribes
 * the base class handlers to the static events of LinkTableHelper, so every link row change and
 * every table reset goes through TableChangeHubMethods. Dispose removes exactly the same two
 * handlers.
 */
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Sends the changes of the link table to the SSE clients of "links-changes".
    /// </summary>
    public class LinksHubMethods : TableChangeHubMethods, IDisposable
    {
        public const string Channel = "links-changes";

        public LinksHubMethods(IHubContext<Hub> hubContext, IServiceScopeFactory serviceScopeFactory, ChangeEpochStore changeEpochStore)
            : base(hubContext, serviceScopeFactory, changeEpochStore, Channel)
        {
            LinkTableHelper.LinkChanged += OnRowChanged;
            LinkTableHelper.LinkTableReset += OnReset;
        }

        public void Dispose()
        {
            // The events are static, so without these removals the helper would keep this instance
            // alive and keep calling it after disposal.
            LinkTableHelper.LinkChanged -= OnRowChanged;
            LinkTableHelper.LinkTableReset -= OnReset;
        }
    }
}
