/*
 * Renders the fixed HTML fragment for /Views/Database/_DiffStructure.cshtml, which warns that a
 * file's structure differs from the current table and offers two choices. The choices are radio
 * buttons named fileOptions, Replace (preselected) or ManualMatch, plus Previous and Next buttons.
 * ExecuteAsync writes this in three spans: the literal markup, the localized Strings.Confirm label
 * for the Next button, and its closing tag. The model is dynamic and never read.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__DiffStructure), @"mvc.1.0.view", @"/Views/Database/_DiffStructure.cshtml")]
namespace AspNetCore
{
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Localization;
    using Microsoft.Extensions.Options;
    using System.Threading.Tasks;
    using EslCoreWebApplication;
    using Mivanix.EslControl.Languages;
    /// <summary>
    /// Each attribute pairs a view path with the SHA1 checksum of that file's source.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"15975984b35c253bc01c0213aafe4fb700099c56", @"/Views/Database/_DiffStructure.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__DiffStructure : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// The method contains no await, so warning 1998 is disabled around it.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // The arguments are the span's start offset and length in the view source; true marks
            // the span as literal markup written without encoding.
            BeginContext(38, 693, true);
            WriteLiteral(@"<p>
    This file does not have the same structure as the current table.
    Do you want to replace the current table with this new file?
</p>
<div><input checked style=""display: inline"" type=""radio"" name=""fileOptions"" value=""Replace"" /> <p style=""display: inline"">Replace the current table with this new file</p></div>
<div><input style=""display: inline"" type=""radio"" name=""fileOptions"" value=""ManualMatch"" /> <p style=""display: inline"">Manually match columns to existing table</p></div>
<button id=""diffStructurePrevious"" class=""btn btn-primary"" onclick=""goto(); $('#edit').focus();"">< Previous</button>
<button id=""diffStructureNext"" class=""btn btn-primary"" onclick=""saveHeaders();"">");
            EndContext();
            BeginContext(732, 15, false);
            // Write HTML-encodes the localized text, so the button label cannot inject markup;
            // that is why this span is marked false.
            Write(Strings.Confirm);
            EndContext();
            BeginContext(747, 11, true);
            WriteLiteral("</button>\r\n");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The Razor activator fills each injected property before ExecuteAsync runs.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
