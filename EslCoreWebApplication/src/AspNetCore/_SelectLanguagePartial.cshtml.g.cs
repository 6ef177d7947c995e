#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Shared__SelectLanguagePartial), @"mvc.1.0.view", @"/Views/Shared/_SelectLanguagePartial.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Http;
    #line 1 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Identity;
    
    #line default
    #line hidden
    #line 2 "/Views/_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line 3 "/Views/_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line 4 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Localization;
    
    #line default
    #line hidden
    #line 5 "/Views/_ViewImports.cshtml"
    using Mivanix.EslControl;
    
    #line default
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"4e14ccd807bae6e7fc7fbd869e267ebb4305c5dd", @"/Views/Shared/_SelectLanguagePartial.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Shared__SelectLanguagePartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            BeginContext(144, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(203, 44, true);
            WriteLiteral("\r\n    <div class=\"account-dropdown__body\">\r\n");
            EndContext();
#line 4 "/Views/Shared/_SelectLanguagePartial.cshtml"
         foreach (var culture in LocOptions.Value.SupportedUICultures)
        {

#line default
#line hidden
#line 6 "/Views/Shared/_SelectLanguagePartial.cshtml"
             if (culture.Name == "en" || culture.Name == "nl")
            {

#line default
#line hidden
            BeginContext(399, 93, true);
            WriteLiteral("                <div class=\"account-dropdown__item\">\r\n                    <a data-actionurl=\"");
            EndContext();
            BeginContext(493, 36, false);
#line 9 "/Views/Shared/_SelectLanguagePartial.cshtml"
                                 Write(Url.Action("SetLanguage", "Account"));

#line default
#line hidden
            EndContext();
            BeginContext(529, 17, true);
            WriteLiteral("\" data-langcode=\"");
            EndContext();
            BeginContext(547, 9, false);
#line 9 "/Views/Shared/_SelectLanguagePartial.cshtml"
                                                                              Write(culture.Name);

#line default
#line hidden
            EndContext();
            BeginContext(556, 26, true);
            WriteLiteral("\" onclick=\"clickedLang()\">");
            EndContext();
            BeginContext(583, 16, false);
#line 9 "/Views/Shared/_SelectLanguagePartial.cshtml"
                                                                                                       Write(culture.DisplayName);

#line default
#line hidden
            EndContext();
            BeginContext(599, 3, true);
            WriteLiteral(" - ");
            EndContext();
            BeginContext(603, 15, false);
#line 9 "/Views/Shared/_SelectLanguagePartial.cshtml"
                                                                                                                               Write(culture.NativeName);

#line default
#line hidden
            EndContext();
            BeginContext(618, 30, true);
            WriteLiteral("</a>\r\n                </div>\r\n");
            EndContext();
#line 11 "/Views/Shared/_SelectLanguagePartial.cshtml"
            }

#line default
#line hidden
#line 11 "/Views/Shared/_SelectLanguagePartial.cshtml"
             
        }

#line default
#line hidden
            BeginContext(674, 475, true);
            WriteLiteral(@"    </div>

<script>
    function clickedLang() {
        var dataset = event.currentTarget.dataset; //Gets the data of the data-tag (HTML5 type), as a key-value list.
        $.post(dataset.actionurl, { ""culture"": dataset.langcode }, function () { window.location.href = location.pathname });
        //posts to the Account/SetLanguage url, data is the clicked language's code, and on success redirects the page to the URL where the click came from
    }
</script>
");
            EndContext();
        }
        #pragma warning restore 1998
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.Extensions.Options.IOptions<Microsoft.AspNetCore.Builder.RequestLocalizationOptions> LocOptions { get; private set; }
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
