/*
 * Renders a product picker: a switch choosing between a minimal and a full product table, an empty
 * container that the script fills with a paginated table from the Products controller, and the
 * script that drives it. When the page is ready, the table HTML is loaded from the endpoint
 * matching the switch, filtered by the model string. The script then records the table id from the
 * TableId response header as selectPaginatorId and makes the rows clickable. Flipping the switch
 * asks the server to remap the current search and sort columns, replaces the search-column
 * dropdown and refreshes the paginator. Clicking a row reads its Id and Description cells by
 * header text and raises productClicked_event with both values.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_ESL__ESLProductSelectPartial), @"mvc.1.0.view", @"/Views/ESL/_ESLProductSelectPartial.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
#line 1 "/Views/ESL/_ESLProductSelectPartial.cshtml"

#line default
#line hidden
#line 1 "/Views/ESL/_ESLProductSelectPartial.cshtml"
using EslCoreWebApplication;

#line default
#line hidden
#line 1 "/Views/ESL/_ESLProductSelectPartial.cshtml"
using EslCoreWebApplication.Controllers;

#line default
#line hidden
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"7657a934e9ab8ed83b273cfa8c9599119bf312e1", @"/Views/ESL/_ESLProductSelectPartial.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_ESL__ESLProductSelectPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<string>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the markup and script in a fixed order; no await occurs, and the
        /// async-without-await warning is suppressed.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            BeginContext(66, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(83, 39, true);
            WriteLiteral("\r\n<div class=\"inline-row\">\r\n    <label>");
            EndContext();
            BeginContext(123, 36, false);
            Write(Mivanix.EslControl.Languages.Strings.LabelMinimalDataWebAppSwitch);

            EndContext();
            BeginContext(159, 89, true);
            WriteLiteral(": </label>\r\n    <label class=\"switch switch-sm switch-text switch-pill switch-success\">\r\n");
            EndContext();
            BeginContext(363, 160, true);
            // The checkbox starts checked, so the first load uses the minimal endpoints and the
            // SimplePaginationRequest action. It stays the single source of truth that every
            // endpoint selector below reads.
            WriteLiteral("        <input type=\"checkbox\" id=\"minimalTableCheckbox\" class=\"switch-input\" onchange=\"toggleCheckbox()\" checked>\r\n        <span class=\"switch-label\" data-on=\"");
            EndContext();
            BeginContext(524, 22, false);
            Write(Mivanix.EslControl.Languages.Strings.WebAppSwitchOn);

            EndContext();
            BeginContext(546, 12, true);
            WriteLiteral("\" data-off=\"");
            EndContext();
            BeginContext(559, 23, false);
            Write(Mivanix.EslControl.Languages.Strings.WebAppSwitchOff);

            EndContext();
            BeginContext(582, 490, true);
            // The inline script starts here. selectPaginatorId stays undefined until the first
            // successful load, and every later call reaches the paginator object through
            // window[selectPaginatorId].
            WriteLiteral("\"></span>\r\n        <span class=\"switch-handle\"></span>\r\n    </label>\r\n</div>\r\n\r\n<div class=\"col-md-12\" id=\"productpaginationtable\"></div>\r\n\r\n<script>\r\n    var selectPaginatorId; //The id of the loaded paginator, required to index the correct paginator when multiple paginators are loaded\r\n\r\n    $(document).ready(function () {\r\n        initPaginationtable();\r\n    });\r\n\r\n    function getPaginationEndpoint() {\r\n        if ($(\'#minimalTableCheckbox\').prop(\'checked\')) {\r\n            return \'");
            EndContext();
            BeginContext(1073, 49, false);
            // Each Url.Action result is written inside a single-quoted JavaScript string, giving
            // the script a fixed route for each switch state.
            Write(Url.Action("GetSimpleViewPagination", "Products"));

            EndContext();
            BeginContext(1122, 50, true);
            WriteLiteral("\'\r\n        }\r\n        else {\r\n            return \'");
            EndContext();
            BeginContext(1173, 43, false);
            Write(Url.Action("GetViewPagination", "Products"));

            EndContext();
            BeginContext(1216, 151, true);
            WriteLiteral("\';\r\n        }\r\n    }\r\n\r\n    function getColumnsAfterToggleEndpoint() {\r\n        if ($(\'#minimalTableCheckbox\').prop(\'checked\')) {\r\n            return \'");
            EndContext();
            BeginContext(1368, 60, false);
            // Column-index remapping endpoints. The minimal and full tables number their columns
            // differently, so the current search and sort columns must be translated when the
            // switch flips.
            Write(Url.Action("GetMinimalColumnIndicesAfterToggle", "Products"));

            EndContext();
            BeginContext(1428, 51, true);
            WriteLiteral("\';\r\n        }\r\n        else {\r\n            return \'");
            EndContext();
            BeginContext(1480, 59, false);
            Write(Url.Action("GetNormalColumnIndicesAfterToggle", "Products"));

            EndContext();
            BeginContext(1539, 157, true);
            WriteLiteral("\';\r\n        }\r\n    }\r\n\r\n    function getSearchColumnsAfterToggleEndpoint() {\r\n        if ($(\'#minimalTableCheckbox\').prop(\'checked\')) {\r\n            return \'");
            EndContext();
            BeginContext(1697, 60, false);
            // Endpoints that return the markup for the search-column dropdown matching the chosen
            // table variant.
            Write(Url.Action("GetMinimalSearchColumnsAfterToggle", "Products"));

            EndContext();
            BeginContext(1757, 51, true);
            WriteLiteral("\';\r\n        }\r\n        else {\r\n            return \'");
            EndContext();
            BeginContext(1809, 59, false);
            Write(Url.Action("GetNormalSearchColumnsAfterToggle", "Products"));

            EndContext();
            BeginContext(1868, 1934, true);
            // toggleCheckbox fires two independent requests. Only the column-index request goes on
            // to refresh the paginator, with the remapped SearchColumn, SortColumn and
            // PaginationAction; the dropdown request only swaps the #SearchColumn markup inside
            // the div classed with the table id. The two may finish in either order.
            WriteLiteral(@"';
        }
    }

    function getPaginationAction() {
        if ($('#minimalTableCheckbox').prop('checked')) {
            return ""SimplePaginationRequest"";
        }
        else {
            return ""PaginationRequest"";
        }
    }

    function toggleCheckbox() {
        getColumnIndicesAfterToggle(getColumnsAfterToggleEndpoint());
        getSearchColumnsAfterToggle(getSearchColumnsAfterToggleEndpoint());
    }

    function getColumnIndicesAfterToggle(endPoint) {
        $.ajax({
            type: 'get',
            url: endPoint,
            data: {
                'searchColumn': window[selectPaginatorId].SearchColumn,
                'sortColumn': window[selectPaginatorId].SortColumn
            },
            success: function (response) {
                window[selectPaginatorId].SearchColumn = response.SearchColumn;
                window[selectPaginatorId].SortColumn = response.SortColumn;
                window[selectPaginatorId].PaginationAction = getPaginati");
            WriteLiteral(@"onAction();
                requestPaginatorUpdate(selectPaginatorId);
            },
            error: function (xhr) {
            }
        });
    }

    function getSearchColumnsAfterToggle(endPoint) {
        $.ajax({
            type: 'get',
            url: endPoint,
            data: {
                'tableId': selectPaginatorId
            },
            success: function (response) {
                $(""div."" + selectPaginatorId).find(""#SearchColumn"")[0].innerHTML = response;
            },
            error: function (xhr) {
            }
        });
    }

    function initPaginationtable() {
        $('#productpaginationtable').html(loadMsg);
        $.ajax({
            type: 'get',
            url: getPaginationEndpoint(false),
            data:
            {
                'PaginationAction': getPaginationAction(),
                'searchFilter': '");
            EndContext();
            BeginContext(3803, 5, false);
            // The model is written inside a single-quoted JavaScript string, so it is passed
            // through JavaScriptEncoder to escape quotes and other special characters, and a null
            // model becomes an empty filter. WriteLiteral is used so the encoded text is not
            // HTML-encoded again.
            WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Model ?? string.Empty));

            EndContext();
            BeginContext(3808, 1419, true);
            // An empty or whitespace-only response leaves the loading message in place and
            // selectPaginatorId unset. A failed request shows the server's response text in an
            // alert. The requestSuccessful_event handler reapplies modifytable so rows loaded by
            // later paginator requests also get the click handler and hover style.
            WriteLiteral(@"'
            },
            success: function (response, status, xhr) {
                if (response.trim().length > 0) { //Product partial returned
                    $('#productpaginationtable').html(response);
                    selectPaginatorId = xhr.getResponseHeader(""TableId"");
                    modifytable();
                }
            },
            error: function (xhr) {
                alert(xhr.responseText);
            }
        });
    }

    $(document).on(""requestSuccessful_event"", function () {
        modifytable();
    });

    function modifytable() {
        setclickontablerows();
        addhovertotablerows();
    }

    function setclickontablerows() {
        var tablerows = $('#productpaginationtable tbody tr');
        for (var i = 0; i < tablerows.length; i++) {
            $(tablerows[i]).unbind(); //unbind to remove existing events (otherwise closing and opening this modal adds another click event)
            $(tablerows[i]).click(clickedProd");
            // Rows keep their handlers across modal reopenings, so unbind runs before click.
            // Without it, one click would raise productClicked_event once per reopen.
            WriteLiteral("uct);\r\n            $(tablerows[i]).attr(\'style\', \'cursor:pointer\');\r\n        }\r\n    };\r\n\r\n    function addhovertotablerows() {\r\n        $(\'#productpaginationtable\').find(\'#tableItself\').removeClass(\"table-striped\");\r\n        $(\'#productpaginationtable\').find(\'#tableItself\').addClass(\"table-hover\");\r\n    }\r\n\r\n    function clickedProduct(event) {\r\n        var uid = getval(event.currentTarget, \'");
            EndContext();
            BeginContext(5228, 49, false);
            // The Id and Description column names come from the database settings and are compared
            // with the table's header text, so a header renamed away from these names leaves that
            // value empty.
            Write(Mivanix.EslControl.DatabaseSettings.Default.Settings.Data.Columns.Id);

            EndContext();
            BeginContext(5277, 53, true);
            WriteLiteral("\');\r\n        var desc = getval(event.currentTarget, \'");
            EndContext();
            BeginContext(5331, 58, false);
            Write(Mivanix.EslControl.DatabaseSettings.Default.Settings.Data.Columns.Description);

            EndContext();
            BeginContext(5389, 545, true);
            // getval finds the column by exact header text. If no header matches, colindex stays
            // NaN and an empty string is returned. If several headers match, the last one wins
            // because the loop keeps overwriting colindex.
            WriteLiteral(@"');
        $(document).trigger(""productClicked_event"", [uid, desc]);
    }

    function getval(tablerow, colname) {
        var retval = """";
        var colindex = NaN;
        var headers = $('#productpaginationtable thead th');
        headers.each(function () {
            if ($(this).text() == colname) {
                colindex = headers.index(this)
            }
        });
        if (!isNaN(colindex)) {
            retval = tablerow.cells.item(colindex).innerText;
        }
        return retval;
    }
</script>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The view activator fills these injected helpers before ExecuteAsync runs. This view uses
        /// only Url, to build the controller endpoint routes.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<string> Html { get; private set; }
    }
}
#pragma warning restore 1591
