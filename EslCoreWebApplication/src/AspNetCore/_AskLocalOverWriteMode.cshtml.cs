/*
 * Renders a fixed wizard step that asks what should happen to locally saved changes when the
 * original data is reloaded. It offers three radio options and Previous/Submit buttons. The
 * assembly attribute registers the class under its view path so MVC can find it by that path.
 * ExecuteAsync writes the whole page as a single literal block and uses no model data.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__AskLocalOverWriteMode), @"mvc.1.0.view", @"/Views/Database/_AskLocalOverWriteMode.cshtml")]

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
    /// Each checksum pairs a SHA1 hash with a source path, here the view and the shared imports
    /// file, so the runtime can tell whether this class still matches those sources.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"c342cc21c79c58b98149434b8667517d56cd476e", @"/Views/Database/_AskLocalOverWriteMode.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__AskLocalOverWriteMode : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Nothing here is awaited, which is why warning 1998 is silenced around the method; it
        /// still returns a Task to fit the RazorPage contract.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Marks offset 0, length 1315 of the view source as literal text; EndContext below
            // closes the span.
            BeginContext(0, 1315, true);
            // The radio ids IfChanged, Never and Always are the exact strings the Submit button
            // hands to SubmitWriteLocalOverWriteMode, so renaming one changes the value the client
            // sends.
            WriteLiteral(@"<div id=""localChanges"">
    <p>
        Any changes you make to the data in the ESL server will be saved locally.
        The ESL server will look at these changes instead of the original data.
        However, when the original data is reloaded, what should happen to the local changes?
    </p>

    <div class=""option"">
        <input type=""radio"" name=""localChanges"" id=""IfChanged"" />
        <p style=""display:inline-block; font-weight: bold"">Replace if remote data changes</p>
        <p>Overwrite local changes only when the reloaded data has changed</p>
    </div>
    <div class=""option"">
        <input type=""radio"" name=""localChanges"" id=""Never"" />
        <p style=""display:inline-block; font-weight: bold"">Never replace</p>
        <p>Never overwrite local changes with reloaded data</p>
    </div>
    <div class=""option"">
        <input type=""radio"" name=""localChanges"" id=""Always"" />
        <p style=""display:inline-block; font-weight: bold"">Always replace</p>
        <p>Always overwrite local changes with reloaded data</p>
    </div>
</div>
<button id=""prev"" class=""btn btn-primary"" onclick=""goto()"">< Previous</button>
<button id=""submit"" class=""btn btn-primary"" onclick=""SubmitWriteLocalOverWriteMode($('#localChanges .option :checked')[0].id, event)"">Submit</button>
");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework sets these properties when it activates the view; the private setters stop
        /// other code from replacing them.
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
