/*
 * Registers a Razor view for /Views/Database/_UploadOrSFTP.cshtml. Its only output is two buttons
 * that let the wizard branch into either a browser CSV upload or an SFTP import. The view class
 * writes one fixed literal in ExecuteAsync and reads no model or injected helper, so its output is
 * the same on every request. Navigation happens in the browser through a goto function that the
 * page calls but does not define itself.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Database__UploadOrSFTP), @"mvc.1.0.view", @"/Views/Database/_UploadOrSFTP.cshtml")]
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System.Linq;
    using System.Threading.Tasks;
    using global::System.Text.Encodings.Web;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line 1 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Antiforgery
#nullable disable
    ;
#nullable restore
#line 2 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http
#nullable disable
    ;
#nullable restore
#line 3 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc
#nullable disable
    ;
#nullable restore
#line 4 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering
#nullable disable
    ;
#nullable restore
#line 5 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures
#nullable disable
    ;
#nullable restore
#line 7 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Mivanix.EslControl
#nullable disable
    ;
    #nullable restore
    // The SHA-256 values tie the view path and the shared imports file to the exact source text
    // they were built from, so tooling can tell whether either file has changed; nothing in this
    // class reads them.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"b56315866830e9e87c84c8720f179266793b02c9db0c678cfb8848e323b50282", @"/Views/Database/_UploadOrSFTP.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Database/_UploadOrSFTP.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Database__UploadOrSFTP : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Renders only the choice between the two CSV import paths. Nothing on this page reads a
        /// model, and the page is typed dynamic.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Each button hands goto the name of the next wizard step, "_CsvUpload" or "SFTPConn",
            // together with the click event. The step names are passed exactly as written here.
            WriteLiteral("<button id=\"prev\" class=\"btn btn-primary\" onclick=\"goto(\'_CsvUpload\', event)\">Upload CSV</button>\r\n<button id=\"prev\" class=\"btn btn-primary\" onclick=\"goto(\'SFTPConn\', event)\">Import CSV from server via SFTP</button>\r\n\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are assigned by the page activator through dependency
        /// injection after construction and before ExecuteAsync runs, so the default! initializer
        /// only quiets nullable warnings.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Url resolves controller actions into links, as the table step does for its preview
        /// request, but this page's markup holds only fixed onclick handlers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        /// <summary>
        /// Component lets a page invoke view components; this page renders none, so its output
        /// depends on no injected service.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// The helper is typed dynamic to match the page's model type, since no view code on this
        /// page uses the model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
