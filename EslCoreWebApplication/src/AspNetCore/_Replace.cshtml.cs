/*
 * Renders the confirmation step shown before an imported file replaces the synchronized table,
 * warning that products will no longer be live updated. Output is built in order from three
 * pieces: literal markup ending with an opened Confirm button tag, then the localized button
 * label, then the closing tag. The Previous and Confirm buttons call the script functions goto and
 * confirmImportCSV, so the page hosting this fragment has to define them.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__Replace), @"mvc.1.0.view", @"/Views/Database/_Replace.cshtml")]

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
    /// Checksums tie this class to the current contents of the view and of _ViewImports.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"06f811fc1045f7aa6d321923015460e7aacb065d", @"/Views/Database/_Replace.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__Replace : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Although it is async, it awaits nothing, and all three writes happen before it returns.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Starts at source offset 38, so the first 38 characters of the view produce no
            // output. The span runs for 411 characters, up to offset 449.
            BeginContext(38, 411, true);
            WriteLiteral("<p>\r\n    By replacing the synchronized table with this imported database, products won't be live updated anymore.\r\n    Are you sure you want to replace the current table with this new file?\r\n</p>\r\n<button id=\"diffStructurePrevious\" class=\"btn btn-primary\" onclick=\"goto(); $('#edit').focus();\">< Previous</button>\r\n<button id=\"diffStructureNext\" class=\"btn btn-primary\" onclick=\"confirmImportCSV(true, event);\">");
            EndContext();
            // Offset 449 lies between the two spans and is not written. The 15-character span from
            // 450 covers the expression Strings.Confirm, which is exactly 15 characters long.
            BeginContext(450, 15, false);
#line 10 "/Views/Database/_Replace.cshtml"
Write(Strings.Confirm);

#line default
#line hidden
            EndContext();
            // Starts at 465, which is 450 plus 15, and its 9 characters are the closing button
            // tag.
            BeginContext(465, 9, true);
            WriteLiteral("</button>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled by the framework via RazorInject before rendering; none is used here.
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
