/*
 * Handles the dashboard, the boot waiting and failure pages, and the error page.
 * CheckIfRetryPossible reports boot progress from EslController.BootPhase and the injected
 * initializer, RetryFromWaiting builds the URL to return to, and RestartEslController resets that
 * initializer. Error answers a failure with problem JSON or an HTML view, depending on the
 * request.
 */
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using EslCoreWebApplication.General;
using Mivanix.EslSecurity;
using Microsoft.AspNetCore.Authorization;
using System;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;

namespace EslCoreWebApplication.Controllers
{
	public class HomeController : Controller
	{
		private readonly EslControllerInitializerSingleton _initializer;

		public HomeController(EslControllerInitializerSingleton initializer)
		{
			_initializer = initializer;
		}

		[Permissions(Permission.GATEWAY_ACCESS_DASHBOARD)]
		public IActionResult Index()
		{
			return View(new OverViewModel());
		}

		[AllowAnonymous]
		public IActionResult Waiting()
		{
			return View();
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[AllowAnonymous]
		public IActionResult RetryFromWaiting(string refController, string refAction)
		{
			if (!string.IsNullOrEmpty(refController))
			{
				if (string.IsNullOrEmpty(refAction) || refAction.ToLower() == "index")
				{
					// With no action or "index", the controller name alone becomes the path, with
					// leading slashes or backslashes removed: "/Devices" becomes "~/Devices",
					// resolved against the app base path. Any other action goes through routing.
					return Ok(Url.Content("~/" + refController.TrimStart('/', '\\')));
				}
				return Ok(Url.Action(refAction, refController));
			}
			return Ok(Url.Content("~/Home"));
		}

		[AllowAnonymous]
		[HttpGet]
		[ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
		public IActionResult CheckIfRetryPossible()
		{

			string bootPhase = EslController.BootPhase;

			// The boot phase can already read Ready before the initializer finishes, so the client
			// sees "Finishing up" until IsInitialized is true.
			if (!_initializer.IsInitialized && bootPhase == "Ready")
			{
				bootPhase = "Finishing up";
			}

			// Retry is allowed once initialization has succeeded or the initializer has used up
			// its retries.
			return Json(new
			{
				retryAllowed = _initializer.IsInitialized || _initializer.RetryCountExceeded,
				bootPhase = bootPhase,
			});
		}


		[AllowAnonymous]
		public IActionResult BootFailed()
		{
			return View();
		}




		[HttpPost]
		[ValidateAntiForgeryToken]
		[AllowAnonymous]
		public IActionResult RestartEslController()
		{
			// Restarting is refused with 401 under the cloud deployment profile, even though the
			// action allows anonymous callers.
			if (DeploymentProfile.IsCloud)
			{
				return Unauthorized();
			}
			try
			{
				_initializer.Reset();
				return Ok();
			}
			catch (Exception ex)
			{
				return BadRequest("Could not restart the controller " + ex.Message);
			}
		}



		[ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
		[AllowAnonymous]
		public IActionResult Error()
		{
			IExceptionHandlerPathFeature exceptionFeature = HttpContext.Features.Get<IExceptionHandlerPathFeature>();
			string requestPath = exceptionFeature?.Path ?? Request.Path.Value ?? string.Empty;
			PathString path = new(requestPath);
			bool isApiRequest = path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase)
				|| path.StartsWithSegments("/apialfa", StringComparison.OrdinalIgnoreCase);
			// Paths under /api or /apialfa, and requests sent with X-Requested-With
			// XMLHttpRequest, get problem JSON instead of an HTML page, carrying the trace
			// identifier as requestId.
			bool isAjaxRequest = string.Equals(Request.Headers.XRequestedWith, "XMLHttpRequest", StringComparison.OrdinalIgnoreCase);

			if (isApiRequest || isAjaxRequest)
			{
				if (exceptionFeature != null)
				{
					// The marker header is set only when exception handling routed a failure here.
					Response.Headers["X-EWS-Request-Error"] = "1";
				}

				ProblemDetails problem = new()
				{
					Status = StatusCodes.Status500InternalServerError,
					Title = "Something went wrong while processing your request.",
					Detail = "If the problem continues, contact support with the request reference."
				};
				problem.Extensions["requestId"] = HttpContext.TraceIdentifier;

				return new JsonResult(problem)
				{
					StatusCode = StatusCodes.Status500InternalServerError,
					ContentType = "application/problem+json"
				};
			}

			if (exceptionFeature != null)
			{
				// Opening the error page directly has no exception feature, so the status stays
				// 200; only a handled exception yields 500.
				Response.StatusCode = StatusCodes.Status500InternalServerError;
			}

			return View(new ErrorViewModel
			{
				RequestId = HttpContext.TraceIdentifier
			});
		}

	}

}
