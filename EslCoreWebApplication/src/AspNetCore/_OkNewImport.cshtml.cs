/*
 * Writes the success fragment shown once a table has been imported: a paragraph sending the user
 * to the product page and a button-styled link to /Products. Registration and helper injection
 * work as for the other Database fragments, and ExecuteAsync's single literal write is all it
 * renders. Unlike the connection fragment, the link carries no noWarn class and the markup ends
 * with a line break.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__OkNewImport), @"mvc.1.0.view", @"/Views/Database/_OkNewImport.cshtml")]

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
    /// The second checksum, for _ViewImports, is the same value in each view here because they all
    /// import that file.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"77fbcb02f43b52ec1814e2ae9b8e1adf1b77dcd2", @"/Views/Database/_OkNewImport.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__OkNewImport : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Marked async to match the base signature, though it awaits nothing.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Offset 0, length 134. The paragraph is 74 characters, then a 2-character line break,
            // the 56-character link and a closing 2-character line break.
            BeginContext(0, 134, true);
            WriteLiteral("<p>New table imported, you can view the new table on the product page.</p>\r\n<a href=\"/Products\" class=\"btn btn-primary\">Products</a>\r\n");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected before ExecuteAsync runs. The private setters stop them from being reassigned
        /// outside the class.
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
