/*
 * Outputs the notice shown after an imported file becomes an overwrite file. The notice says the
 * live database stays the data source and the file's changes are applied after it is read. The
 * class is bound to /Views/Database/_OkNewOverwrite.cshtml through the assembly attribute below.
 * ExecuteAsync emits one block of static markup, a paragraph and a /Products link, with no model
 * or localized strings involved. The framework sets the injected helpers beforehand, though this
 * view uses none of them.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__OkNewOverwrite), @"mvc.1.0.view", @"/Views/Database/_OkNewOverwrite.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Linq;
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
    /// Checksums of this view and of _ViewImports, used to detect whether the class is out of date
    /// with its sources.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"7978d1f7673924de230db5b645357017152d9510", @"/Views/Database/_OkNewOverwrite.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__OkNewOverwrite : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Completes synchronously; the async keyword only satisfies the overridden signature.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // A single 284-character literal starting at offset 0 covers the whole view. That
            // count includes the line breaks and the four-space indentation inside the paragraph.
            BeginContext(0, 284, true);
            WriteLiteral("<p>\r\n    The imported file now functions as an overwrite file. \r\n    The data-source is still the live database, however, after reading the data source\r\n    the application will apply any changes from the overwrite file.\r\n</p>\r\n<a href=\"/Products\" class=\"btn btn-primary\">Products</a>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework assigns these through RazorInject at activation, so they are never null
        /// once ExecuteAsync starts.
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
