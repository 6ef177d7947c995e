/*
 * Renders a fixed HTML fragment that asks how a file with the same structure as the current data
 * table should be applied: replace all rows, add rows and replace those whose primary key already
 * exists, or follow an action column. The assembly attribute registers the class as the compiled
 * view for /Views/Database/_SameStructure.cshtml, so MVC resolves it by that path. ExecuteAsync
 * writes one literal block between BeginContext and EndContext and reads no model data. Warning
 * 1591 is turned off so the public members need no XML documentation.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__SameStructure), @"mvc.1.0.view", @"/Views/Database/_SameStructure.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 1 "C:\Users\LocalAdmin\Documents\Visual Studio\EslController\EslCoreWebApplication\Views\_ViewImports.cshtml"
    using EslCoreWebApplication;

    #line default
    #line hidden
    #line 3 "C:\Users\LocalAdmin\Documents\Visual Studio\EslController\EslCoreWebApplication\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "C:\Users\LocalAdmin\Documents\Visual Studio\EslController\EslCoreWebApplication\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    /// <summary>
    /// The second checksum is the same one used for _ViewImports.cshtml by the other view class in
    /// this document, so an edit to that shared imports file makes both classes stale at once.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"59a006ef49aac851826d960331050042f8c8904a", @"/Views/Database/_SameStructure.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__SameStructure : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// The method contains no await, which is why warning 1998 is suppressed around it. It runs
        /// to completion synchronously and returns an already finished task.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // The offset 0 and length 917 mark this markup's span in the view source. Change them
            // whenever the literal changes.
            BeginContext(0, 917, true);
            // Replace starts checked, and radios cannot be cleared, so one fileOptions value is
            // always selected. saveHeaders() takes no argument, so the choice is not passed by
            // this button. Keep the values Replace, Add and ActionColumn as they are.
            WriteLiteral("<p>This file has the same structure as the current data table, please select what you want to do:</p>\r\n<div><input checked style=\"display: inline-block\" type=\"radio\" name=\"fileOptions\" value=\"Replace\" /> <p style=\"display: inline-block\">Replace all data of the current table with the data of this new file</p></div>\r\n<div><input style=\"display: inline\" type=\"radio\" name=\"fileOptions\" value=\"Add\" /> <p style=\"display: inline\">Add new lines to the current table and replace lines with an already existing primary key in the current table</p></div>\r\n<div><input style=\"display: inline\" type=\"radio\" name=\"fileOptions\" value=\"ActionColumn\" /> <p style=\"display: inline\">Determine what to do based on an action column</p></div>\r\n<button id=\"sameStructurePrevious\" class=\"btn btn-primary\" onclick=\"goto()\">< Previous</button>\r\n<button id=\"sameStructureNext\" class=\"btn btn-primary\" onclick=\"saveHeaders()\">Next ></button>");
            // Closes the span opened by BeginContext, so the two calls must stay paired around the
            // literal.
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The Razor page activator sets these injected helpers before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// The helper is typed on dynamic to match RazorPage&lt;dynamic&gt;, so any model member
        /// access through it is bound at run time.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
