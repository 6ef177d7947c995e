#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Advanced_DashboardSettings), @"mvc.1.0.view", @"/Views/Advanced/DashboardSettings.cshtml")]

namespace AspNetCore
{
    #line 1 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using EslCoreWebApplication;

    #line default
    #line hidden
    #line 2 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Mivanix.EslControl;

    #line default
    #line hidden
    #line 3 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Renci.SshNet;

    #line default
    #line hidden
    #line 5 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 6 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 7 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 9 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 10 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 11 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 12 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 13 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 14 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using System;

    #line default
    #line hidden
    #line 15 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using System.Text.Encodings.Web;

    #line default
    #line hidden
    #line 16 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using System.Linq.Expressions;

    #line default
    #line hidden
    #line 17 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Html;

    #line default
    #line hidden
    #line 18 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    #line 19 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc;

    #line default
    #line hidden
    #line 20 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.Rendering;

    #line default
    #line hidden
    #line 21 "/Applications/CISServer/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    #line default
    #line hidden
    #pragma warning disable 1591
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"647208f36a7c617901239e5e661c59f93e290589", @"/Views/Advanced/DashboardSettings.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Advanced_DashboardSettings : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            #line 2 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
            ViewData["Title"] = Mivanix.EslControl.Languages.Strings.DashboardSettings;

#line default
#line hidden
            BeginContext(136, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(139, 65, false);
#line 3 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
Write(await Html.PartialAsync("~/Views/Shared/_SharedLibraries.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(204, 9, true);
            WriteLiteral("\r\n\r\n<h1 >");
            EndContext();
            BeginContext(214, 25, false);
#line 6 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
   Write(Mivanix.EslControl.Languages.Strings.DashboardSettings);

#line default
#line hidden
            EndContext();
            BeginContext(239, 54, true);
            WriteLiteral("</h1>\r\n\r\n<div>\r\n    <div class=\"flexDiv\">\r\n        <p>");
            EndContext();
            BeginContext(294, 30, false);
#line 9 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
      Write(Mivanix.EslControl.Languages.Strings.WarningStatusThreshold);

#line default
#line hidden
            EndContext();
            BeginContext(324, 133, true);
            WriteLiteral("</p>\r\n        <i class=\"fas fa-question-circle text-info infoPopover\" data-toggle=\"popover\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(458, 34, false);
#line 10 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
                                                                                                                                                                                  Write(Mivanix.EslControl.Languages.Strings.WarningStatusThresholdInfo);

#line default
#line hidden
            EndContext();
            BeginContext(492, 114, true);
            WriteLiteral(".\"></i>\r\n        <div class=\"floatRightDiv flexDiv\">\r\n            <input class=\"digitsInput\" id=\"warningThreshold\"");
            EndContext();
            BeginWriteAttribute("placeholder", " placeholder=\"", 606, "\"", 672, 1);
#line 12 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
WriteAttributeValue("", 620, Mivanix.EslControl.Properties.Settings.Default.WarnStatusLinkedProblemsPercentage, 620, 52, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(673, 99, true);
            WriteLiteral(" />\r\n            <p>&nbsp;%</p>\r\n        </div>\r\n    </div>\r\n    <div class=\"flexDiv\">\r\n        <p>");
            EndContext();
            BeginContext(773, 28, false);
#line 16 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
      Write(Mivanix.EslControl.Languages.Strings.ErrorStatusThreshold);

#line default
#line hidden
            EndContext();
            BeginContext(801, 133, true);
            WriteLiteral("</p>\r\n        <i class=\"fas fa-question-circle text-info infoPopover\" data-toggle=\"popover\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(935, 32, false);
#line 17 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
                                                                                                                                                                                Write(Mivanix.EslControl.Languages.Strings.ErrorStatusThresholdInfo);

#line default
#line hidden
            EndContext();
            BeginContext(967, 112, true);
            WriteLiteral(".\"></i>\r\n        <div class=\"floatRightDiv flexDiv\">\r\n            <input class=\"digitsInput\" id=\"errorThreshold\"");
            EndContext();
            BeginWriteAttribute("placeholder", " placeholder=\"", 1079, "\"", 1144, 1);
#line 19 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
WriteAttributeValue("", 1093, Mivanix.EslControl.Properties.Settings.Default.ErrStatusLinkedProblemsPercentage, 1093, 51, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(1145, 114, true);
            WriteLiteral(" />\r\n            <p>&nbsp;%</p>\r\n        </div>\r\n    </div>\r\n    <button class=\"btn btn-primary\" id=\"applyButton\">");
            EndContext();
            BeginContext(1260, 19, false);
#line 23 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
                                                 Write(Mivanix.EslControl.Languages.Strings.ButtonApply);

#line default
#line hidden
            EndContext();
            BeginContext(1279, 532, true);
            WriteLiteral(@"</button>
</div>

<script>
    $(function () {
        $('[data-toggle=""popover""]').popover();
        $(""#warningThreshold"").val("""");
        $(""#errorThreshold"").val("""");
    });

    $(':input').on('input propertychange', function () {
        if ($(this).val() == 0) {
            $(this).val("""");
        }
        else if ($(this).val() > 100) {
            $(this).val(100);
        }
    });

    $(""#applyButton"").on(""click"", function () {
        $.ajax({
            type: ""POST"",
            url: '");
            EndContext();
            BeginContext(1812, 50, false);
#line 43 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
             Write(Url.Action("SetESLsStatusSensitivity", "Advanced"));

#line default
#line hidden
            EndContext();
            BeginContext(1862, 379, true);
            WriteLiteral(@"',
            data: {
                ""warningThreshold"": $(""#warningThreshold"").val(),
                ""errorThreshold"": $(""#errorThreshold"").val(),
            },
            success: function () {
                location.reload();
            },
            error: function () {
                location.reload();
            }
        });
    });
</script>

");
            EndContext();
            BeginContext(2242, 67, false);
#line 61 "/Applications/CISServer/Mivanix.EslControl.Web/Views/Advanced/DashboardSettings.cshtml"
Write(await Html.PartialAsync("~/Views/Shared/_DigitsInputFilter.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(2309, 429, true);
            WriteLiteral(@"

<style>
    input {
        margin-left: 5px;
        width: 50px;
        padding-left: 5px;
    }

    .flexDiv {
        display: flex;
        justify-content: space-between;
        max-width: 300px;
        margin-top: 5px;
        margin-bottom: 5px;
        align-items: center;
    }

    .floatRightDiv {
        float: left;
    }

    .infoPopover {
        margin-right: 30px;
    }

    ");
            EndContext();
            BeginContext(2739, 101, true);
            WriteLiteral("@media (max-width: 600px) {\r\n        h1 {\r\n            font-size: 34px;\r\n        }\r\n    }\r\n</style>\r\n");
            EndContext();
        }
        #pragma warning restore 1998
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
