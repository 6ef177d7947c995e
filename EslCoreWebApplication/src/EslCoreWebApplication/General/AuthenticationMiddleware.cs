/*
 * Decides for each routed request whether it may continue down the pipeline. Requests with no
 * endpoint pass straight through. A bootstrap session is confined to the Account
 * SetRecoveryPassword and Logout actions. This check comes before the anonymous check, so it also
 * blocks anonymous endpoints. Remaining anonymous endpoints pass, and everything else needs the
 * injected authenticator to succeed. Unauthenticated browser page requests are redirected to the
 * login page, while API or XMLHttpRequest calls end with a bare 401 and may carry a
 * database-changed marker header.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace EslCoreWebApplication.General;

public sealed class AuthenticationMiddleware
{
    private readonly RequestDelegate _next;

    public AuthenticationMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, IEwsRequestAuthenticator authenticator)
    {
        var endpoint = context.GetEndpoint();
        if (endpoint == null)
        {
            await _next(context);
            return;
        }

        // Null for endpoints that are not controller actions, and those are always treated as
        // non-page requests below.
        var action = endpoint.Metadata.GetMetadata<ControllerActionDescriptor>();
        if (DeploymentAdminBootstrap.IsBootstrapSession(context) &&
            !IsBootstrapEndpoint(action))
        {
            RejectBootstrapRequest(context, action);
            return;
        }

        if (endpoint.Metadata.GetMetadata<IAllowAnonymous>() != null)
        {
            await _next(context);
            return;
        }

        if (authenticator.TryAuthenticate(context))
        {
            await _next(context);
            return;
        }

        // A page request is a controller action outside /api that is not sent with
        // X-Requested-With: XMLHttpRequest. For example, a browser GET to /Home/Index redirects to
        // /Account/Login?refController=Home&refAction=Index.
        bool isMvcPage = action != null
            && !context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(context.Request.Headers.XRequestedWith, "XMLHttpRequest", StringComparison.OrdinalIgnoreCase);

        if (isMvcPage)
        {
            var query = QueryString.Create(new[]
            {
                new KeyValuePair<string,string>("refController", action.ControllerName),
                new KeyValuePair<string,string>("refAction", action.ActionName)
            });
            context.Response.Redirect("/Account/Login" + query);
            return;
        }

        // Only adds a marker header when the session recorded this logout reason; the response is
        // still 401.
        if (context.Session.GetString("logoutReason") == "databaseChanged")
        {
            context.Response.Headers["X-EWS-Database-Changed"] = "1";
        }
        // No body is written and _next is not called, so the pipeline ends here.
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    }

    /// <summary>
    /// A null action, meaning a non-controller endpoint, is never allowed for a bootstrap session.
    /// </summary>
    private static bool IsBootstrapEndpoint(ControllerActionDescriptor action)
    {
        return action != null
            && string.Equals(action.ControllerName, "Account", StringComparison.OrdinalIgnoreCase)
            && (string.Equals(action.ActionName, "SetRecoveryPassword", StringComparison.OrdinalIgnoreCase)
                || string.Equals(action.ActionName, "Logout", StringComparison.OrdinalIgnoreCase));
    }

    private static void RejectBootstrapRequest(
        HttpContext context,
        ControllerActionDescriptor action)
    {
        bool isMvcPage = action != null
            && !context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(
                context.Request.Headers.XRequestedWith,
                "XMLHttpRequest",
                StringComparison.OrdinalIgnoreCase);

        if (isMvcPage)
        {
            context.Response.Redirect("/Account/SetRecoveryPassword");
            return;
        }
        // A 403 rather than a 401, because the session exists but is restricted to the recovery
        // actions.
        context.Response.StatusCode = StatusCodes.Status403Forbidden;
    }
}
