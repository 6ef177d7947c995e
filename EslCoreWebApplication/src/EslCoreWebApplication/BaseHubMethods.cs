/*
 * Pushes server-sent events to HTTP responses that clients keep open, grouped by event type.
 * Callers register a response under a client id and an event type, and every registration also
 * joins the client to a built-in "ping" group. A timer broadcasts to the "ping" group right away
 * and then every 30 seconds. Derived classes turn data-row changes and table resets into JSON
 * messages. BroadcastToSubscribers writes each message to every response in the matching group,
 * serialising writes per response and dropping clients whose write fails.
 */
using Microsoft.AspNetCore.SignalR;
using System.Text.Json;
using System.Text;
using System.Collections.Concurrent;

namespace EslCoreWebApplication
{
    public abstract class BaseHubMethods
    {
        /// <summary>
        /// The outer key is the event type and the inner key is the client id; one response can sit
        /// in several groups, and every registered one is also in "ping".
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, HttpResponse>> _sseClients = new();
        private readonly System.Threading.Timer _keepAliveTimer;

        /// <summary>
        /// One write gate per response, so messages to the same client are never written concurrently.
        /// </summary>
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<HttpResponse, SemaphoreSlim> _writeGates = new();

        protected BaseHubMethods(IHubContext<Hub> hubContext, IServiceScopeFactory serviceScopeFactory)
        {
            // Initialize with a default "ping" event for keep-alive
            _sseClients["ping"] = new ConcurrentDictionary<string, HttpResponse>();

            // Start the keep-alive timer to send a ping every 30 second
            _keepAliveTimer = new System.Threading.Timer(async _ => await SendKeepAlive(), null, TimeSpan.Zero, TimeSpan.FromSeconds(30));
        }
        public void RegisterSseClient(string clientId, HttpResponse response, string eventType)
        {
            if (!_sseClients.ContainsKey(eventType))
            {
                _sseClients[eventType] = new ConcurrentDictionary<string, HttpResponse>();
            }
            // Registering the same client id again for a type replaces the stored response.
            _sseClients[eventType][clientId] = response;

            // Ensure the client is also subscribed to the ping event
            _sseClients["ping"][clientId] = response;
        }

        public void RemoveSseClient(string clientId, string eventType)
        {
            if (_sseClients.ContainsKey(eventType))
            {
                _sseClients[eventType].TryRemove(clientId, out _);
            }

            // Remove the client from the ping event once it is subscribed to no other event type
            if (_sseClients.Where(kvp => kvp.Key != "ping").All(dict => !dict.Value.ContainsKey(clientId)))
            {
                _sseClients["ping"].TryRemove(clientId, out _);
            }
        }

        private async Task SendKeepAlive()
        {
            // Send a keep-alive message with a timestamp
            var messageObject = new { type = "ping", timestamp = DateTime.UtcNow };
            await BroadcastToSubscribers("ping", messageObject);
        }

        /// <summary>
        /// This runs as async void so it can serve directly as an event callback, and any exception
        /// is logged instead of thrown. The message carries every column of the row keyed by column
        /// name; for example, a row with columns Id and Name becomes {type, data:{Id, Name}}.
        /// </summary>
        protected async void OnDataChangedEvent(System.Data.DataRow row, string eventType, string changeType)
        {
            try
            {
                if (row == null) { return; }

                var messageObject = new
                {
                    type = changeType,
                    data = row.Table.Columns.Cast<System.Data.DataColumn>().ToDictionary(col => col.ColumnName, col => row[col])
                };

                await BroadcastToSubscribers(eventType, messageObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in OnDataChangedEvent: " + ex.Message);
            }
        }

        protected void OnTableReset(string eventType)
        {
            try
            {
                var messageObject = new
                {
                    type = "reset"
                };

                BroadcastToSubscribers(eventType, messageObject);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in OnTableReset: " + ex.Message);
            }
        }

        protected async Task BroadcastToSubscribers(string eventType, object messageObject)
        {
            // Event types nobody has registered for are ignored.
            if (!_sseClients.ContainsKey(eventType)) { return; }

            // Each message is one SSE frame: a data line holding the JSON, ended by a blank line.
            // For example, a reset becomes data: {"type":"reset"} followed by two newlines.
            var message = $"data: {JsonSerializer.Serialize(messageObject)}\n\n";
            var messageBytes = Encoding.UTF8.GetBytes(message);

            foreach (var client in _sseClients[eventType])
            {
                try
                {
                    // The gate is created on first use and shared by every group the response
                    // belongs to, so a ping and a data message never interleave on one stream.
                    var gate = _writeGates.GetValue(client.Value, _ => new SemaphoreSlim(1, 1));
                    await gate.WaitAsync();
                    try
                    {
                        await client.Value.Body.WriteAsync(messageBytes, 0, messageBytes.Length);
                        await client.Value.Body.FlushAsync();
                    }
                    finally
                    {
                        gate.Release();
                    }
                }
                catch
                {
                    // Any failure, from the write or the flush, counts as a disconnect. The client
                    // leaves this group, and also leaves the ping group once no other group holds
                    // it.
                    RemoveSseClient(client.Key, eventType); // Automatically remove disconnected clients
                }
            }
        }
    }
}
