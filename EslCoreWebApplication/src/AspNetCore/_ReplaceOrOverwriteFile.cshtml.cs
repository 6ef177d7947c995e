/*
 * Renders a fixed HTML step for a file that matches the current data table's structure, letting
 * the user choose between replacing the table's data and using the file as an overwrite file for
 * the synchronized SQL database. The Next button's inline script reads the checked radio. "True"
 * goes to confirmImportCSV, anything else goes to the _AskLocalOverWriteMode step through goto.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database__ReplaceOrOverwriteFile), @"mvc.1.0.view", @"/Views/Database/_ReplaceOrOverwriteFile.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 1 "C:\Users\LocalAdmin\Documents\Visual Studio\EslController\EslCoreWebApplication\Views\_ViewImports.cshtml"
    using EslCoreWebApplication;

    #line default
    #line hidden
    #line 3 "C:\Users\LocalAdmin\Documents\Visual Studio\EslController\EslCoreWebApplication\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "C:\Users\LocalAdmin\Documents\Visual Studio\EslController\EslCoreWebApplication\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    /// <summary>
    /// Each attribute pairs a Razor source path with a SHA1 checksum of that source's content.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"bca10f626a0c9b083c277be10ec4a4f64d13fe5d", @"/Views/Database/_ReplaceOrOverwriteFile.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database__ReplaceOrOverwriteFile : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // Marks a literal span starting at source offset 0 and 942 characters long.
            BeginContext(0, 942, true);
            // The "True" radio is pre-checked, so Next calls confirmImportCSV unless the user
            // picks "False". Values are compared as the strings 'True' and 'False'. The selector
            // needs an ancestor with id _ReplaceOrOverwriteFile around this markup. Previous calls
            // goto with no arguments.
            WriteLiteral("<p>This file has the same structure as the current data table, please select what you want to do:</p>\r\n<div><input checked style=\"display: inline-block\" type=\"radio\" name=\"fileOptions\" value=\"True\" /> <p style=\"display: inline-block\">Replace all data of the current table with the data of this new file. (Warning! changes to the online database will not be processed!)</p></div>\r\n<div><input style=\"display: inline\" type=\"radio\" name=\"fileOptions\" value=\"False\" /> <p style=\"display: inline\">Use this file as an \'overwrite file\' to the synchronized sql database.</p></div>\r\n<button id=\"sameStructurePrevious\" class=\"btn btn-primary\" onclick=\"goto()\">< Previous</button>\r\n<button id=\"sameStructureNext\" class=\"btn btn-primary\" onclick=\"if ($(\'#_ReplaceOrOverwriteFile input:checked\').val() == \'True\') { confirmImportCSV($(\'#_ReplaceOrOverwriteFile input:checked\').val(), event) } else { goto(\'_AskLocalOverWriteMode\', event) }\">Next ></button>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework sets these RazorInject properties, which have private setters, on the page
        /// instance before it renders.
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
