#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__OkNewConnection), @"mvc.1.0.view", @"/Views/Database/_OkNewConnection.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Mivanix.EslControl.Languages;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Http.Features;
    using System.Text.Encodings.Web;
    #line 1 "/Views/_ViewImports.cshtml"
    using EslCoreWebApplication;

    #line default
    #line hidden
    #line 3 "/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    
    #line 5 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    
    #line 6 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    #line default
    #line hidden
    /// <summary>
    /// These SHA1 checksums of the view and of _ViewImports let the runtime tell whether this class
    /// still matches its source files.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"53e2b2108d9ef752da0bad93f5d15b59a47eabcb", @"/Views/Database/_OkNewConnection.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__OkNewConnection : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Nothing here is awaited, which is why the async warning is suppressed around it; the
        /// method finishes after one literal write.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Marks the span at source offset 0, length 140, as literal output. The paragraph is
            // 75 characters, the line break 2 and the link 63, giving 140.
            BeginContext(0, 140, true);
            WriteLiteral("<p>New Connection made, you can view the new table on the product page.</p>\r\n<a href=\"/Products\" class=\"btn btn-primary noWarn\">Products</a>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Every RazorInject property is set by the framework when the page is activated; this view
        /// reads none of them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
