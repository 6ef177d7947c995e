/*
 * Renders a fixed notice that an uploaded table cannot be used as a change-file because its
 * structure differs from the current database. The page's dynamic model is never read. The only
 * control is a Previous button that calls the page-level goto() function.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__CSVDiffFormatError), @"mvc.1.0.view", @"/Views/Database/_CSVDiffFormatError.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EslCoreWebApplication;
using EslCoreWebApplication.Models;
    /// <summary>
    /// The first checksum covers this view's own source. The second covers the shared imports file
    /// that supplies the EslCoreWebApplication using lines above.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"bd8b3b6f044486208a0a713607c95ab6311985fd", @"/Views/Database/_CSVDiffFormatError.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__CSVDiffFormatError : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Warning 1998 is disabled around this method because nothing is awaited, so the returned
        /// task is already complete.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // 407 characters from offset 0 form a single literal block. The markup ends after the
            // Previous button with no trailing newline.
            BeginContext(0, 407, true);
            // WriteLiteral sends the text without HTML encoding, so the button's onclick attribute
            // and the angle bracket in its label reach the browser as written.
            WriteLiteral(@"<p>This table does not have the same structure as the current database, therefor this table is not suitable as a change-file.</p>
<p>If you meant to upload an entirely new file rather than a change-file, click [here]</p>
<p>If you are sure the structure is the same, you can manually match the columns by clicking [here].</p>
<button id=""prev"" class=""btn btn-primary"" onclick=""goto()"">< Previous</button>");
            // EndContext closes the block opened by BeginContext, so each pair must stay matched.
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the view activator from the service container before ExecuteAsync runs. The
        /// private setters keep page code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// The dynamic type argument matches RazorPage&lt;dynamic&gt;. Giving the view a typed
        /// model requires changing this argument with it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
