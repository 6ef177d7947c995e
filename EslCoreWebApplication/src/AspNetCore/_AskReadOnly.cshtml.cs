/*
 * Renders a fixed wizard step that asks whether edits made through the ESL server should also be
 * written to the product table. It offers Read-only and Read-write radio options with
 * Previous/Submit buttons. The markup goes out unencoded in one WriteLiteral call inside a single
 * literal span, and no model value is read. Warning 1591, about missing XML documentation, is
 * turned off for the public members.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__AskReadOnly), @"mvc.1.0.view", @"/Views/Database/_AskReadOnly.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EslCoreWebApplication;
using EslCoreWebApplication.Models;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"b4d770f58f99d0425bfb1c2e0fcaacc55e24d2c4", @"/Views/Database/_AskReadOnly.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__AskReadOnly : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// The method has no await, so warning 1998 is disabled around it; it still returns a Task.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Records that offset 0, length 980 of the view source is plain literal text.
            BeginContext(0, 980, true);
            // The Submit handler searches for checked inputs only under the button's own parent
            // element, so the buttons and the option blocks must stay siblings. The ids ReadOnly
            // and ReadWrite are the values passed to submitWritePermission.
            WriteLiteral(@"<p>
    Do you want to be able to make changes to the product table through the ESL server?
    If your database is centrally managed, or if you do not have permission to change the product table, you should not choose this option
</p>

<div class=""option"">
    <input type=""radio"" name=""readWrite"" id=""ReadOnly"" /> 
    <p style=""display:inline-block; font-weight: bold"">Read-only</p>
    <p>Changes to the data made in the ESL server are not made to your table, but saved locally.</p>
</div>
<div class=""option"">
    <input type=""radio"" name=""readWrite"" id=""ReadWrite"" />
    <p style=""display:inline-block; font-weight: bold"">Read-write</p>
    <p>Changes to the data made in the ESL server are also made to your table.</p>    
</div>
<button id=""prev"" class=""btn btn-primary"" onclick=""goto()"">< Previous</button>
<button id=""submit"" class=""btn btn-primary"" onclick=""submitWritePermission($('.option :checked', $(this).parent())[0].id, event)"">Submit</button>
");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator fills each of these injected helpers; Html is typed to the page's
        /// dynamic model.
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
    }
}
#pragma warning restore 1591
