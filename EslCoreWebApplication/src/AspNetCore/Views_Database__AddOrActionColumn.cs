/*
 * Renders a fixed HTML fragment that asks how to handle a file whose structure matches the current
 * data table, offering two radio choices and Previous and Next buttons. The assembly attribute
 * registers the class as the view for /Views/Database/_AddOrActionColumn.cshtml. ExecuteAsync
 * writes all the markup as one literal and reads no model data.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__AddOrActionColumn), @"mvc.1.0.view", @"/Views/Database/_AddOrActionColumn.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Http;
    
#line default
    #line hidden
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.Extensions.Options;
    using EslCoreWebApplication.Models;
    
#line default
    #line hidden
    
#line default
    #line hidden
    
#line default
    #line hidden
    using Microsoft.AspNetCore.Localization;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"38b243c7e93e5b06c791c89fa4852447e6e838a8", @"/Views/Database/_AddOrActionColumn.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__AddOrActionColumn : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #region Helpers
        /// <summary>
        /// These RazorInject properties are filled by the view activator before ExecuteAsync runs;
        /// the private setters keep page code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
        #endregion
        #pragma warning disable 1998
        /// <summary>
        /// The method is async but never awaits, which is why warning 1998 is switched off around
        /// it; its task completes once the literal is written.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Marks a literal span of 703 characters starting at offset 0, matched by the
            // EndContext call after the write.
            BeginContext(0, 703, true);
            // Both radio inputs share the name fileOptions, so at most one value, Add or
            // ActionColumn, can be selected. Neither starts checked, so nothing is chosen until
            // the user picks one. Clicking the buttons calls goto() or saveHeaders().
            WriteLiteral("<p>This file has the same structure as the current data table, please select what you want to do:</p>\r\n<div><input style=\"display: inline\" type=\"radio\" name=\"fileOptions\" value=\"Add\" /> <p style=\"display: inline\">Add new lines to the current table and replace lines with an already existing primary key in the current table</p></div>\r\n<div><input style=\"display: inline\" type=\"radio\" name=\"fileOptions\" value=\"ActionColumn\" /> <p style=\"display: inline\">Determine what to do based on an action column</p></div>\r\n<button id=\"sameStructurePrevious\" class=\"btn btn-primary\" onclick=\"goto()\">< Previous</button>\r\n<button id=\"sameStructureNext\" class=\"btn btn-primary\" onclick=\"saveHeaders()\">Next ></button>");
            EndContext();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
