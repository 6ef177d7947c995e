/*
 * Renders a Razor view to a string when no request is running, using a synthetic HttpContext built
 * on the application's service provider. It first tries to load the name as a path, then searches
 * the engine's view locations. It renders into a StringWriter and returns the collected text. A
 * missing view throws instead of returning an empty string.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Renders a view outside a request (for the hubs), in the current UI culture.
    /// </summary>
    public class RazorPartialToStringRenderer : IRazorPartialToStringRenderer
    {
        private readonly IRazorViewEngine _viewEngine;
        private readonly ITempDataProvider _tempDataProvider;
        private readonly IServiceProvider _serviceProvider;

        public RazorPartialToStringRenderer(IRazorViewEngine viewEngine, ITempDataProvider tempDataProvider, IServiceProvider serviceProvider)
        {
            _viewEngine = viewEngine;
            _tempDataProvider = tempDataProvider;
            _serviceProvider = serviceProvider;
        }

        public async Task<string> RenderPartialToStringAsync<TModel>(string partialName, TModel model)
        {
            // RequestServices is set so that services injected into the view can be resolved. The
            // route data is empty, so nothing in the view should rely on route values.
            var httpContext = new DefaultHttpContext { RequestServices = _serviceProvider };
            var actionContext = new ActionContext(httpContext, new RouteData(), new ActionDescriptor());
            // GetView resolves path-like names such as "/Views/Shared/_X.cshtml"; if that fails,
            // FindView searches the configured locations for a plain name.
            ViewEngineResult result = _viewEngine.GetView(null, partialName, false);
            if (!result.Success)
            {
                result = _viewEngine.FindView(actionContext, partialName, false);
            }
            if (!result.Success)
            {
                // The message lists the locations searched by the FindView attempt, to show where
                // a view file would be expected.
                throw new InvalidOperationException("View " + partialName + " not found: " + string.Join(", ", result.SearchedLocations));
            }
            await using var writer = new StringWriter();
            var viewData = new ViewDataDictionary<TModel>(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { Model = model };
            // Temp data uses the synthetic context, so values read or written during rendering
            // don't touch any real request.
            var viewContext = new ViewContext(actionContext, result.View, viewData, new TempDataDictionary(httpContext, _tempDataProvider), writer, new HtmlHelperOptions());
            await result.View.RenderAsync(viewContext);
            return writer.ToString();
        }
    }
}
