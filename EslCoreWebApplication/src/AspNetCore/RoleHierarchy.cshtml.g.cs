#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Account_RoleHierarchy), @"mvc.1.0.view", @"/Views/Account/RoleHierarchy.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using System.Text.Encodings.Web;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 1 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\_ViewImports.cshtml"
using EslCoreWebApplication;

#line default
#line hidden
#line 3 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Identity;

#line default
#line hidden
#line 4 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\_ViewImports.cshtml"
using EslCoreWebApplication.Models;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"586f413f6cfb1bea6fa1f97060a5206a752e228e", @"/Views/Account/RoleHierarchy.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Account_RoleHierarchy : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("src", new global::Microsoft.AspNetCore.Html.HtmlString("~/lib/jquery.ui.touch-punch.min.js"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 1 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\RoleHierarchy.cshtml"
  
    ViewData["Title"] = Mivanix.EslControl.Languages.Strings.RoleHierarchy;

#line default
#line hidden
            BeginContext(93, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(96, 65, false);
#line 4 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\RoleHierarchy.cshtml"
Write(await Html.PartialAsync("~/Views/Shared/_SharedLibraries.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(161, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(163, 58, false);
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "2f540bcdd0db4ac3ad25cd651327be28", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            EndContext();
            BeginContext(221, 1, true);
            WriteLiteral(" ");
            EndContext();
            BeginContext(259, 9, true);
            WriteLiteral("\r\n\r\n<h1 >");
            EndContext();
            BeginContext(269, 21, false);
#line 9 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\RoleHierarchy.cshtml"
   Write(Mivanix.EslControl.Languages.Strings.RoleHierarchy);

#line default
#line hidden
            EndContext();
            BeginContext(290, 115, true);
            WriteLiteral("</h1>\r\n\r\n<ul id=\"roles\" class=\"pyramid\"></ul>\r\n<br />\r\n\r\n<button class=\"btn btn-primary\" onclick=\"saveHierarchy()\">");
            EndContext();
            BeginContext(406, 18, false);
#line 14 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\RoleHierarchy.cshtml"
                                                             Write(Mivanix.EslControl.Languages.Strings.ButtonSave);

#line default
#line hidden
            EndContext();
            BeginContext(424, 2482, true);
            WriteLiteral(@"</button>

<script>
    $.ajax({
        url: '/account/GetRoles',
        type: 'GET',
        success: function (result) {
            $(result).each(function (i, role) {
                $(""#roles"").append($(""<li style='--index: "" + 10 * i + ""px; --index2: "" + -10 * i + ""px;'>"" + role + ""</li>""));
            })
            $("".pyramid"").attr(""style"", ""--offset: "" + (10 * $(result).length - 10) + ""px"");
        }
    })

    $(function () {
        $(""#roles"").sortable({
            items: ""li:not(.unsortable)"", containment: ""window"", scroll: false, tolerance: ""pointer"",
            stop: function () {
                $("".pyramid li"").each(function (index) {
                    var left = 10 * index + ""px;"";
                    var right = -10 * index + ""px;"";
                    $(this).attr(""style"", ""--index: "" + left + ""--index2: "" + right);
                })
            }
        }); //TODO sometimes you have to 'wiggle' a bit to drop. larger margin might solve this, but there s");
            WriteLiteral(@"hould be a better solution
        $(""#roles"").disableSelection();
    });

    function saveHierarchy() {
        var data = $.map($("".pyramid li""), function (v) { return v.innerText });
        $.ajax({
            url: '/Account/SetRolesHierarchy',
            type: 'POST',
            data: { ""roles"": data },
            success: function (result) {
                location.reload();
            },
            error: function (res) {
                alert(res.responseText);
            }
        })
    }

</script>

<style>
    ul.pyramid {
        list-style: none;
        width: fit-content;
        width: -moz-fit-content;
        width: intrinsic;
        margin-left: var(--offset);
        /*Note internet explorer doesn't support fit-content*/
    }

        ul.pyramid > li {
            border-bottom: 15px solid orange;
            border-left: 10px solid transparent;
            border-right: 10px solid transparent;
            height: 14px;
            padding-bo");
            WriteLiteral(@"ttom: 5px;
            padding-left: 5px;
            padding-right: 5px;
            margin-left: var(--index2);
            margin-right: var(--index2);
            white-space: nowrap;
            text-indent: var(--index);
            cursor: pointer;
            /*
            border-left: 0px solid transparent;
            margin-left: initial;
            text-indent: initial;
            */
        }
</style>");
            EndContext();
        }
        #pragma warning restore 1998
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
