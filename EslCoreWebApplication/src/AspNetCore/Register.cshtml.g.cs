#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Account_Register), @"mvc.1.0.view", @"/Views/Account/Register.cshtml")]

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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"af34d5f43aa78a28c3bd70c9834cb4b32f303fc0", @"/Views/Account/Register.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Account_Register : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 1 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
  
    ViewData["Title"] = Mivanix.EslControl.Languages.Strings.Register;

#line default
#line hidden
            BeginContext(88, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(91, 65, false);
#line 4 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
Write(await Html.PartialAsync("~/Views/Shared/_SharedLibraries.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(156, 45, true);
            WriteLiteral("\r\n\r\n<div style=\"min-height:320px\">\r\n    <h1 >");
            EndContext();
            BeginContext(202, 16, false);
#line 7 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
   Write(Mivanix.EslControl.Languages.Strings.Register);

#line default
#line hidden
            EndContext();
            BeginContext(218, 106, true);
            WriteLiteral("</h1>\r\n    <table style=\"margin-bottom: 20px;\">\r\n        <tr>\r\n            <td style=\"line-height: 34px;\">");
            EndContext();
            BeginContext(325, 16, false);
#line 10 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
                                      Write(Mivanix.EslControl.Languages.Strings.Username);

#line default
#line hidden
            EndContext();
            BeginContext(341, 165, true);
            WriteLiteral("</td>\r\n            <td><input id=\"username\" style=\"margin-left: 5px; width: 300px;\" /></td>\r\n        </tr>\r\n        <tr>\r\n            <td style=\"line-height: 34px;\">");
            EndContext();
            BeginContext(507, 16, false);
#line 14 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
                                      Write(Mivanix.EslControl.Languages.Strings.Password);

#line default
#line hidden
            EndContext();
            BeginContext(523, 181, true);
            WriteLiteral("</td>\r\n            <td><input id=\"password\" type=\"password\" style=\"margin-left: 5px; width: 300px;\" /></td>\r\n        </tr>\r\n        <tr>\r\n            <td style=\"line-height: 34px;\">");
            EndContext();
            BeginContext(705, 22, false);
#line 18 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
                                      Write(Mivanix.EslControl.Languages.Strings.RetypePassword);

#line default
#line hidden
            EndContext();
            BeginContext(727, 188, true);
            WriteLiteral("</td>\r\n            <td><input id=\"passwordConfirm\" type=\"password\" style=\"margin-left: 5px; width: 300px;\" /></td>\r\n        </tr>\r\n        <tr>\r\n            <td style=\"line-height: 34px;\">");
            EndContext();
            BeginContext(916, 18, false);
#line 22 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
                                      Write(Mivanix.EslControl.Languages.Strings.SelectRole);

#line default
#line hidden
            EndContext();
            BeginContext(934, 191, true);
            WriteLiteral("</td>\r\n            <td><ul id=\"roles\" style=\"margin-left: 5px;\"></ul></td>\r\n        </tr>\r\n    </table>\r\n\r\n    \r\n\r\n    <button type=\"submit\" onclick=\"Register(event)\" class=\"btn btn-primary\">");
            EndContext();
            BeginContext(1126, 16, false);
#line 28 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
                                                                             Write(Mivanix.EslControl.Languages.Strings.Register);

#line default
#line hidden
            EndContext();
            BeginContext(1142, 896, true);
            WriteLiteral(@"</button>
</div>

<style>
    input {
        border: 1px solid #a9a9a9;
        border-radius: 4px;
        padding-left: 4px;
        padding-right: 4px;
        outline: none;
        margin-top: 2px;
        margin-bottom: 2px;
    }
</style>

<script>
    $.ajax({
        url: '/Account/GetRoles',
        type: 'GET',
        success: function (result) {
            result.forEach(function (role) {
                var button = $(""<div><input type='radio' name='role' value='"" + role + ""' /><p style='display:inline-block; margin-left: 3px'>"" + role + ""</p></div>"");
                $(""#roles"").append(button);
            })
        }
    })

    function Register(e) {
        e.preventDefault();
        if ($(""input[name='role']:checked"").length == 0)
            alert(""Please select a role"");
        else
            $.ajax({
                url: '");
            EndContext();
            BeginContext(2039, 33, false);
#line 54 "C:\Users\dev\source\repos\MobileEslCore\Mivanix4\Mivanix4.0-2.0\EslCoreWebApplication\Views\Account\Register.cshtml"
                  Write(Url.Action("Register", "Account"));

#line default
#line hidden
            EndContext();
            BeginContext(2072, 668, true);
            WriteLiteral(@"',
                type: 'POST',
                data: { ""username"": $(""#username"").val(), ""password"": $(""#password"").val(), ""passwordConfirm"": $(""#passwordConfirm"").val(), ""role"": $(""input[name='role']:checked"").val() },
                success: function (response) {
                    if (response.isFirstUser)
                        location.replace(response.nextUrl);
                    else
                        location.reload();
                },
                error: function (res) {
                    alert(res.responseText);
                }
            })
    }
</script>


");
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
