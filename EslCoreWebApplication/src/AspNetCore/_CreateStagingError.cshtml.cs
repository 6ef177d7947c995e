/*
 * Renders an error step for a failed attempt to create a staging table or trigger. The step names
 * the database user from the string model and suggests ways to go on. ExecuteAsync writes three
 * spans in order: a literal, the encoded model and another literal. This splices the user name
 * into the text between quotes. Previous and Next buttons call client script.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__CreateStagingError), @"mvc.1.0.view", @"/Views/Database/_CreateStagingError.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EslCoreWebApplication;
using EslCoreWebApplication.Models;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"76e38128db7f33097ce0229430c22ba69be20127", @"/Views/Database/_CreateStagingError.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__CreateStagingError : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<string>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // The first literal span starts at offset 15 of the view source and runs 110
            // characters up to the spot where the user name goes.
            BeginContext(15, 110, true);
            WriteLiteral("<p>Could not make staging table / trigger, you can try the following things</p>\r\n<ul>\r\n    <li>Give the user \'");
            EndContext();
            BeginContext(126, 5, false);
                     // Write HTML-encodes the model string, so a user name with markup characters
                     // shows as text and can't break the list item.
                     Write(Model);
            EndContext();
            // Offsets follow on: the model expression takes 126 through 130, and this
            // 431-character literal resumes at 131.
            BeginContext(131, 431, true);
            WriteLiteral(@"' permissions to create tables and triggers</li>
    <li>Enter a different user that does have permissions to create tables and triggers</li>
    <li>Go back and choose 'Manual'</li>
</ul>
<button id=""prev"" class=""btn btn-primary"" onclick=""goto()"">< Previous</button>
<button id=""next"" class=""btn btn-primary"" onclick=""verifyStagingTable(event)"">Next ></button>
<button id=""refresh"" class=""btn btn-primary"">refresh</button>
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
        /// <summary>
        /// Html is typed to string to match the page model; the framework injects it along with the
        /// other helpers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<string> Html { get; private set; }
    }
}
#pragma warning restore 1591
