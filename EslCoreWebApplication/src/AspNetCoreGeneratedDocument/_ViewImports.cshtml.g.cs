#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Routing;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (1,2)-(7,1) "/Views/_ViewImports.cshtml"
using EslCoreWebApplication.Factory.Database.Entities;
using EslCoreWebApplication.State;
using Mivanix.EslControl;
using Mivanix.EslControl.Asset;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;
using Microsoft.AspNetCore.Mvc.Localization;

#line default
#line hidden
#nullable disable
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Mvc.Razor;
#nullable restore
#line (8,2)-(8,44) "/Views/_ViewImports.cshtml"
using EslCoreWebApplication;

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,24) "/Views/_ViewImports.cshtml"
using EslController;

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,30) "/Views/_ViewImports.cshtml"
using EslController_Tools;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    internal sealed class Views__ViewImports : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
