/*
 * Renders the roaming settings page: a heading, a switch showing whether roaming is enabled, two
 * hover popovers with a description and a warning, and numbered instructions that link to the base
 * stations and ESL pages. The switch's initial state comes from the stored application setting at
 * render time. A page script turns on Bootstrap popovers and posts each switch change to the EBS
 * controller's SetRoaming action. Markup is emitted strictly top to bottom, so the order of the
 * writes is the order of the HTML.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_EBS_Roaming), @"mvc.1.0.view", @"/Views/EBS/Roaming.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Localization;

    /// <summary>
    /// Each attribute records a SHA-256 hash of a source view, this page or the shared imports
    /// file, so the Razor runtime can tell whether that source has changed.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"41ed29bd29aa8542c24144dd2a6043aea94c4da272124974c18b8cc5cc5da363", @"/Views/EBS/Roaming.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/EBS/Roaming.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_EBS_Roaming : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Returns a task, but nothing here awaits; every value is written synchronously into the
        /// page buffer.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Set before any output, so the layout, which renders after this body, can read the
            // page title.
            ViewData["Title"] = "Roaming";
            WriteLiteral("\r\n<div style=\"display: inline-block;\">\r\n    <h1>");
            Write(Mivanix.EslControl.Languages.Strings.Roaming);
            WriteLiteral("</h1>\r\n</div>\r\n<div style=\"display: inline-block; align-items: center; vertical-align: middle; \">\r\n    <label class=\"switch switch-text switch-pill switch-success m-l-10\">\r\n");
            WriteLiteral("        <input type=\"checkbox\" id=\"roamingCheckbox\" class=\"switch-input\"");
            // With a single boolean value, Razor omits the checked attribute entirely when the
            // value is false and writes it when true, so the switch starts in the stored state.
            BeginWriteAttribute("checked", " checked=\"", 544, "\"", 586, 1);
            // The setting is read on every render, so reloading the page shows the last saved
            // value, including one changed by another client.
            WriteAttributeValue("", 554, Mivanix.EslControl.Properties.Settings.Default.RoamingEnabled, 554, 32, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n        <span class=\"switch-label\" data-on=\"");
            Write(Mivanix.EslControl.Languages.Strings.WebAppSwitchOn);
            WriteLiteral("\" data-off=\"");
            Write(Mivanix.EslControl.Languages.Strings.WebAppSwitchOff);
            WriteLiteral("\"></span>\r\n        <span class=\"switch-handle\"></span>\r\n    </label>\r\n    <i class=\"fas fa-question-circle text-info fa-lg m-l-10\" data-bs-toggle=\"popover\" data-bs-placement=\"right\" data-bs-trigger=\"hover focus\" data-bs-content=\"");
            Write(Mivanix.EslControl.Languages.Strings.RoamingDescription);
            // The markup adds the trailing period after each localized string, so the resource
            // texts should not end with one. The warning popover content carries its own paragraph
            // markup.
            WriteLiteral(".\" data-bs-custom-class=\"popover-ose\"></i>\r\n    <i class=\"fas fa-exclamation-circle medium fa-lg\" data-bs-toggle=\"popover\" data-bs-trigger=\"hover focus\" data-html=\"true\" data-bs-content=\"<p class='medium'>");
            Write(Mivanix.EslControl.Languages.Strings.RoamingWarning);
            WriteLiteral(".</p>\" data-bs-custom-class=\"popover-ose\"></i>\r\n</div>\r\n\r\n<div>\r\n    <h3>");
            Write(Mivanix.EslControl.Languages.Strings.LabelInstructions);
            WriteLiteral("</h3>\r\n</div>\r\n<div class=\"m-l-10\">\r\n    <p class=\"m-l-25\">1. ");
            Write(Mivanix.EslControl.Languages.Strings.RoamingInstructionsInfo1);
            WriteLiteral(" <a");
            BeginWriteAttribute("href", " href=\"", 1374, "\"", 1408, 1);
            // Resolved through routing at render time, so the link follows any change to the EBS
            // controller's route.
            WriteAttributeValue("", 1381, Url.Action("Index", "EBS"), 1381, 27, false);
            EndWriteAttribute();
            WriteLiteral("> ");
            Write(Mivanix.EslControl.Languages.Strings.BaseStationsPage);
            WriteLiteral(".</a></p>\r\n    <p class=\"m-l-25\">2. ");
            Write(Mivanix.EslControl.Languages.Strings.RoamingInstructionsInfo2);
            WriteLiteral("</p>\r\n    <p class=\"m-l-50\">- ");
            Write(Mivanix.EslControl.Languages.Strings.RoamingInstructionsInfo3);
            WriteLiteral(".</p>\r\n    <p class=\"m-l-50\">- ");
            Write(Mivanix.EslControl.Languages.Strings.RoamingInstructionsInfo4);
            WriteLiteral(" <a");
            BeginWriteAttribute("href", " href=\"", 1635, "\"", 1669, 1);
            // Same routing lookup as the base stations link, pointing at the ESL controller's
            // index.
            WriteAttributeValue("", 1642, Url.Action("Index", "ESL"), 1642, 27, false);
            EndWriteAttribute();
            WriteLiteral("> ");
            Write(Mivanix.EslControl.Languages.Strings.ESLsPage);
            WriteLiteral(".</a> ");
            Write(Mivanix.EslControl.Languages.Strings.RoamingInstructionsInfo5);
            WriteLiteral(".</p>\r\n    <p class=\"m-l-25\">3. ");
            Write(Mivanix.EslControl.Languages.Strings.RoamingInstructionsInfo6);
            // Popovers are created once, on DOM ready, for every element marked with the popover
            // toggle, so popover elements added later get none. The change handler sends the
            // checkbox's current checked state as roamingEnabled.
            WriteLiteral(".</p>\r\n</div>\r\n\r\n<script>\r\n    $(function () {\r\n        let e = document.querySelectorAll('[data-bs-toggle=\"popover\"]');\r\n        [...e].map(t => new bootstrap.Popover(t));\r\n    });\r\n\r\n    $(\"#roamingCheckbox\").on(\"change\", function () {\r\n        $.ajax({\r\n            url: '");
            // The POST target is resolved on the server, so the script needs no hard-coded path.
            Write(Url.Action("SetRoaming", "EBS"));
            // The request header name and token come from csrfH and csrfT, which this page does
            // not define, so they must already exist in page scope when the switch changes. The
            // success callback does nothing, so the switch keeps whatever state the user chose.
            WriteLiteral("',\r\n            headers: { [csrfH]: csrfT },\r\n            data: {\r\n                \"roamingEnabled\": $(\"#roamingCheckbox\").is(':checked')\r\n            },\r\n            type: 'POST',\r\n            success: function () {\r\n            }\r\n        });\r\n    });\r\n</script>\r\n\r\n<style>\r\n    p {\r\n        max-width: 1000px;\r\n        margin-top: 5px;\r\n    }\r\n</style>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These injected properties are filled in before ExecuteAsync runs; of them, this page
        /// only uses Url.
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
