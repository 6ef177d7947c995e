/*
 * Keeps every EBSHub client's copy of the rendered base-station list current. Station events from
 * EslNetworkController and reactivation changes from EbsController only set a changed flag. A
 * one-shot one-second timer, restarted after each run, clears the flag. When the flag was set, the
 * timer run renders the Razor partial once per connection under that connection's culture and
 * sends it as UpdateEBSList. The hub adds connections with their language, removes them on
 * disconnect, and asks for an immediate send on connect or on request.
 */
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Timers;
using System.Text.Json;
using System.Collections.Generic;
using EslCoreWebApplication.Controllers;

namespace EslCoreWebApplication
{
    public class EBSHubMethods
    {
        private readonly IHubContext<EBSHub> _hubContext;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private System.Timers.Timer ebsUpdateTimer;
        private ConcurrentDictionary<string, string> LanguageForConnection { get; set; } = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// A value of 1 means the list must be re-sent; starting at 1 makes the first timer tick
        /// send to everyone connected.
        /// </summary>
        private int _contentChanged = 1;

        public EBSHubMethods(IHubContext<EBSHub> hubContext, IServiceScopeFactory serviceScopeFactory)
        {
            _hubContext = hubContext;
            _serviceScopeFactory = serviceScopeFactory;
            EslNetworkController.BaseStationConnectionEvent += OnBaseStationListChangedEvent;
            EslNetworkController.BaseStationTimeoutEvent += OnBaseStationListChangedEvent;
            EslNetworkController.BaseStationResetEvent += OnBaseStationListChangedEvent;
            EslNetworkController.EslAssociateEvent += OnEslAssociateEvent;
            EslNetworkController.BaseStationCommandEvent += OnBaseStationListChangedEvent;
            // Refresh the station list when the reactivation state changes.
            EbsController.ReactivationStateChanged += MarkContentChanged;

            ebsUpdateTimer = new System.Timers.Timer();
            ebsUpdateTimer.Interval = 1000; // 1 second
            // Without AutoReset, the next tick is scheduled only by the finally block in the
            // handler, so runs never overlap even when rendering and sending take longer than a
            // second.
            ebsUpdateTimer.AutoReset = false;
            ebsUpdateTimer.Elapsed += OnEbsTimedUpdateEvent;
            ebsUpdateTimer.Start();
        }

        private async void OnEbsTimedUpdateEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Reads and clears the flag in one step; a change signalled while this run is
                // sending sets the flag again and is picked up by the next tick.
                if (Interlocked.Exchange(ref _contentChanged, 0) == 0) { return; }
                foreach (var connection in LanguageForConnection)
                {
                    try
                    {
                        string connectionID = connection.Key;
                        // The connection may have disconnected since enumeration began, so its
                        // language is looked up again.
                        if (!LanguageForConnection.TryGetValue(connectionID, out var language)) { continue; }
                        // Sets the thread's UI culture before rendering so the partial view is
                        // localised for this connection; the list is rendered anew for each
                        // connection.
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(language);
                        var client = _hubContext.Clients.Client(connectionID);
                        string EBSListAsString = await GetEBSListViewAsString();
                        await client.SendAsync("UpdateEBSList", EBSListAsString);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one client is logged, and the remaining clients are still
                        // served.
                        Trace.WriteLine($"Could not update EBS client: {ex}");
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Could not process the EBS update timer: {ex}");
            }
            finally
            {
                // Restarting here keeps the timer running after errors and after ticks with no
                // change.
                ebsUpdateTimer.Start();
            }
        }

        private void MarkContentChanged()
        {
            Interlocked.Exchange(ref _contentChanged, 1);
        }

        private void OnEslAssociateEvent(EslBaseStation Base, EslEventArgs args)
        {
            MarkContentChanged();
        }

        public void OnBaseStationListChangedEvent(EbsEventArgs args)
        {
            MarkContentChanged();
        }

        public async Task<string> GetEBSListViewAsString()
        {
            try
            {
                // The renderer is resolved from a fresh scope, which is disposed once the string
                // is produced.
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    var rendererService = scope.ServiceProvider.GetService<IRazorPartialToStringRenderer>();
                    var EBSController = new EBSV1Controller();
                    List<EslBaseStation> connectedEbsList = EBSController.GetAllBaseStations();
                    var result = await rendererService.RenderPartialToStringAsync("~/Views/EBS/_ConnectedBaseStationTables.cshtml", connectedEbsList);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                // On any failure the client receives an empty string instead of the list.
                return "";
            }
        }

        public async Task SendEBSList(string connectionId)
        {
            var client = _hubContext.Clients.Client(connectionId);
            string EBSListAsString = await GetEBSListViewAsString();
            // Unlike the timer path, this sends with whatever UI culture the calling thread
            // already has.
            await client.SendAsync("UpdateEBSList", EBSListAsString);
        }

        public void SetLanguageForConnection(string connectionId, string language)
        {
            // Overwrites any language already stored for the id.
            LanguageForConnection[connectionId] = language;
        }

        public void RemoveClient(string connectionId)
        {
            try
            {
                LanguageForConnection.Remove(connectionId, out _);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
    }
}
