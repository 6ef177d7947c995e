using Microsoft.AspNetCore.Mvc;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// An API controller that streams one change channel of its hub methods as server-sent events.
    /// </summary>
    public abstract class SseControllerBase<THubMethods> : ControllerBase where THubMethods : BaseHubMethods
    {
        private readonly THubMethods? _hubMethods;

        protected SseControllerBase(THubMethods? hubMethods)
        {
            _hubMethods = hubMethods;
        }

        /// <summary>
        /// Keeps the response open as an event stream of the channel (and the keep-alive pings)
        /// until the client goes away.
        /// </summary>
        protected async Task SubscribeToSse(string eventType)
        {
            if (_hubMethods == null)
            {
                Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                return;
            }
            Response.ContentType = "text/event-stream";
            Response.Headers.CacheControl = "no-cache";
            Response.Headers["X-Accel-Buffering"] = "no";
            await Response.Body.FlushAsync();
            string clientId = Guid.NewGuid().ToString("N");
            _hubMethods.RegisterSseClient(clientId, Response, eventType);
            try
            {
                await Task.Delay(Timeout.Infinite, HttpContext.RequestAborted);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _hubMethods.RemoveSseClient(clientId, eventType);
            }
        }
    }
}
