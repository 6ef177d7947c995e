/*
 * Renders a dropdown that picks which column a paginated table's search applies to. Each model
 * header becomes an option whose value is its zero-based position. A "primary columns" option with
 * value -1 is added only when that filter is enabled, and an "all" option with value -2 is always
 * added. The dropdown binds to SearchColumn and reports each change to the page script together
 * with the table id.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Shared_Pagination__PaginationSearchColumnsSelector), @"mvc.1.0.view", @"/Views/Shared/Pagination/_PaginationSearchColumnsSelector.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 1 "/Views/_ViewImports.cshtml"
    using EslCoreWebApplication;

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"
    using EslCoreWebApplication.Controllers;

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"
    using EslCoreWebApplication.Models;

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"
    using EslCoreWebApplication.Services;

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"
    using Mivanix.EslControl.Languages;

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"

    #line default
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"6c4e08604b1cd52e193f9360d56cbdd539ce31b7", @"/Views/Shared/Pagination/_PaginationSearchColumnsSelector.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Shared_Pagination__PaginationSearchColumnsSelector : Microsoft.AspNetCore.Mvc.Razor.RazorPage<EslCoreWebApplication.Models.PaginationModel>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            BeginContext(90, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            // Values are header positions, not header text, so headers A and B give options "0"
            // and "1". The negative values added below cannot collide with any index.
            List<SelectListItem> items = Model.Headers
                                          .Select((r, index) => new SelectListItem { Text = r.ToString(), Value = index.ToString() }).ToList();
            #line 7 "/Views/Shared/Pagination/_PaginationSearchColumnsSelector.cshtml"
             if(Model.PrimaryColumnsSearchFilterEnabled)
            {
                // Inserting at position 0 puts this option ahead of every header option.
                items.Insert(0, new SelectListItem { Text = Strings.PrimaryColumns, Value = "-1" });
            }

            #line default
            #line hidden
            #line 13 "/Views/Shared/Pagination/_PaginationSearchColumnsSelector.cshtml"
            // Converting the flag to an integer gives 1 when true and 0 when false, so "all" lands
            // just after the primary-columns option or at the top. With headers A and B and the
            // flag on, the order is -1, -2, 0, 1. With the flag off, it is -2, 0, 1.
            items.Insert(Convert.ToInt32(Model.PrimaryColumnsSearchFilterEnabled), new SelectListItem { Text = Strings.ComboBoxAll, Value = "-2" });

            #line default
            #line hidden
            BeginContext(582, 203, false);
            // The option whose value matches SearchColumn is rendered as selected. On change, the
            // chosen value string and TableId are passed to searchOnColumn.
            Write(Html.DropDownListFor(c => c.SearchColumn, items, new { style = "min-width: 240px; max-width:35%", @class = "form-control", onchange = "searchOnColumn(this.value, '" + Model.TableId + "')" }));
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled in by the Razor view activator before ExecuteAsync runs.
        /// Html must be set for the dropdown above to render.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<EslCoreWebApplication.Models.PaginationModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
