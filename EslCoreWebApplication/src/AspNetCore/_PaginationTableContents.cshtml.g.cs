#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Shared_Pagination__PaginationTableContents), @"mvc.1.0.view", @"/Views/Shared/Pagination/_PaginationTableContents.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 1 "C:\EslWeb\EslCoreWebApplication\Views\_ViewImports.cshtml"
using EslCoreWebApplication;

#line default
#line hidden
#line 2 "C:\EslWeb\EslCoreWebApplication\Views\_ViewImports.cshtml"
using EslCoreWebApplication.Models;

#line default
#line hidden
#line 3 "C:\EslWeb\EslCoreWebApplication\Views\_ViewImports.cshtml"
using Mivanix.EslControl;

#line default
#line hidden
#line 4 "C:\EslWeb\EslCoreWebApplication\Views\_ViewImports.cshtml"
using Mivanix.EslControl.Languages;

#line default
#line hidden
#line 5 "C:\EslWeb\EslCoreWebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"4cd20788a8285b56f5be69bd7e75b1724e52cdf4", @"/Views/Shared/Pagination/_PaginationTableContents.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Shared_Pagination__PaginationTableContents : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<EslCoreWebApplication.Models.PaginationModel>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 1 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
  
    int lastPage = (Model.FilteredRecords - 1) / Model.ItemsPerPage + 1;

#line default
#line hidden
            BeginContext(203, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 6 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
  

#line default
#line hidden
            BeginContext(422, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(571, 4, true);
            WriteLiteral("<div");
            EndContext();
            BeginWriteAttribute("class", " class=\"", 575, "\"", 603, 2);
            WriteAttributeValue("", 583, "row", 583, 3, true);
#line 8 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue(" ", 586, Model.TableType, 587, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(604, 3, true);
            WriteLiteral(">\r\n");
            EndContext();
#line 9 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
     if (Model.Headers != null && Model.Headers.Count() > 0)
    {

#line default
#line hidden
            BeginContext(684, 62, true);
            WriteLiteral("        <div class=\"col-md-12 overflow-table\" id=\"tableDiv\">\r\n");
            EndContext();
            BeginContext(873, 125, true);
            WriteLiteral("            <table class=\"display compact table-striped\" id=\"tableItself\">\r\n                <thead id=\"paginationTableHeader\"");
            EndContext();
            BeginWriteAttribute("style", " style='", 998, "'", 1058, 1);
#line 12 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 1006, (Model.Datarows?.Count <= 2 ? "height: 55px;" : ""), 1006, 52, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(1059, 29, true);
            WriteLiteral(">\r\n                    <tr>\r\n");
            EndContext();
#line 14 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                         for (int i = 0; i < Model.Headers.Length; i++)
                        {
                            if (Model.SortColumn == i)
                            {
                                if (Model.SortAscending)
                                {

#line default
#line hidden
            BeginContext(1368, 64, true);
            WriteLiteral("                                    <th class=\"col_sort col_asc\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 1432, "\"", 1483, 7);
            WriteAttributeValue("", 1442, "sortOnColumn(", 1442, 13, true);
#line 18 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 1455, i, 1455, 2, false);

#line default
#line hidden
            WriteAttributeValue("", 1457, ",", 1457, 1, true);
            WriteAttributeValue(" ", 1458, "false,", 1459, 7, true);
            WriteAttributeValue(" ", 1465, "\'", 1466, 2, true);
#line 18 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 1467, Model.TableId, 1467, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 1481, "\')", 1481, 2, true);
            EndWriteAttribute();
            BeginContext(1484, 1, true);
            WriteLiteral(">");
            EndContext();
            BeginContext(1486, 16, false);
#line 18 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                     Write(Model.Headers[i]);

#line default
#line hidden
            EndContext();
            BeginContext(1502, 7, true);
            WriteLiteral("</th>\r\n");
            EndContext();
#line 19 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                }
                                else
                                {

#line default
#line hidden
            BeginContext(1617, 65, true);
            WriteLiteral("                                    <th class=\"col_sort col_desc\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 1682, "\"", 1732, 7);
            WriteAttributeValue("", 1692, "sortOnColumn(", 1692, 13, true);
#line 22 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 1705, i, 1705, 2, false);

#line default
#line hidden
            WriteAttributeValue("", 1707, ",", 1707, 1, true);
            WriteAttributeValue(" ", 1708, "true,", 1709, 6, true);
            WriteAttributeValue(" ", 1714, "\'", 1715, 2, true);
#line 22 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 1716, Model.TableId, 1716, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 1730, "\')", 1730, 2, true);
            EndWriteAttribute();
            BeginContext(1733, 1, true);
            WriteLiteral(">");
            EndContext();
            BeginContext(1735, 16, false);
#line 22 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                     Write(Model.Headers[i]);

#line default
#line hidden
            EndContext();
            BeginContext(1751, 7, true);
            WriteLiteral("</th>\r\n");
            EndContext();
#line 23 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                }
                            }
                            else
                            {
                                

#line default
#line hidden
            BeginContext(1889, 61, true);
            WriteLiteral("                                <th class=\"col_sort col_neut\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 1950, "\"", 2000, 7);
            WriteAttributeValue("", 1960, "sortOnColumn(", 1960, 13, true);
#line 26 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 1973, i, 1973, 2, false);

#line default
#line hidden
            WriteAttributeValue("", 1975, ",", 1975, 1, true);
            WriteAttributeValue(" ", 1976, "true,", 1977, 6, true);
            WriteAttributeValue(" ", 1982, "\'", 1983, 2, true);
#line 26 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 1984, Model.TableId, 1984, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 1998, "\')", 1998, 2, true);
            EndWriteAttribute();
            BeginContext(2001, 1, true);
            WriteLiteral(">");
            EndContext();
            BeginContext(2003, 16, false);
#line 26 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                     Write(Model.Headers[i]);

#line default
#line hidden
            EndContext();
            BeginContext(2019, 7, true);
            WriteLiteral("</th>\r\n");
            EndContext();
#line 27 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                            }
                        }

#line default
#line hidden
            BeginContext(2084, 24, true);
            WriteLiteral("                        ");
            EndContext();
#line 29 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                         if (Model.TableType == TableTypeEnum.TableWithControls || Model.TableType == TableTypeEnum.TableWithLinkControls)
                        {

#line default
#line hidden
            BeginContext(2244, 67, true);
            WriteLiteral("                            <td class=\"sticky_column\">Action</td>\r\n");
            EndContext();
#line 31 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                        }

#line default
#line hidden
            BeginContext(2338, 53, true);
            WriteLiteral("                    </tr>\r\n                </thead>\r\n");
            EndContext();
#line 34 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                 if (Model.Datarows != null && Model.Datarows.Count > 0)
                {
                    for (int i = 0; i < Model.Datarows.Count; i++)
                    {
                        var datarow = ((List<object[]>)Model.Datarows)[i];
                        string[] keyContent = new string[Model.KeyColumn.Length];
                        //keycolumn indicates which of the contents in these array belongs to the key that is later show with html and possibly used to retrieve data
                        for(int j = 0; j < Model.KeyColumn.Length; j++)
                        {
                            string str = datarow[Model.KeyColumn[j]].ToString();
                            if (string.IsNullOrWhiteSpace(str))
                                str = "";
                            if (str.Equals("Add") && Model.KeyColumn.Length == 1)
                                str = "productAdd";
                            keyContent[j] = str; 
                        }
                        string currentRow = StaticIDHelper.StringToWebsafeID(keyContent);
                        

#line default
#line hidden
            BeginContext(3689, 27, true);
            WriteLiteral("                        <tr");
            EndContext();
            BeginWriteAttribute("id", " id=\"", 3716, "\"", 3736, 2);
            WriteAttributeValue("", 3721, "row", 3721, 3, true);
#line 51 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 3724, currentRow, 3724, 12, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(3737, 1, true);
            WriteLiteral(" ");
            EndContext();
            BeginContext(3740, 117, false);
#line 51 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
Write(Model.DataRowIsHighlighted.Count > i && Model.DataRowIsHighlighted[i] ? "style=background-color:#FFEEB2;" : "");

#line default
#line hidden
            EndContext();
            BeginContext(3858, 3, true);
            WriteLiteral(">\r\n");
            EndContext();
#line 52 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                             foreach (var col in datarow)
                            {
                                if (col.GetType() == typeof(bool))
                                {

#line default
#line hidden
            BeginContext(4169, 40, true);
            WriteLiteral("                                    <td>");
            EndContext();
            BeginContext(4211, 51, false);
#line 55 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                   Write((bool)col ? Strings.LabelTrue : Strings.LabelFalse);

#line default
#line hidden
            EndContext();
            BeginContext(4263, 7, true);
            WriteLiteral("</td>\r\n");
            EndContext();
#line 56 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                }
                                else
                                {

#line default
#line hidden
            BeginContext(4378, 40, true);
            WriteLiteral("                                    <td>");
            EndContext();
            BeginContext(4419, 4, false);
#line 59 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                   Write(col);

#line default
#line hidden
            EndContext();
            BeginContext(4423, 7, true);
            WriteLiteral("</td>\r\n");
            EndContext();
#line 60 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                }
                            }

#line default
#line hidden
            BeginContext(4496, 56, true);
            WriteLiteral("                            <td class=\"sticky_column\">\r\n");
            EndContext();
#line 62 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                 if (Model.TableType == TableTypeEnum.TableWithControls)
                                {

#line default
#line hidden
            BeginContext(4681, 231, true);
            WriteLiteral("                                    <div>\r\n                                        <div class=\"clickable tableAction\" style=\"display:inline-block\" data-toggle=\"popover\" data-placement=\"top\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(4913, 15, false);
#line 64 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                                                             Write(Strings.LinkESL);

#line default
#line hidden
            EndContext();
            BeginContext(4928, 1, true);
            WriteLiteral("\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 4929, "\"", 4969, 3);
            WriteAttributeValue("", 4939, "linkProductModal(\'", 4939, 18, true);
#line 64 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 4957, keyContent[0], 4957, 10, false);

#line default
#line hidden
            WriteAttributeValue("", 4967, "\')", 4967, 2, true);
            EndWriteAttribute();
            BeginContext(4970, 372, true);
            WriteLiteral(@">
                                            <i class=""fas fa-link"" aria-hidden=""true"" />
                                        </div>
                                        |
                                        <div class=""clickable tableAction"" style=""display:inline-block"" data-toggle=""popover"" data-placement=""top"" data-trigger=""hover focus"" data-content=""");
            EndContext();
            BeginContext(5343, 25, false);
#line 71 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                                Write(Strings.LabelEditTableRow);

#line default
#line hidden
            EndContext();
            BeginContext(5368, 1, true);
            WriteLiteral("\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 5369, "\"", 5418, 6);
            WriteAttributeValue("", 5379, "editRow(\'", 5379, 9, true);
#line 71 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 5388, currentRow, 5388, 10, false);

#line default
#line hidden
            WriteAttributeValue("", 5398, "\',", 5398, 2, true);
            WriteAttributeValue(" ", 5400, "\'", 5401, 2, true);
#line 71 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 5402, Model.TableId, 5402, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 5416, "\')", 5416, 2, true);
            EndWriteAttribute();
            BeginContext(5419, 378, true);
            WriteLiteral(@">
                                            <i class=""fas fa-pencil-alt"" aria-hidden=""true"" />
                                        </div>
                                        |
                                        <div class=""clickable tableAction"" style=""display:inline-block"" data-toggle=""popover"" data-placement=""top"" data-trigger=""hover focus"" data-content=""");
            EndContext();
            BeginContext(5798, 27, false);
#line 78 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                                  Write(Strings.LabelDeleteTableRow);

#line default
#line hidden
            EndContext();
            BeginContext(5825, 1, true);
            WriteLiteral("\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 5826, "\"", 5877, 6);
            WriteAttributeValue("", 5836, "deleteRow(\'", 5836, 11, true);
#line 78 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 5847, currentRow, 5847, 10, false);

#line default
#line hidden
            WriteAttributeValue("", 5857, "\',", 5857, 2, true);
            WriteAttributeValue(" ", 5859, "\'", 5860, 2, true);
#line 78 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 5861, Model.TableId, 5861, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 5875, "\')", 5875, 2, true);
            EndWriteAttribute();
            BeginContext(5878, 190, true);
            WriteLiteral(">\r\n                                            <i class=\"fas fa-trash-alt\" aria-hidden=\"true\" />\r\n                                        </div>\r\n                                    </div>\r\n");
            EndContext();
#line 81 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                }
                                else if (Model.TableType == TableTypeEnum.TableWithLinkControls)
                                {

#line default
#line hidden
            BeginContext(6225, 231, true);
            WriteLiteral("                                    <div>\r\n                                        <div class=\"clickable tableAction\" style=\"display:inline-block\" data-toggle=\"popover\" data-placement=\"top\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(6457, 17, false);
#line 83 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                                           Write(Strings.ChangeMAC);

#line default
#line hidden
            EndContext();
            BeginContext(6474, 1, true);
            WriteLiteral("\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 6475, "\"", 6547, 9);
            WriteAttributeValue("", 6485, "changeMACStart(\'", 6485, 16, true);
#line 83 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 6501, datarow[0], 6501, 11, false);

#line default
#line hidden
            WriteAttributeValue("", 6512, "\',", 6512, 2, true);
            WriteAttributeValue(" ", 6514, "\'", 6515, 2, true);
#line 83 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 6516, datarow[2], 6516, 11, false);

#line default
#line hidden
            WriteAttributeValue("", 6527, "\',", 6527, 2, true);
            WriteAttributeValue(" ", 6529, "\'", 6530, 2, true);
#line 83 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 6531, Model.TableId, 6531, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 6545, "\')", 6545, 2, true);
            EndWriteAttribute();
            BeginContext(6548, 374, true);
            WriteLiteral(@">
                                            <i class=""fas fa-indent"" aria-hidden=""true"" />
                                        </div>
                                        |
                                        <div class=""clickable tableAction"" style=""display:inline-block"" data-toggle=""popover"" data-placement=""top"" data-trigger=""hover focus"" data-content=""");
            EndContext();
            BeginContext(6923, 17, false);
#line 90 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                                  Write(Strings.RelinkESL);

#line default
#line hidden
            EndContext();
            BeginContext(6940, 1, true);
            WriteLiteral("\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 6941, "\"", 6975, 3);
            WriteAttributeValue("", 6951, "relinkEsl(\'", 6951, 11, true);
#line 90 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 6962, datarow[2], 6962, 11, false);

#line default
#line hidden
            WriteAttributeValue("", 6973, "\')", 6973, 2, true);
            EndWriteAttribute();
            BeginContext(6976, 372, true);
            WriteLiteral(@">
                                            <i class=""fas fa-link"" aria-hidden=""true"" />
                                        </div>
                                        |
                                        <div class=""clickable tableAction"" style=""display:inline-block"" data-toggle=""popover"" data-placement=""top"" data-trigger=""hover focus"" data-content=""");
            EndContext();
            BeginContext(7349, 17, false);
#line 97 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                                  Write(Strings.UnlinkESL);

#line default
#line hidden
            EndContext();
            BeginContext(7366, 1, true);
            WriteLiteral("\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 7367, "\"", 7430, 6);
            WriteAttributeValue("", 7377, "unlinkEslShowWarning(\'", 7377, 22, true);
#line 97 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 7399, datarow[2], 7399, 11, false);

#line default
#line hidden
            WriteAttributeValue("", 7410, "\',", 7410, 2, true);
            WriteAttributeValue(" ", 7412, "\'", 7413, 2, true);
#line 97 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 7414, Model.TableId, 7414, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 7428, "\')", 7428, 2, true);
            EndWriteAttribute();
            BeginContext(7431, 223, true);
            WriteLiteral(">\r\n                                            <i class=\"fas fa-unlink\" aria-hidden=\"true\" />\r\n                                        </div>\r\n                                    </div>                                    \r\n");
            EndContext();
#line 100 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                }

#line default
#line hidden
            BeginContext(7689, 66, true);
            WriteLiteral("                            </td>\r\n                        </tr>\r\n");
            EndContext();
#line 102 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                    }
                }
                else
                {

#line default
#line hidden
            BeginContext(7838, 53, true);
            WriteLiteral("                    <tr>\r\n                        <td");
            EndContext();
            BeginWriteAttribute("colspan", " colspan=\"", 7891, "\"", 7924, 1);
#line 106 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 7901, Model.Headers.Length, 7901, 23, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(7925, 27, true);
            WriteLiteral(" style=\"text-align:center\">");
            EndContext();
            BeginContext(7953, 22, false);
#line 106 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                     Write(Strings.LabelNoRecords);

#line default
#line hidden
            EndContext();
            BeginContext(7975, 35, true);
            WriteLiteral(".</td>\r\n                    </tr>\r\n");
            EndContext();
#line 108 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                }

#line default
#line hidden
            BeginContext(8029, 16, true);
            WriteLiteral("                ");
            EndContext();
#line 114 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                 if (Model.TableType == TableTypeEnum.TableWithControls)
                {

#line default
#line hidden
            BeginContext(8126, 65, true);
            WriteLiteral("                    <tr id=\"rowAdd\">\r\n                        <td");
            EndContext();
            BeginWriteAttribute("colspan", " colspan=\"", 8191, "\"", 8224, 1);
#line 116 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 8201, Model.Headers.Length, 8201, 23, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(8225, 211, true);
            WriteLiteral(" />\r\n                        <td>\r\n                            <div class=\"clickable tableAction\" style=\"display:inline-block\" data-toggle=\"popover\" data-placement=\"top\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(8437, 24, false);
#line 118 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                            Write(Strings.LabelAddTableRow);

#line default
#line hidden
            EndContext();
            BeginContext(8461, 1, true);
            WriteLiteral("\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 8462, "\"", 8496, 3);
            WriteAttributeValue("", 8472, "addRow(\'", 8472, 8, true);
#line 118 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 8480, Model.TableId, 8480, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 8494, "\')", 8494, 2, true);
            EndWriteAttribute();
            BeginContext(8497, 175, true);
            WriteLiteral(">\r\n                                <i class=\"fas fa-plus\" aria-hidden=\"true\" />\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n");
            EndContext();
#line 121 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                }

#line default
#line hidden
            BeginContext(8691, 38, true);
            WriteLiteral("            </table>\r\n        </div>\r\n");
            EndContext();
#line 123 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
    }

#line default
#line hidden
            BeginContext(8736, 10, true);
            WriteLiteral("</div>\r\n\r\n");
            EndContext();
            BeginContext(8826, 4, true);
            WriteLiteral("<div");
            EndContext();
            BeginWriteAttribute("class", " class=\"", 8830, "\"", 8858, 2);
            WriteAttributeValue("", 8838, "row", 8838, 3, true);
#line 127 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue(" ", 8841, Model.TableType, 8842, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(8859, 94, true);
            WriteLiteral(">\r\n    <div style=\"display: flex; align-content: space-evenly; width: 100%;\">\r\n        <div>\r\n");
            EndContext();
#line 131 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
             if (Model.Datarows != null && Model.Datarows.Count > 0)
            {

#line default
#line hidden
            BeginContext(9055, 184, false);
#line 133 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
           Write(string.Format(Strings.LabelShowingXthroughYofZtotal, Model.CurrentPage * Model.ItemsPerPage + 1, Model.CurrentPage * Model.ItemsPerPage + Model.Datarows.Count, Model.FilteredRecords));

#line default
#line hidden
            EndContext();
#line 133 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                                                                                                                                                                        
                if (Model.FilteredRecords != Model.TotalRecords)
                {

#line default
#line hidden
            BeginContext(9349, 74, false);
#line 137 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
               Write(" " + string.Format(Strings.LabelFilteredFromXRecords, Model.TotalRecords));

#line default
#line hidden
            EndContext();
#line 137 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                 
                }
            }
            else
            {

#line default
#line hidden
            BeginContext(9511, 81, false);
#line 142 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
           Write(string.Format(Strings.LabelShowingXthroughYofZtotal, 0, 0, Model.FilteredRecords));

#line default
#line hidden
            EndContext();
#line 142 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                  
                if (Model.FilteredRecords != Model.TotalRecords)
                {

#line default
#line hidden
            BeginContext(9703, 74, false);
#line 144 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
               Write(" " + string.Format(Strings.LabelFilteredFromXRecords, Model.TotalRecords));

#line default
#line hidden
            EndContext();
#line 144 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                 
                }
            }

#line default
#line hidden
            BeginContext(9814, 161, true);
            WriteLiteral("        </div>\r\n        <div style=\"width: auto; margin-left: auto; display: flex;\">\r\n            <button style=\"margin-left: auto;\" type=\"button\" id=\"firstPage\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 9975, "\"", 10017, 4);
            WriteAttributeValue("", 9985, "requestPage(0,", 9985, 14, true);
            WriteAttributeValue(" ", 9999, "\'", 10000, 2, true);
#line 148 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 10001, Model.TableId, 10001, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 10015, "\')", 10015, 2, true);
            EndWriteAttribute();
            BeginContext(10018, 25, true);
            WriteLiteral(" class=\"btn btn-primary\" ");
            EndContext();
            BeginContext(10045, 40, false);
#line 148 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                   Write(Model.CurrentPage <= 0 ? "disabled" : "");

#line default
#line hidden
            EndContext();
            BeginContext(10086, 118, true);
            WriteLiteral("><i class=\"fas fa-angle-double-left\" aria-hidden=\"true\"></i></button>\r\n            <button type=\"button\" id=\"prevPage\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 10204, "\"", 10269, 6);
            WriteAttributeValue("", 10214, "requestPage(", 10214, 12, true);
#line 149 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 10226, (Model.CurrentPage-1), 10226, 24, false);

#line default
#line hidden
            WriteAttributeValue("", 10250, ",", 10250, 1, true);
            WriteAttributeValue(" ", 10251, "\'", 10252, 2, true);
#line 149 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 10253, Model.TableId, 10253, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 10267, "\')", 10267, 2, true);
            EndWriteAttribute();
            BeginContext(10270, 25, true);
            WriteLiteral(" class=\"btn btn-primary\" ");
            EndContext();
            BeginContext(10297, 40, false);
#line 149 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                       Write(Model.CurrentPage <= 0 ? "disabled" : "");

#line default
#line hidden
            EndContext();
            BeginContext(10338, 130, true);
            WriteLiteral("><i class=\"fas fa-angle-left\" aria-hidden=\"true\"></i></button>\r\n            <input type=\"number\" id=\"pageChooser\" min=\"1\" step=\"1\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 10468, "\"", 10500, 1);
#line 150 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 10476, (Model.CurrentPage+1), 10476, 24, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("onkeydown", " onkeydown=\"", 10501, "\"", 10554, 3);
            WriteAttributeValue("", 10513, "requestPageKeydownEvent(\'", 10513, 25, true);
#line 150 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 10538, Model.TableId, 10538, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 10552, "\')", 10552, 2, true);
            EndWriteAttribute();
            BeginContext(10555, 53, true);
            WriteLiteral(" class=\"input-no-arrows\" style=\"min-width: 70px;\" /> ");
            EndContext();
            BeginContext(10759, 49, true);
            WriteLiteral("\r\n            <button type=\"button\" id=\"nextPage\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 10808, "\"", 10873, 6);
            WriteAttributeValue("", 10818, "requestPage(", 10818, 12, true);
#line 152 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 10830, (Model.CurrentPage+1), 10830, 24, false);

#line default
#line hidden
            WriteAttributeValue("", 10854, ",", 10854, 1, true);
            WriteAttributeValue(" ", 10855, "\'", 10856, 2, true);
#line 152 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 10857, Model.TableId, 10857, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 10871, "\')", 10871, 2, true);
            EndWriteAttribute();
            BeginContext(10874, 25, true);
            WriteLiteral(" class=\"btn btn-primary\" ");
            EndContext();
            BeginContext(10901, 52, false);
#line 152 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                  Write(Model.CurrentPage >= (lastPage - 1) ? "disabled" : "");

#line default
#line hidden
            EndContext();
            BeginContext(10954, 112, true);
            WriteLiteral("><i class=\"fas fa-angle-right\" aria-hidden=\"true\"></i></button>\r\n            <button type=\"button\" id=\"lastPage\"");
            EndContext();
            BeginWriteAttribute("onclick", " onclick=\"", 11066, "\"", 11121, 6);
            WriteAttributeValue("", 11076, "requestPage(", 11076, 12, true);
#line 153 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 11088, (lastPage-1), 11088, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 11102, ",", 11102, 1, true);
            WriteAttributeValue(" ", 11103, "\'", 11104, 2, true);
#line 153 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
WriteAttributeValue("", 11105, Model.TableId, 11105, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 11119, "\')", 11119, 2, true);
            EndWriteAttribute();
            BeginContext(11122, 25, true);
            WriteLiteral(" class=\"btn btn-primary\" ");
            EndContext();
            BeginContext(11149, 52, false);
#line 153 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                                                                                  Write(Model.CurrentPage >= (lastPage - 1) ? "disabled" : "");

#line default
#line hidden
            EndContext();
            BeginContext(11202, 178, true);
            WriteLiteral("><i class=\"fas fa-angle-double-right\" aria-hidden=\"true\"></i></button>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<script>\r\n    $(document).ready(function () {\r\n        resizeTable(\'");
            EndContext();
            BeginContext(11381, 13, false);
#line 159 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                Write(Model.TableId);

#line default
#line hidden
            EndContext();
            BeginContext(11394, 56, true);
            WriteLiteral("\');\r\n        $(\'[data-toggle=\"popover\"]\').popover();\r\n\r\n");
            EndContext();
#line 161 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
         if (Model.Datarows == null)
        {

#line default
#line hidden
            BeginContext(11517, 24, true);
            WriteLiteral("requestPaginatorUpdate(\'");
            EndContext();
            BeginContext(11542, 13, false);
#line 163 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                 Write(Model.TableId);

#line default
#line hidden
            EndContext();
            BeginContext(11555, 3, true);
            WriteLiteral("\');");
            EndContext();
#line 163 "C:\EslWeb\EslCoreWebApplication\Views\Shared\Pagination\_PaginationTableContents.cshtml"
                                                 ;
        }

#line default
#line hidden
            BeginContext(11578, 607, true);
            WriteLiteral(@"    });
</script>

<style>
    .tableAction {
        width: 30px;
        text-align: center;
    }

    /* Chrome, Safari, Edge, Opera disable arrows*/
    input.input-no-arrows::-webkit-outer-spin-button,
    input.input-no-arrows::-webkit-inner-spin-button {
        -webkit-appearance: none;
        margin: 0;
    }


    input[type=number].input-no-arrows {
        -moz-appearance: textfield; /* Firefox disable arrows*/
        width: 4ch; /*All browser set size to 4 chars wide*/
    }

    input {
        border-width: 1px;
        border-style: solid;
    }
</style>
");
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
        public IHtmlHelper<EslCoreWebApplication.Models.PaginationModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
