/*
 * Renders the quick-unlink page, in which a MAC address typed or scanned into one text box is sent
 * in the background to the Link controller's Unlink action. ExecuteAsync writes the page from top
 * to bottom: the page title, a shared partial, headings and a help button, a form holding the MAC
 * input, a help modal with instructions, and a script. Visible text comes from the Strings
 * resource class. The form passes through two form tag helpers before it is written. The script
 * sends the MAC field and puts the server's reply into the result div.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Link_Unlink), @"mvc.1.0.view", @"/Views/Link/Unlink.cshtml")]
namespace AspNetCore
{
    #line hidden
    using System;
    using System.Linq;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Mivanix.EslControl.Languages;
    using Mivanix.EslControl;
    /// <summary>
    /// Ties this class by SHA1 checksum to the Unlink view and to _ViewImports.cshtml; the checksum
    /// strings are kept exactly as they stand.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"e703f40a0ad9bf05a1cbd3a9f41b30cafd076833", @"/Views/Link/Unlink.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Link_Unlink : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        private string __tagHelperStringValueBuffer = null;
        /// <summary>
        /// Holds the context of the tag-helper element being rendered; Begin sets it for the form
        /// and End replaces it once the form is written.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and then reused, so that later form rendering works inside the same
        /// writing-scope pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    // Wiring in StartTagHelperWritingScope and EndTagHelperWritingScope lets the
                    // form body go to a buffer the tag helpers can read, rather than straight to
                    // the response.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Each BeginContext/EndContext pair wraps one write with an offset, a length and a literal
        /// flag; for example BeginContext(91, 2, true) wraps the two-character literal "\r\n".
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Stores the localized title in ViewData under "Title" before any markup is written.
            ViewData["Title"] = Strings.QuickUnlink;
            BeginContext(91, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(94, 65, false);
            // The partial is rendered and awaited, then written as HTML; the "~" makes the path
            // start at the application root.
            Write(await Html.PartialAsync("~/Views/Shared/_SharedLibraries.cshtml"));

            EndContext();
            BeginContext(159, 9, true);
            WriteLiteral("\r\n\r\n<h1 >");
            EndContext();
            BeginContext(169, 19, false);
            // Localized strings passed to Write are HTML-encoded, so resource text cannot add
            // markup.
            Write(Strings.QuickUnlink);

            EndContext();
            BeginContext(188, 119, true);
            WriteLiteral("</h1>\r\n<!-- Icon button triggers helpModal -->\r\n\r\n<button type=\"button\" class=\"btn btn-info\" onclick=\"openHelpModal()\">");
            EndContext();
            BeginContext(309, 26, false);
            Write(Strings.MessageInformation);

            EndContext();
            BeginContext(336, 165, true);
            WriteLiteral("&nbsp;&nbsp;<i class=\"fas fa-question-circle text-info\" style=\"color: white !important\" aria-hidden=\"true\"></i></button>\r\n\r\n<hr />\r\n\r\n<div id=\"result\"></div>\r\n\r\n<h2>");
            EndContext();
            BeginContext(502, 15, false);
            Write(Strings.ScanEsl);

            EndContext();
            BeginContext(517, 88, true);
            WriteLiteral("</h2>\r\n\r\n<div class=\"row\">\r\n    <div class=\"col-md-8\" style=\"max-width:450px\">\r\n        ");
            EndContext();
            BeginContext(605, 388, false);
            // Opens a scope for a form element with both start and end tags; the lambda writes the
            // body markup into the buffer set up by the scope manager.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "5a449adf407a4f09b6f9a899bd06d37b", async() => {
                BeginContext(611, 140, true);
                // The id formMac and the name MAC must match the script below, which reads
                // $("#formMac") and posts it under the key "MAC".
                WriteLiteral(@"
            <div class=""form-row"">
                <input type=""text"" class=""form-control col-sm-10"" id=""formMac"" name=""MAC"" tabindex=""1""");
                EndContext();
                // The prefix " placeholder=\"" is 14 characters, so 751 + 14 = 765 is where the
                // value starts; 765 + 31 = 796 is where the closing quote goes, and the final 1
                // says the attribute has one value part.
                BeginWriteAttribute("placeholder", " placeholder=\"", 751, "\"", 796, 1);
                WriteAttributeValue("", 765, Strings.ColumnHeaderMacAddress, 765, 31, false);
                EndWriteAttribute();
                BeginContext(797, 189, true);
                // The OK control is type="button", so clicking it never submits the form the usual
                // way; only the script's click handler acts on it.
                WriteLiteral(" autofocus />\r\n            </div>\r\n            <div class=\"form-group\">\r\n                <input id=\"submit\" type=\"button\" value=\"OK\" class=\"btn btn-primary\" />\r\n            </div>\r\n        ");
                EndContext();
            }
            );
            // Both tag helpers must be added to the context before RunAsync, since the runner only
            // processes helpers already in the context.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper has replaced the content, the buffered body from the lambda becomes
            // the form's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End closes the form scope; since this form sits at top level, no enclosing element's
            // context stays open.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            EndContext();
            BeginContext(993, 252, true);
            // The id helpModal must match openHelpModal in the script, which opens it through the
            // Bootstrap modal call.
            WriteLiteral(@"
    </div>
</div>

<!-- Help modal -->
<div id=""helpModal"" class=""modal fade modal-fullscreen"">
    <div class=""modal-dialog"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <h4 class=""modal-title"">");
            EndContext();
            BeginContext(1246, 31, false);
            Write(Strings.WebAppInstructionHeader);

            EndContext();
            BeginContext(1277, 176, true);
            WriteLiteral("</h4>\r\n                <button type=\"button\" class=\"close\" data-dismiss=\"modal\">&times;</button>\r\n            </div>\r\n            <div class=\"modal-body\">\r\n                <h3>");
            EndContext();
            BeginContext(1454, 25, false);
            Write(Strings.LabelInstructions);

            EndContext();
            BeginContext(1479, 69, true);
            WriteLiteral("</h3>\r\n                <p style=\"padding: 1em\">\r\n                    ");
            EndContext();
            BeginContext(1549, 32, false);
            Write(Strings.WebAppUnlinkInstructions);

            EndContext();
            BeginContext(1581, 44, true);
            WriteLiteral("\r\n                </p>\r\n                <h4>");
            EndContext();
            BeginContext(1626, 36, false);
            Write(Strings.LabelInstructionsWithScanner);

            EndContext();
            BeginContext(1662, 69, true);
            WriteLiteral("</h4>\r\n                <p style=\"padding: 1em\">\r\n                    ");
            EndContext();
            BeginContext(1732, 37, false);
            Write(Strings.QuickUnlinkInstructionScanner);

            EndContext();
            BeginContext(1769, 44, true);
            WriteLiteral("\r\n                </p>\r\n                <h4>");
            EndContext();
            BeginContext(1814, 33, false);
            Write(Strings.LabelInstructionsManually);

            EndContext();
            BeginContext(1847, 69, true);
            WriteLiteral("</h4>\r\n                <p style=\"padding: 1em\">\r\n                    ");
            EndContext();
            BeginContext(1917, 36, false);
            Write(Strings.QuickUnlinkInstructionManual);

            EndContext();
            BeginContext(1953, 157, true);
            // formsubmit posts the current MAC value; the complete callback runs on both success
            // and error, so any reply text is shown in #result, and the input is then cleared and
            // focused for the next entry.
            WriteLiteral(@"
                </p>
            </div>
        </div>
    </div>
</div>

<script>
    function formsubmit() {
        $.ajax({
            url: '");
            EndContext();
            BeginContext(2111, 27, false);
            // Url.Action builds the route URL for the Link controller's Unlink action, and that
            // URL is written inside a quoted JavaScript string.
            Write(Url.Action("Unlink", "Link"));

            EndContext();
            BeginContext(2138, 691, true);
            // The keypress handler treats key code 13 (Enter) like the OK button, so an entry that
            // ends with Enter is posted at once.
            WriteLiteral(@"',
            type: 'POST',
            data: { ""MAC"": $(""#formMac"").val()},
            datatype: ""json"",
            complete: function (response) {
                $(""#result"").html(response.responseText);
                $(""#formMac"").val("""").focus();
            }
        })
    }

    $(""#submit"").on(""click"", formsubmit);
    $(""#formMac"").on(""keypress"", function (e) {
        if (e.keyCode == 13) {
            formsubmit();
            e.preventDefault(); //stops enter from submitting the form with a classic HTTP Post, we want it to send an AJAX call
        }
    });

    function openHelpModal() {
        $('#helpModal').modal('show');
    }
</script>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled in when the page is activated; in this page
        /// ExecuteAsync uses only Url and Html.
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
