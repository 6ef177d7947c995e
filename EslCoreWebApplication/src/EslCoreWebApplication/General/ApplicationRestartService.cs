/*
 * Stops the host after a user's HTTP response has finished sending, and kills the process if
 * shutdown stalls. AfterResponse registers a completion callback. The first callback to run claims
 * the shared requested flag, so repeated or concurrent calls trigger only one restart. That
 * callback starts an unawaited watchdog, logs the user action, then asks the host to stop. The
 * watchdog waits gracePeriod and calls exit(0) whether or not shutdown has finished.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Mivanix.EslControl;

namespace EslCoreWebApplication.General;

public sealed class ApplicationRestartService
{
    private readonly IHostApplicationLifetime lifetime;
    private readonly ILogger<ApplicationRestartService> logger;
    private readonly Action<int> exit;
    private readonly TimeSpan gracePeriod;
    /// <summary>
    /// 0 until the first completion callback claims the restart, then 1; it is never reset.
    /// </summary>
    private int requested;

    public ApplicationRestartService(
        IHostApplicationLifetime lifetime,
        ILogger<ApplicationRestartService> logger)
        : this(lifetime, logger, Environment.Exit, TimeSpan.FromSeconds(30))
    {
    }

    /// <summary>
    /// The exit action and delay can be replaced here; the public constructor uses Environment.Exit
    /// and 30 seconds.
    /// </summary>
    internal ApplicationRestartService(
        IHostApplicationLifetime lifetime,
        ILogger<ApplicationRestartService> logger,
        Action<int> exit,
        TimeSpan gracePeriod)
    {
        this.lifetime = lifetime;
        this.logger = logger;
        this.exit = exit;
        this.gracePeriod = gracePeriod;
    }

    public void AfterResponse(HttpResponse response, string username)
    {
        response.OnCompleted(() =>
        {
            if (System.Threading.Interlocked.Exchange(ref requested, 1) != 0)
            {
                return Task.CompletedTask;
            }

            // Started before logging and StopApplication and not awaited, so the fallback exit is
            // armed even if those calls throw or shutdown hangs.
            _ = ExitIfShutdownStalls();
            try
            {
                logger.LogWarning("EWS application restart requested by {Username}.", username);
                EslController.LogUserAction(username, "Application restart requested");
            }
            finally
            {
                // In finally so a failure in either logging call cannot skip the stop request.
                lifetime.StopApplication();
            }
            return Task.CompletedTask;
        });
    }

    private async Task ExitIfShutdownStalls()
    {
        await Task.Delay(gracePeriod);
        try
        {
            logger.LogError(
                "EWS did not exit within {Seconds} seconds after the restart request; exiting.",
                gracePeriod.TotalSeconds);
        }
        finally
        {
            // Exit code 0 is passed even on this timeout path, and running in finally means a
            // logging failure cannot block it.
            exit(0);
        }
    }
}
