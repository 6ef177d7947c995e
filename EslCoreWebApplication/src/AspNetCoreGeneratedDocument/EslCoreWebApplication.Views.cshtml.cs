/*
 * Renders the template SFTP auto-fetch page. It shows a heading with an on/off switch, a form that
 * holds the shared _SFTP partial and a Next button, a column of localized instructions, and inline
 * script and styles. The switch starts from Settings.Default.TemplatesSFTPAutoFetchEnabled, and
 * each change posts the new state to the SetSFTPAutoFetch action. The Next button calls
 * ConnectSFTP(event, url, true) with the ConnectSFTP action URL. ExecuteAsync writes the output in
 * document order, and the form must be opened with Begin on the tag helper scope manager and
 * closed with End only after its output has been written.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Template_SFTPConn), @"mvc.1.0.view", @"/Views/Template/SFTPConn.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
    using Mivanix.EslControl.Languages;
#nullable restore
#line 1 "/Views/Template/SFTPConn.cshtml"
using EslCoreWebApplication.Models;

#line default
#line hidden
#nullable restore
#line 2 "/Views/Template/SFTPConn.cshtml"
using Mivanix.EslControl;

#line default
#line hidden
#nullable restore
#line 3 "/Views/Template/SFTPConn.cshtml"
using Mivanix.EslControl.Properties;

#line default
#line hidden
#nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"e6327e2e614d80dbede883699ece8f74c40877da7dac5200c823a6d094f309c1", @"/Views/Template/SFTPConn.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Template/SFTPConn.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Template_SFTPConn : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mivanix.EslControl.Connection>
    #nullable disable
    {
        /// <summary>
        /// Shared by every render of this page. It is assigned to FormTagHelper.Action and also
        /// added to the execution context, so the form helper builds the form's action URL for
        /// SftpConn from the ambient route values.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-action", "SftpConn", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the form element between Begin and End. Begin replaces it and End
        /// hands back the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and kept for the page's lifetime. It links
        /// StartTagHelperWritingScope and EndTagHelperWritingScope, so the form's child content is
        /// buffered instead of going straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Processes the form element's asp-action, turning it into a real action attribute when
        /// RunAsync executes.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        /// <summary>
        /// Writes content that inner helpers have queued for the end of the form just before the
        /// closing form tag, so it lands inside the form.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom. The awaited steps are the partial render inside the form,
        /// the tag helper run and, if needed, the form's child content.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 5 "/Views/Template/SFTPConn.cshtml"
  
    // Set before any markup is written, so a layout that renders after this body can read the
    // title.
    ViewData["Title"] = "SFTP auto-fetching";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div style=\"display: inline-block;\">\r\n    <h1>SFTP auto-fetching</h1>\r\n</div>\r\n<div style=\"display: inline-block; align-items: center; vertical-align: middle;\">\r\n    <label class=\"switch switch-text switch-pill switch-success m-l-10\">\r\n");
            WriteLiteral("        <input type=\"checkbox\" id=\"SFTPAutoFetchEnabledCheckbox\" class=\"switch-input\"");
            // The checked attribute has a single value. Razor writes checked="checked" when that
            // bool is true and leaves the whole attribute out when it is false, so the box starts
            // ticked only when auto-fetch is enabled.
            BeginWriteAttribute("checked", " checked=\"", 615, "\"", 672, 1);
#nullable restore
#line 29 "/Views/Template/SFTPConn.cshtml"
// Read from application settings at render time, so the switch reflects the stored state only when
// the page loads. Later toggles change the setting through the AJAX post below, not through this
// value.
WriteAttributeValue("", 625, Settings.Default.TemplatesSFTPAutoFetchEnabled, 625, 47, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n        <span class=\"switch-label\" data-on=\"");
#nullable restore
#line 31 "/Views/Template/SFTPConn.cshtml"
                                      // Write HTML-encodes the localized texts, so a quote in a
                                      // translation cannot end the data-on or data-off attribute
                                      // early.
                                      Write(Strings.WebAppSwitchOn);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-off=\"");
#nullable restore
#line 31 "/Views/Template/SFTPConn.cshtml"
                                                                  Write(Strings.WebAppSwitchOff);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"></span>\r\n        <span class=\"switch-handle\"></span>\r\n    </label>\r\n    <i class=\"fas fa-question-circle text-info fa-lg\" data-bs-toggle=\"popover\" data-bs-placement=\"right\" data-bs-trigger=\"hover focus\" data-bs-content=\"");
#nullable restore
#line 33 "/Views/Template/SFTPConn.cshtml"
                                                                                                                                                                                              // The popover text is placed inside data-bs-content.
                                                                                                                                                                                              // The same encoding keeps it inside that attribute,
                                                                                                                                                                                              // and the document-ready script turns the icon into
                                                                                                                                                                                              // a Bootstrap popover shown on hover or focus.
                                                                                                                                                                                              Write(Strings.TemplatesSFTPInfo);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" style=\"display: inline;\" data-bs-custom-class=\"popover-ose\"></i>\r\n    <i class=\"spinner m-l-10\" style=\"display: inline;\" aria-hidden=\"true\"></i>\r\n</div>\r\n");
            WriteLiteral("\r\n<div id=\"contents\">\r\n    <div style=\"width: 100%;\">\r\n        <div style=\"display: inline-block; width: 40%; max-width: 450px; margin-top: 0px;\">\r\n            ");
            // Begins the form element. The lambda is its child content and does not run here: it
            // runs only when a helper asks for it or when SetOutputContentAsync fills the body
            // below, which places the partial and button inside the form.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "e6327e2e614d80dbede883699ece8f74c40877da7dac5200c823a6d094f309c18475", async() => {
                WriteLiteral("\r\n                ");
#nullable restore
#line 38 "/Views/Template/SFTPConn.cshtml"
           // Passes this page's Connection model unchanged to the shared SFTP partial, which
           // renders the connection inputs.
           Write(await Html.PartialAsync("~/Views/Shared/_SFTP.cshtml", Model));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                <button id=\"next\" type=\"button\" class=\"btn btn-primary\"");
                // Builds onclick from five parts, where a leading space comes from the prefixes of
                // the second and fifth parts. For example, if Url.Action returns
                // /Template/ConnectSFTP, the result is onclick="ConnectSFTP(event,
                // '/Template/ConnectSFTP', true)".
                BeginWriteAttribute("onclick", " onclick=\"", 1639, "\"", 1715, 5);
                WriteAttributeValue("", 1649, "ConnectSFTP(event,", 1649, 18, true);
                WriteAttributeValue(" ", 1667, "\'", 1668, 2, true);
#nullable restore
#line 39 "/Views/Template/SFTPConn.cshtml"
WriteAttributeValue("", 1669, Url.Action("ConnectSFTP", "Template"), 1669, 38, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 1707, "\',", 1707, 2, true);
                WriteAttributeValue(" ", 1709, "true)", 1710, 6, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 39 "/Views/Template/SFTPConn.cshtml"
                                                                                                                                                          Write(Strings.ButtonNext);

#line default
#line hidden
#nullable disable
                WriteLiteral(" ></button>\r\n            ");
            }
            );
            // The helpers are created and added after Begin, because they attach to the context
            // that Begin just made.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Action must be set before RunAsync, since the form helper reads it while processing.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Action = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Runs each helper added to the context against the form element and its attributes.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the body, this runs the child content lambda now to produce
            // the form's inner HTML.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must come after Write, because it closes this scope and hands back the enclosing
            // context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Opens the right-hand column that holds the instructions.
            WriteLiteral("\r\n        </div>\r\n        <div style=\"display: inline-block; max-width: 38%; vertical-align:top; margin-left: 55px;\">\r\n            <div id=\"instructionsDiv\" style=\"margin-top: 8px;\">\r\n                <h3>");
#nullable restore
#line 43 "/Views/Template/SFTPConn.cshtml"
               Write(Strings.LabelInstructions);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h3>\r\n            </div>\r\n            <div style=\"margin-top: 10px;\">\r\n                <p>1. ");
#nullable restore
#line 46 "/Views/Template/SFTPConn.cshtml"
                  // Each numbered step is a localized sentence with a period added after it.
                  Write(Strings.TemplatesSFTPInstructionsInfo1);

#line default
#line hidden
#nullable disable
            WriteLiteral(".</p>\r\n                <p>2. ");
#nullable restore
#line 47 "/Views/Template/SFTPConn.cshtml"
                  Write(Strings.TemplatesSFTPInstructionsInfo2);

#line default
#line hidden
#nullable disable
            WriteLiteral(".</p>\r\n                <p>3. ");
#nullable restore
#line 48 "/Views/Template/SFTPConn.cshtml"
                  Write(Strings.TemplatesSFTPInstructionsInfo3);

#line default
#line hidden
#nullable disable
            // Whenever the switch changes, the script posts SFTPAutoFetchEnabled as form data with
            // the checkbox's current state. It sends the header named by csrfH with the value
            // csrfT.
            WriteLiteral(@".</p>
            </div>
        </div>
    </div>
</div>

<script>
    $(""#SFTPAutoFetchEnabledCheckbox"").on(""change"", function () {
        $.ajax({
            url: '");
#nullable restore
#line 57 "/Views/Template/SFTPConn.cshtml"
             // Resolved on the server through routing, so the script posts to whatever URL the
             // SetSFTPAutoFetch action maps to.
             Write(Url.Action("SetSFTPAutoFetch", "Template"));

#line default
#line hidden
#nullable disable
            // The success callback is empty, so the page does not change after the post and the
            // switch simply keeps its new position.
            WriteLiteral(@"',
            headers: { [csrfH]: csrfT },
            data: {
                ""SFTPAutoFetchEnabled"": $(""#SFTPAutoFetchEnabledCheckbox"").is(':checked')
            },
            type: 'POST',
            success: function () {
            }
        });
    });

    $(document).ready(function () {
        let e = document.querySelectorAll('[data-bs-toggle=""popover""]');
        [...e].map(t => new bootstrap.Popover(t));
    });
</script>

<style>
    ");
            // On screens up to 600px wide the text shrinks. The !important lets #instructionsDiv
            // drop the inline margin-top of 8px set on it above.
            WriteLiteral(@"@media (max-width: 600px) {
        .sidenav a {
            font-size: 11px !important;
        }

        .text-info {
            font-size: 18px;
        }

        h3 {
            font-size: 16px;
        }

        #instructionsDiv {
            margin-top: 0px !important;
        }

        body {
            font-size: 13px;
        }
    }

    ");
            // Applies to every width up to 991px, which also covers the 600px range above.
            WriteLiteral(@"@media (max-width: 991px) {
        .text-info {
            font-size: 20px;
        }

        h3 {
            font-size: 18px;
        }
    }
</style>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the view activator before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mivanix.EslControl.Connection> Html { get; private set; } = default!;
        /// <summary>
        /// Runs the form helpers for the context built in ExecuteAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #nullable restore
    }
}
#pragma warning restore 1591
