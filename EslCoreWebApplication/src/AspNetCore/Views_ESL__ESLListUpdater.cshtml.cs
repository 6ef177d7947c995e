/*
 * Renders a partial view that writes one script block linking an ESL list table to a SignalR hub
 * at /ESLHub. ExecuteAsync writes fixed script text in order, mixed with a server-built URL for
 * the column-name endpoint and six model values. Each of those values goes through JsString and is
 * written raw, so it lands inside a JavaScript string literal. On page load the script starts the
 * hub connection and fetches the columns. It then either restores filter, search, comparison and
 * sort state from the model or calls getMacs. Later, rows arrive in batches through the hub as the
 * user scrolls, and pushes from the server add or patch rows in place.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_ESL__ESLListUpdater), @"mvc.1.0.view", @"/Views/ESL/_ESLListUpdater.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 1 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"
    using EslCoreWebApplication;

    #line default
    #line hidden
    #line 1 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"
    using EslCoreWebApplication.Models;

    #line default
    #line hidden
    #line 2 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.SignalR.Client;

    #line default
    #line hidden
    #line 5 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 6 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 7 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 9 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"e7f02cb0d8fcb33a38f9202da699325e66f99b1d", @"/Views/ESL/_ESLListUpdater.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_ESL__ESLListUpdater : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Writes the output strictly in order, and the spans must join back into valid JavaScript.
        /// Each BeginContext/EndContext pair brackets one span, given its offset, its length and a
        /// flag for literal text.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            BeginContext(0, 380, true);
            // The reconnect delays are in milliseconds and from 1500 on each is the sum of the two
            // before it, up to 27.5 seconds. Because catch returns a resolved promise, the ajax
            // call in then runs whether or not start succeeded.
            WriteLiteral(@"<script>
    const ESLConnection = new signalR.HubConnectionBuilder()
        .withUrl(""/ESLHub"")
        .withAutomaticReconnect([0, 500, 1000, 1500, 2500, 4000, 6500, 10500, 17000, 27500])
        .build();

    $(document).ready(function () {
        ESLConnection.start().catch(err => console.error(err)).then(function () {
            $.ajax({
                url: '");
            EndContext();
            BeginContext(381, 35, false);
#line 16 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\ESL\_ESLListUpdater.cshtml"
                  // Inserts the address resolved on the server for the GetColumnNames action of
                  // the ESL controller, so the ajax url follows the app's routing.
                  Write(Url.Action("GetColumnNames", "ESL"));

#line default
#line hidden
            EndContext();
            BeginContext(416, 435, true);
            // Splits the returned columns into a simple set and a larger set by name lists defined
            // elsewhere on the page, and shows the simple set first.
            WriteLiteral(@"',
                type: 'GET',
                success: function (data) {
                    allColumns = data;
                    simpleColumns = data.filter(column => simpleColumnNames.includes(column.name));
                    moreColumns = data.filter(column => moreColumnNames.includes(column.name));
                    visibleColumns = simpleColumns;
                    getColumnNames();

                    if (""");
            EndContext();
            BeginContext(852, 17, false);
#line 26 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\ESL\_ESLListUpdater.cshtml"
                    // The value reaches the browser as text: a boolean true converts to "True" and
                    // passes the check. False, null or anything else falls to the else branch,
                    // which calls getMacs.
                    Write(Html.Raw(JsString((object)Model.queryString)));

#line default
#line hidden
            EndContext();
            BeginContext(869, 48, true);
            WriteLiteral("\" == \"True\") {\r\n                        $.each(\"");
            EndContext();
            BeginContext(919, 12, false);
#line 27 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\ESL\_ESLListUpdater.cshtml"
                         // filter is a list of filter-button values separated by dashes. For
                         // "a-b", the buttons with value a and value b are toggled active, and the
                         // i attribute flag makes the match case-insensitive.
                         Write(Html.Raw(JsString((object)Model.filter)));

#line default
#line hidden
            EndContext();
            BeginContext(932, 202, true);
            WriteLiteral("\".split(\"-\"), function (index, elem) {\r\n                            $(\"#filters [value=\'\" + elem + \"\' i]\").toggleClass(\"active\");\r\n                        });\r\n                        $(\"#search\").val(\"");
            EndContext();
            BeginContext(1135, 12, false);
#line 29 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\ESL\_ESLListUpdater.cshtml"
                                   // Restores the search box text. JsString escapes quotes and
                                   // backslashes, so the text stays inside the double-quoted
                                   // literal.
                                   Write(Html.Raw(JsString((object)Model.search)));

#line default
#line hidden
            EndContext();
            BeginContext(1147, 36, true);
            WriteLiteral("\");\r\n\r\n                        if (\"");
            EndContext();
            BeginContext(1185, 17, false);
#line 31 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\ESL\_ESLListUpdater.cshtml"
                        // smallerThan is tested first and biggerThan only in the else-if, so at
                        // most one comparison button is toggled here.
                        Write(Html.Raw(JsString((object)Model.smallerThan)));

#line default
#line hidden
            EndContext();
            BeginContext(1203, 143, true);
            WriteLiteral("\" == \"True\") {\r\n                            $(\"#Smaller\").toggleClass(\"active\");\r\n                        }\r\n                        else if (\"");
            EndContext();
            BeginContext(1348, 16, false);
#line 34 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\ESL\_ESLListUpdater.cshtml"
                             Write(Html.Raw(JsString((object)Model.biggerThan)));

#line default
#line hidden
            EndContext();
            BeginContext(1365, 152, true);
            WriteLiteral("\" == \"True\") {\r\n                            $(\"#Bigger\").toggleClass(\"active\");\r\n                        }\r\n\r\n                        changeSortColumn(\"");
            EndContext();
            BeginContext(1518, 10, false);
#line 38 "C:\Users\developer\Documents\Projects\EslCoreWebApplication\EslWebsite\Views\ESL\_ESLListUpdater.cshtml"
                                   // The sort value is passed to changeSortColumn with ascending
                                   // order. Per the script's own comment, that call loads the MACs
                                   // on this path, which is why getMacs appears only in the else
                                   // branch.
                                   Write(Html.Raw(JsString((object)Model.sort)));

#line default
#line hidden
            EndContext();
            // getESLList clears getRowsComplete and asks the hub for HTML rows for the given MACs,
            // limited to the visible column names. It appends only rows whose id is not already in
            // the table and updates the total. If select-all is active, it ticks the new rows. It
            // sets getRowsComplete again before calling getVisibleMacs, and requestNewESLs waits
            // on that flag. setVisibleMacs calls ESLsSearchRequestCompleted only when
            // searchRequest is true.
            BeginContext(1528, 4007, true);
            // requestNewESLs sets childCount to twice the visible rows minus one, capped at the
            // number of loaded rows. Example: with 15 visible rows and 100 loaded, childCount is
            // 29. If that row from the end has scrolled to within one row height of the table top
            // and the last fetch finished, it fetches MACs 100 to 129. With fewer than 20 rows it
            // always fetches. The UpdateESLList handler adds unknown MACs and then requests rows.
            // For known rows it copies the inner HTML of cells 1 to 4 and replaces cells 5 onward
            // whole.
            WriteLiteral(@""", ""asc"");
                    } else { //changeSortColumn didn't fire, so we need to call getMacs() here
                        getMacs(); //on success also calls getRows to load the initial rows.
                    }
                }
            });
        });
    });

    function getESLList(MACsToUpdate, searchRequest = false) {
        getRowsComplete = false;
        ESLConnection.invoke(""GetESLList"", visibleColumns.map(p => p.name), MACsToUpdate).then(function (data) {
            $('.eslstatus').popover('hide');
            var rows = $(data).children();

            rows.each(function () {
                var id = $(this).attr(""id"");
                var target = $(""#scrollTable #"" + id);
                if (target.length == 0) {
                    $(this).click(clickedRow);
                    $('#esllocal').append($(this));
                }
            });

            $(""#total"").text(MACs.length);
            $(""#scrollTable table"").bind('scroll resize', function () {
                $("".check"", $(this)).css('left', $(this).scrollLeft()); //keep checkmarks in view when scrolling horizontally
            });
            var select_all = $('thead input[name=""select_all""]')[0];
            if (select_all_clicked && select_all.checked) {
                $("".check input"", rows).trigger('click');
            }
            $('[data-toggle=""popover""]').popover();
            getRowsComplete = true;

            getVisibleMacs(searchRequest);
        });
    }

    function setVisibleMacs(MACs, searchRequest = false) {
        ESLConnection.invoke(""SetVisibleMACs"", MACs).then(function () {
            if (searchRequest) {
                ESLsSearchRequestCompleted();
            }
        });
    }

    function updateClientFilterOptions() {
        ESLConnection.invoke(""UpdateFilterOptions"", $(""#search"").val(), $(""#filters .active"").map(function () { return $(this).val() }).get(),
            $(""#Case.active"").length > 0, $(""#Exact.active"").length > 0, $(""#Smaller.active"").length > 0, $(""#Bigger.active"").length > 0, $(""#Not.active"").length > 0);
    }

    function requestNewESLs() {
        var childCount = (getVisibleRows() * 2 - 1);
        if (childCount > $("".eslrow"").length) {
            childCount = $("".eslrow"").length;
        }

        if (childCount >= 20) {
            var rowTop = $(""#scrollTable tr:nth-last-child("" + childCount + "")"").position().top;
            var divTop = $(""#scrollTable table"").position().top;
        }

        loadedCount = $("".eslrow"").length;

        if (childCount < 20 || (rowTop - getRowHeight() < divTop && loadedCount <= MACs.length && getRowsComplete)) {
            getESLList(MACs.slice(loadedCount, loadedCount + getVisibleRows() * 2));
        }

        getVisibleMacs();
    }

    ESLConnection.on(""UpdateESLList"", (ESLs) => {
        $(ESLs).find('tr').each(function () {
            var id = $(this).attr(""id"");
            var target = $(""#scrollTable #"" + id);
            target.find($('[data-toggle=""popover""]')).popover('hide');
            const oldData = target.find(""td"");

            if (!MACs.includes(id)) { //add new esl
                target = $(this);

                //Only push if filter is correct
                MACs.push(id);
                $(""#total"").text(MACs.length);
                requestNewESLs();                           
            }
            else if (target.length != 0) { //update existing esl
                const newData = $(this).find(""td"");

                for (var i = 1; i <= 4; i++) {
                    oldData[i].innerHTML = newData[i].innerHTML;
                }
                for (var i = 5; i < oldData.length; i++) {
                    oldData[i].outerHTML = newData[i].outerHTML;
                }
            }

            target.find($('[data-toggle=""popover""]')).popover();
        });

        setColors();
    });

</script>");
            // Closes the last literal span; nothing is written after the closing script tag.
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Converts any model value to text and applies JavaScript string escaping; a null value
        /// becomes an empty literal, so it never equals "True". Html.Raw then writes the result
        /// without HTML encoding, which would otherwise turn the escapes into entities inside the
        /// script.
        /// </summary>
        private static string JsString(object value)
        {
            // The null-coalescing fallback makes sure Encode always receives a string, even when
            // the conversion gives back null.
            return JavaScriptEncoder.Default.Encode(Convert.ToString(value) ?? string.Empty);
        }
        /// <summary>
        /// Properties marked RazorInject are set by the framework when the page is activated,
        /// before ExecuteAsync runs. Url builds the column-names address and Html wraps the encoded
        /// values as raw output.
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
