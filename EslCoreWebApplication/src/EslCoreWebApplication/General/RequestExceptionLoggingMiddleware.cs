/*
 * Wraps the rest of the request pipeline so that any exception escaping it is written as one
 * bounded log entry and then rethrown unchanged. The exception is a cancellation caused by the
 * client aborting the request. The static Log builds the entry from the trace identifier, method,
 * endpoint, route pattern, two route values and the user, passing each value through Safe. Log is
 * internal so other code can log with its own operation label.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Mivanix.EslControl;
using System.Text;

namespace EslCoreWebApplication.General;

/// <summary>
/// Logs exceptions from every top-level HTTP request before the exception escapes to Kestrel or
/// returns an empty unhandled response.
/// </summary>
public sealed class RequestExceptionLoggingMiddleware
{
    internal const string ResponseHeaderName = "X-EWS-Request-Error";
    internal const string UserMessage = "Something went wrong while processing your request.";
    private readonly RequestDelegate _next;

    public RequestExceptionLoggingMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await _next(context);
        }
        catch (OperationCanceledException) when (context.RequestAborted.IsCancellationRequested)
        {
            // A cancellation caused by the client disconnecting is rethrown without logging.
            // Cancellations from other tokens fall through to the general handler and are logged.
            throw;
        }
        catch (Exception exception)
        {
            Log(context, exception, "Unhandled HTTP request");
            // Rethrowing keeps the original exception and stack for outer handlers.
            throw;
        }
    }

    internal static void Log(HttpContext context, Exception exception, string operation)
    {
        try
        {
            Endpoint? endpoint = context.GetEndpoint();
            StringBuilder details = new StringBuilder()
                .Append(operation)
                .Append(" [").Append(Safe(context.TraceIdentifier)).Append("]: ")
                .Append(Safe(context.Request.Method))
                .Append("; endpoint=").Append(Safe(endpoint?.DisplayName ?? "(before routing)"));

            if (endpoint is RouteEndpoint routeEndpoint)
            {
                details.Append("; route=").Append(Safe(routeEndpoint.RoutePattern.RawText));
            }

            foreach (string routeValueName in new[] { "mac", "imageId" })
            {
                if (context.Request.RouteValues.TryGetValue(routeValueName, out object? routeValue))
                {
                    details.Append("; ")
                        .Append(routeValueName).Append('=')
                        .Append(Safe(routeValue?.ToString()));
                }
            }

            string? user = GetUser(context);
            if (!string.IsNullOrEmpty(user))
            {
                details.Append("; user=").Append(Safe(user));
            }

            details.AppendLine().Append(exception.ToString());
            string message = details.ToString();
            if (message.Length > 2048)
            {
                // 2033 characters plus the 15-character suffix keep the message at exactly 2048
                // characters.
                message = message[..2033] + "... [truncated]";
            }
            EslController.LogException(message);
        }
        catch (Exception loggingException)
        {
            // Falls back to Trace and swallows any further error, so a logging failure never
            // replaces the exception that InvokeAsync rethrows.
            try
            {
                Trace.WriteLine($"Request exception logging failed [{context.TraceIdentifier}]: {loggingException}");
                Trace.WriteLine(exception.ToString());
            }
            catch
            {
            }
        }
    }

    private static string? GetUser(HttpContext context)
    {
        try
        {
            // Prefers the user stored in the session, then the authenticated identity name. Any
            // exception while reading either yields null, so the entry is still written.
            return context.Features.Get<Microsoft.AspNetCore.Http.Features.ISessionFeature>()?.Session?.GetString("user")
                ?? context.User.Identity?.Name;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns "-" for null or empty, cuts to 256 characters and turns CR, LF and tab into spaces
    /// so one value cannot split the entry; for example "a\r\nb" becomes "a  b".
    /// </summary>
    private static string Safe(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "-";
        }
        if (value.Length > 256)
        {
            value = value[..256];
        }
        return value.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
    }
}
