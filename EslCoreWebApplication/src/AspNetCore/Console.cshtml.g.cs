[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Advanced_Console), @"mvc.1.0.view", @"/Views/Advanced/Console.cshtml")]
#pragma warning disable 1591

namespace AspNetCore
{
    #line 1 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using EslCoreWebApplication;

    #line default
    #line hidden
    #line 2 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 3 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Renci.SshNet;

    #line default
    #line hidden
    #line 5 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 6 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 7 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 9 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 10 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 11 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 12 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 13 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 14 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using System;

    #line default
    #line hidden
    #line 15 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using System.Text.Encodings.Web;

    #line default
    #line hidden
    #line 16 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using System.Linq.Expressions;

    #line default
    #line hidden
    #line 17 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Html;

    #line default
    #line hidden
    #line 18 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    #line 19 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc;

    #line default
    #line hidden
    #line 20 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.Rendering;

    #line default
    #line hidden
    #line 21 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    #line default
    #line hidden
    #pragma warning disable 1591
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"9babab3c27a5439769b7280efa2c848be43246da", @"/Views/Advanced/Console.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Advanced_Console : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            BeginContext(54, 4, true);
            WriteLiteral("\r\n\r\n");
            EndContext();
            #line 3 "/Users/developer/Documents/CISServer_new/Mivanix.EslControl.Web/Views/Advanced/Console.cshtml"



#line default
#line hidden
            BeginContext(413, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(1264, 4, true);
            WriteLiteral("\r\n\r\n");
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
