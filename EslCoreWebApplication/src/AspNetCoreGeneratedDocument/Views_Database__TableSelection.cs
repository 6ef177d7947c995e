/*
 * Renders the product-table step of a database wizard as a dropdown of table names taken from the
 * page model. The saved table name from DatabaseSettings is preselected when it is in the list;
 * otherwise the first name containing "produ" in any casing is chosen. An embedded script loads a
 * preview of the chosen table from the Database controller's PreviewSQLTable action when the page
 * is ready and again on each dropdown change, and clears any remembered column roles. For Oracle
 * connections it warns about non-uppercase table names.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Database__TableSelection), @"mvc.1.0.view", @"/Views/Database/_TableSelection.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::System.Text.Encodings.Web;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line 1 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Antiforgery
#nullable disable
    ;
#nullable restore
#line 2 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http
#nullable disable
    ;
#nullable restore
#line 3 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc
#nullable disable
    ;
#nullable restore
#line 4 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering
#nullable disable
    ;
#nullable restore
#line 5 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures
#nullable disable
    ;
#nullable restore
#line 7 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\_ViewImports.cshtml"
using Mivanix.EslControl
#nullable disable
    ;
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"8562ca92a12c16005f8047f408e45ecbd1e92d5613e91c60e498015dd6140e28", @"/Views/Database/_TableSelection.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Database/_TableSelection.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Database__TableSelection : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<System.Collections.Generic.List<string>>
    #nullable disable
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#line 2 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\Database\_TableSelection.cshtml"
  
    // Sets the page title through ViewData, where the surrounding layout can read it.
    ViewData["Title"] = "SQLTable";

#line default
#line hidden
            WriteLiteral(@"
<div id=""selectProductTable"" class=""wizard-step-block"">
    <label for=""ProductTable"" class=""product-table-label"">");
#line 6 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\Database\_TableSelection.cshtml"
                                                     // Label text comes from the localized strings
                                                     // resource, while the hint paragraph after it is
                                                     // fixed English.
                                                     Write(Mivanix.EslControl.Languages.Strings.ProductTable);

#line default
#line hidden
            WriteLiteral("</label>\r\n    <p class=\"product-table-hint\">Select the table that contains your products. The first rows are shown below so you can check the content and assign the column roles.</p>\r\n");
#line 8 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\Database\_TableSelection.cshtml"
      
        // For a plain list of strings, each item's text and value are both the table name, so an
        // item is selected only when its name exactly equals the saved name.
        var tables = new SelectList(Model, DatabaseSettings.Default.Settings.Tables.Data);
        // The fallback runs only when the saved name is absent, for example if it is empty or the
        // table no longer exists in the database.
        if (!tables.Any(p => p.Text == DatabaseSettings.Default.Settings.Tables.Data))
        {
            try
            {
                // Example: with the saved name "Items" and a model of ["Orders", "ProductData"],
                // "Orders" is skipped and "ProductData" is matched because its lowercase form
                // contains "produ".
                foreach (SelectListItem p in tables)
                {
                    if (p != null && p.Text != null && p.Text.ToLower().Contains("produ"))
                    {
                        // The dropdown shows the selection carried by the new SelectList built on
                        // the next line.
                        p.Selected = true;
                        tables = new SelectList(Model, p.Text);
                        // The first matching name wins. If nothing matches, no item is marked
                        // selected and the browser shows the first option.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure during the search is only traced. The page still renders, with the
                // unchanged list.
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }
    

#line default
#line hidden
            WriteLiteral("    ");
#line 30 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\Database\_TableSelection.cshtml"
// The element's id and name are both "ProductTable", which the script below depends on. The
// aria_required key is written out as the aria-required attribute.
Write(Html.DropDownList("ProductTable", tables, new { @class = "form-select tableSelector", required = "required", aria_required = "true" }));

#line default
#line hidden
            // On change, the script clears columnRoleMemory so roles assigned to the previous
            // table are not reused. It takes the database format from the ODBC sub-format field
            // when the connection format is ODBC, and from the connection format otherwise.
            // preview() puts loadMsg in place and shows the Previous button until the request
            // returns.
            WriteLiteral("\r\n</div>\r\n\r\n<hr class=\"wizard-step-divider\" />\r\n\r\n<div class=\"default\" id=\"tableDiv\"></div>\r\n<button id=\"tempPrev\" class=\"btn btn-primary\" onclick=\"goto()\">< Previous</button>\r\n\r\n<script>\r\n    $(\"#ProductTable\").on(\"change\", function () {\r\n        if (typeof columnRoleMemory !== \"undefined\")\r\n            columnRoleMemory = null;\r\n\r\n        var DbaseFormat = $(\"#Sql_SqlConnectionFormat\").val() == \"ODBC\" ? $(\"#Sql_SqlFormat\").val() : $(\"#Sql_SqlConnectionFormat\").val();\r\n        if (DbaseFormat == \"Oracle\" && $(\"#ProductTable\").val() != $(\"#ProductTable\").val().toUpperCase()) {\r\n            $(\"#ProductTable\").parent().append($('<div id=\"lowercaseWarning\"><i class=\"fas fa-exclamation-triangle\" style=\"color:orange\"></i><p style=\"display:inline\">Warning: Oracle tables should be uppercase.</p></div>')); //todo translation\r\n        } else {\r\n            $(\"#lowercaseWarning\").remove();\r\n        }\r\n        preview();\r\n    })\r\n\r\n    $(document).ready(function () {\r\n        preview();\r\n    });\r\n\r\n    function preview() {\r\n        $(\"#tableDiv\").html(loadMsg);\r\n        $(\"#tempPrev\").show();\r\n        $.ajax({\r\n            url: \'");
#line 63 "C:\Users\devuser\Visual Studio\EslControlManager\WebApplication\Views\Database\_TableSelection.cshtml"
             // The action URL is resolved when the page renders, so the script's request path
             // follows the app's routing.
             Write(Url.Action("PreviewSQLTable", "Database"));

#line default
#line hidden
            // The selected table name is sent as the tableName query parameter. On success the
            // returned HTML replaces the preview area, the Previous button is hidden again, and
            // updateConfirmButton is called. No error handler is set, so a failed request leaves
            // the loading message and the button visible.
            WriteLiteral(@"',
            type: ""GET"",
            data: { ""tableName"": $(""#ProductTable"").val() },
            success: function (result) {
                $(""#tempPrev"").hide();
                $(""#tableDiv"").html(result);
                updateConfirmButton();
            }
        })
    }
</script>

<style>
    .wizard-step-block {
        margin-bottom: 20px;
        max-width: 640px;
    }

    .product-table-label {
        display: block;
        margin-bottom: 2px;
        font-weight: 600;
    }

    .product-table-hint {
        color: #555;
        margin-bottom: 8px;
    }

    .wizard-step-divider {
        margin: 0 0 20px;
        border: 0;
        border-top: 1px solid #dee2e6;
        opacity: 1;
    }

    #lowercaseWarning {
        margin-top: 6px;
    }

    .tableSelector {
        width: 400px;
        max-width: 100%;
    }
</style>
");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<System.Collections.Generic.List<string>> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
