#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Database__TablePreview), @"mvc.1.0.view", @"/Views/Database/_TablePreview.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Mivanix.EslControl;
    using Ical.Net;
    using Ical.Net.CalendarComponents;
    using Ical.Net.DataTypes;
    using Renci.SshNet;
    using Renci.SshNet.Common;
    using System.Data;
    using Microsoft.AspNetCore.Http.Features;
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"fda70cf41b5e86621a4b4565ded8fa01865e66afbea706b08f2c45db67f9342c", @"/Views/Database/_TablePreview.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Database/_TablePreview.cshtml")]
    #nullable restore
    internal sealed class Views_Database__TablePreview : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mivanix.EslControl.DataObject>
    #nullable disable
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
WriteLiteral("\r\n");
#nullable restore
#line 17 "/Views/Database/_TablePreview.cshtml"
 
    var hasDatabaseKey = Model.CSVInfo == null && (Model.Table?.PrimaryKey?.Length ?? 0) > 0; //The primary key came from the database, not from the column roles panel
    var isCsvPreview = Model.CSVInfo != null;
    var previewColumnCaption = isCsvPreview ? "Column name" : "Column name from the database";
    var previewRowCount = Math.Min(10, Model.Table?.Rows.Count ?? 0);

#line default
#line hidden
#nullable disable
WriteLiteral(@"
<div id=""columnRolesPanel"" class=""column-roles-panel"">
    <div class=""column-roles-header"">
        <h5 class=""column-roles-title"">Column roles</h5>
        <p class=""column-roles-help"">
            Click the <i class=""fas fa-plus"" aria-hidden=""true""></i> in a column header below to assign a role.
");
#nullable restore
#line 26 "/Views/Database/_TablePreview.cshtml"
            if (hasDatabaseKey)
            {

#line default
#line hidden
#nullable disable

WriteLiteral("The primary key was detected in the database.");
#nullable restore
#line 28 "/Views/Database/_TablePreview.cshtml"
            }

#line default
#line hidden
#nullable disable

WriteLiteral(@"        </p>
    </div>

    <div class=""column-roles-grid"">
        <div class=""column-role"" data-role=""Key"" data-required=""");
#nullable restore
#line 33 "/Views/Database/_TablePreview.cshtml"
                                                           Write(hasDatabaseKey ? "false" : "true");

#line default
#line hidden
#nullable disable
WriteLiteral("\">\r\n            <i class=\"Key fas fa-key column-role-icon\" aria-hidden=\"true\"></i>\r\n            <div class=\"column-role-body\">\r\n                <div class=\"column-role-top\">\r\n                    <span class=\"column-role-name\">\r\n                        Primary key\r\n");
#nullable restore
#line 38 "/Views/Database/_TablePreview.cshtml"
                        if (hasDatabaseKey)
                        {

#line default
#line hidden
#nullable disable

WriteLiteral("                            <span class=\"column-role-tag tag-detected\">From database</span>\r\n");
#nullable restore
#line 40 "/Views/Database/_TablePreview.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable

WriteLiteral("                            <span class=\"column-role-tag tag-required\">Required</span>\r\n");
#nullable restore
#line 43 "/Views/Database/_TablePreview.cshtml"
                        }

#line default
#line hidden
#nullable disable

WriteLiteral("                    </span>\r\n                    <span class=\"column-role-value\" data-empty=\"Not selected\">Not selected</span>\r\n                </div>\r\n                <div class=\"column-role-desc\">");
#nullable restore
#line 46 "/Views/Database/_TablePreview.cshtml"
                                         Write(hasDatabaseKey ? "Identifies each row in the table." : "Identifies each row; pick several for a composite key.");

#line default
#line hidden
#nullable disable
WriteLiteral("</div>\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"column-role\" data-role=\"Id\" data-required=\"true\">\r\n            <i class=\"Id zmdi zmdi-n-1-square column-role-icon\" aria-hidden=\"true\"></i>\r\n            <div class=\"column-role-body\">\r\n                <div class=\"column-role-top\">\r\n                    <span class=\"column-role-name\">\r\n                        Unique identifier\r\n                        <span class=\"column-role-tag tag-required\">Required</span>\r\n                    </span>\r\n                    <span class=\"column-role-value\" data-empty=\"Not selected\">Not selected</span>\r\n                </div>\r\n                <div class=\"column-role-desc\">Value that uniquely identifies each record.</div>\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"column-role\" data-role=\"Name\" data-required=\"true\">\r\n            <i class=\"Name zmdi zmdi-comment-text column-role-icon\" aria-hidden=\"true\"></i>\r\n            <div class=\"column-role-body\">\r\n                <div class=\"column-role-top\">\r\n   " +
@"                 <span class=""column-role-name"">
                        Description
                        <span class=""column-role-tag tag-required"">Required</span>
                    </span>
                    <span class=""column-role-value"" data-empty=""Not selected"">Not selected</span>
                </div>
                <div class=""column-role-desc"">Human-readable description.</div>
            </div>
        </div>

        <div class=""column-role"" data-role=""Barcode"">
            <i class=""Barcode fas fa-barcode column-role-icon"" aria-hidden=""true""></i>
            <div class=""column-role-body"">
                <div class=""column-role-top"">
                    <span class=""column-role-name"">
                        Barcode
                        <span class=""column-role-tag tag-optional"">Optional</span>
                    </span>
                    <span class=""column-role-value"" data-empty=""Not selected"">Not selected</span>
                </div>
                <div class" +
"=\"column-role-desc\">Used to link a label by scanning.</div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<div class=\"table-preview-caption\">\r\n    ");
#nullable restore
#line 105 "/Views/Database/_TablePreview.cshtml"
Write(previewRowCount > 0 ? $"Preview of the first {previewRowCount} rows" : "Preview");

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n</div>\r\n\r\n<table class=\"table table-striped compact table-db-preview\" id=\"tablePreview\">\r\n    <thead>\r\n        <tr");
BeginWriteAttribute("class", " class=\"", 4537, "\"", 4636, 2);
WriteAttributeValue("", 4545, "header", 4545, 6, true);
#nullable restore
#line 109 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue(" ", 4551, Model.CSVInfo != null && !Model.CSVInfo.HasHeader.Value ? "NoHeader" : "HasHeader", 4552, 84, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">\r\n");
#nullable restore
#line 110 "/Views/Database/_TablePreview.cshtml"
             if (Model.Table != null)
            {
                foreach (DataColumn c in Model.Table.Columns)
                {

#line default
#line hidden
#nullable disable

WriteLiteral("                    <th");
BeginWriteAttribute("class", " class=\"", 4803, "\"", 4825, 1);
#nullable restore
#line 113 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 4811, c.Ordinal, 4811, 14, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">\r\n                        <div class=\"edit\">\r\n");
#nullable restore
#line 115 "/Views/Database/_TablePreview.cshtml"
                            if (Model.Table.PrimaryKey.Select(p => p.ColumnName).Contains(c.ColumnName))
                            {
                                if (isCsvPreview)
                                {

#line default
#line hidden
#nullable disable

WriteLiteral("                                    <input class=\"column-name-input\"");
BeginWriteAttribute("title", " title=\"", 5177, "\"", 5201, 1);
#nullable restore
#line 118 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 5185, previewColumnCaption, 5185, 16, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
BeginWriteAttribute("placeholder", " placeholder=\"", 5202, "\"", 5227, 2);
#nullable restore
#line 118 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 5216, c, 5216, 8, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 5224, "...", 5224, 3, true);
EndWriteAttribute();
BeginWriteAttribute("value", " value=\"", 5228, "\"", 5303, 1);
#nullable restore
#line 118 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 5236, Model.CSVInfo?.HasHeader ?? true ? c.ColumnName : "", 5236, 67, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" />\r\n");
#nullable restore
#line 119 "/Views/Database/_TablePreview.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable

WriteLiteral("                                    <p class=\"column-name-static\"");
BeginWriteAttribute("title", " title=\"", 5482, "\"", 5506, 1);
#nullable restore
#line 121 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 5490, previewColumnCaption, 5490, 16, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">");
#nullable restore
#line 121 "/Views/Database/_TablePreview.cshtml"
                                                                                  Write(c);

#line default
#line hidden
#nullable disable
WriteLiteral("</p>\r\n");
#nullable restore
#line 122 "/Views/Database/_TablePreview.cshtml"
                                }
                                if (hasDatabaseKey)
                                {

#line default
#line hidden
#nullable disable

WriteLiteral(@"                                    <i class=""Key fas fa-key"" title=""Primary key: unique row identity""></i>
");
#nullable restore
#line 125 "/Views/Database/_TablePreview.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable

WriteLiteral(@"                                    <i class=""Key fas fa-key"" title=""Primary key: unique row identity"" onclick=""RemoveIcon($(this));""></i>
");
#nullable restore
#line 128 "/Views/Database/_TablePreview.cshtml"
                                }
                            }
                            else
                            {
                                if (isCsvPreview)
                                {

#line default
#line hidden
#nullable disable

WriteLiteral("                                    <input class=\"column-name-input\"");
BeginWriteAttribute("title", " title=\"", 6308, "\"", 6332, 1);
#nullable restore
#line 133 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 6316, previewColumnCaption, 6316, 16, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
BeginWriteAttribute("placeholder", " placeholder=\"", 6333, "\"", 6358, 2);
#nullable restore
#line 133 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 6347, c, 6347, 8, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 6355, "...", 6355, 3, true);
EndWriteAttribute();
BeginWriteAttribute("value", " value=\"", 6359, "\"", 6434, 1);
#nullable restore
#line 133 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 6367, Model.CSVInfo?.HasHeader ?? true ? c.ColumnName : "", 6367, 67, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" />\r\n");
#nullable restore
#line 134 "/Views/Database/_TablePreview.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable

WriteLiteral("                                    <p class=\"column-name-static\"");
BeginWriteAttribute("title", " title=\"", 6613, "\"", 6637, 1);
#nullable restore
#line 136 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 6621, previewColumnCaption, 6621, 16, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">");
#nullable restore
#line 136 "/Views/Database/_TablePreview.cshtml"
                                                                                  Write(c);

#line default
#line hidden
#nullable disable
WriteLiteral("</p>\r\n");
#nullable restore
#line 137 "/Views/Database/_TablePreview.cshtml"
                                }
                                if (!hasDatabaseKey)
                                {

#line default
#line hidden
#nullable disable

WriteLiteral(@"                                    <i class=""Key fas fa-key"" title=""Primary key: unique row identity"" style=""display: none"" onclick=""RemoveIcon($(this));""></i>
");
#nullable restore
#line 140 "/Views/Database/_TablePreview.cshtml"
                                }
                            }

#line default
#line hidden
#nullable disable

WriteLiteral(@"                            <i class=""Id zmdi zmdi-n-1-square"" title=""Unique identifier: value that identifies the record"" style=""display: none;"" onclick=""RemoveIcon($(this));""></i>
                            <i class=""Barcode fas fa-barcode"" title=""Barcode: product barcode used for quick linking"" style=""display: none;"" onclick=""RemoveIcon($(this));""></i>
                            <i class=""Name zmdi zmdi-comment-text"" title=""Description: human-readable description"" style=""display: none;"" onclick=""RemoveIcon($(this));""></i>
                            <i class=""fas fa-plus"" title=""Assign a column role"" onclick=""showHeaderOptions($(this))""></i>
                        </div>
                        <div class=""default"">
                            <p style=""display: inline-block"">");
#nullable restore
#line 145 "/Views/Database/_TablePreview.cshtml"
                                                        Write(c);

#line default
#line hidden
#nullable disable
WriteLiteral("</p>\r\n                            <i class=\"Key fas fa-key\" title=\"Primary key: unique row identity\"");
BeginWriteAttribute("style", " style=\"", 7923, "\"", 8044, 2);
WriteAttributeValue("", 7931, "display:", 7931, 8, true);
#nullable restore
#line 146 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue(" ", 7939, Model.Table.PrimaryKey.Select(p => p.ColumnName).Contains(c.ColumnName) ? "inline-block" : "none", 7940, 104, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(@"></i>
                            <i class=""Id zmdi zmdi-n-1-square"" title=""Unique identifier: value that identifies the record"" style=""display: none;""></i>
                            <i class=""Barcode fas fa-barcode"" title=""Barcode: product barcode used for quick linking"" style=""display: none;""></i>
                            <i class=""Name zmdi zmdi-comment-text"" title=""Description: human-readable description"" style=""display: none;""></i>
                        </div>
                    </th>
");
#nullable restore
#line 150 "/Views/Database/_TablePreview.cshtml"
                }
            }

#line default
#line hidden
#nullable disable

WriteLiteral(@"        </tr>
        <tr class=""selector"">
");
#nullable restore
#line 153 "/Views/Database/_TablePreview.cshtml"
             if (Model.Table != null)
            {
                foreach (DataColumn c in Model.Table.Columns)
                {

#line default
#line hidden
#nullable disable

WriteLiteral("                    <th");
BeginWriteAttribute("class", " class=\"", 8797, "\"", 8819, 1);
#nullable restore
#line 156 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 8805, c.Ordinal, 8805, 14, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" style=\"padding: 0px\">\r\n                        <div");
BeginWriteAttribute("class", " class=\"", 8872, "\"", 8947, 2);
WriteAttributeValue("", 8880, "HeaderOptions", 8880, 13, true);
#nullable restore
#line 157 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue(" ", 8893, hasDatabaseKey ? "database-key" : "", 8894, 53, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">\r\n");
#nullable restore
#line 158 "/Views/Database/_TablePreview.cshtml"
                            if (!hasDatabaseKey)
                            {

#line default
#line hidden
#nullable disable

WriteLiteral(@"                                <div class=""HeaderOption"" onclick=""AddKey($(this))"">
                                    <div style=""display: inline-block"">
                                        Primary key
                                    </div>
                                    <div style=""display: inline-block; width: 16px; text-align: center;"">
                                        <i class=""Key fas fa-key""></i>
                                    </div>
                                </div>
");
#nullable restore
#line 168 "/Views/Database/_TablePreview.cshtml"
                            }

#line default
#line hidden
#nullable disable

WriteLiteral(@"                            <div class=""HeaderOption"" onclick=""AddId($(this))"">
                                <div style=""display: inline-block"">
                                    Unique identifier
                                </div>
                                <div style=""display: inline-block; width: 16px; text-align: center;"">
                                    <i class=""Id zmdi zmdi-n-1-square"" style=""color: #ff5e00""></i>
                                </div>
                            </div>
                            <div class=""HeaderOption"" onclick=""AddName($(this))"">
                                <div style=""display: inline-block"">
                                    Description
                                </div>
                                <div style=""display: inline-block; width: 16px; text-align: center;"">
                                    <i class=""Name zmdi zmdi-comment-text"" style=""color: green""></i>
                                </div>
              ");
WriteLiteral(@"              </div>
                            <div class=""HeaderOption"" onclick=""AddBarcode($(this))"">
                                <div style=""display: inline-block"">
                                    Barcode (optional)
                                </div>
                                <div style=""display: inline-block; width: 16px; text-align: center;"">
                                    <i class=""Barcode fas fa-barcode""></i>
                                </div>
                            </div>
                        </div>
                    </th>
");
#nullable restore
#line 188 "/Views/Database/_TablePreview.cshtml"
                }
            }

#line default
#line hidden
#nullable disable

WriteLiteral(@"        </tr>
    </thead>
    <tbody>
");
#nullable restore
#line 191 "/Views/Database/_TablePreview.cshtml"
         for (int i = 0; i < Math.Min(10, Model.Table?.Rows.Count ?? 0); i++)
        {

#line default
#line hidden
#nullable disable

WriteLiteral("            <tr>\r\n");
#nullable restore
#line 193 "/Views/Database/_TablePreview.cshtml"
                 foreach (object item in Model.Table.Rows[i].ItemArray)
                {

#line default
#line hidden
#nullable disable

WriteLiteral("                    <td>");
#nullable restore
#line 195 "/Views/Database/_TablePreview.cshtml"
                   Write(item);

#line default
#line hidden
#nullable disable
WriteLiteral("</td>\r\n");
#nullable restore
#line 196 "/Views/Database/_TablePreview.cshtml"
                }

#line default
#line hidden
#nullable disable

WriteLiteral("            </tr>\r\n");
#nullable restore
#line 198 "/Views/Database/_TablePreview.cshtml"
        }

#line default
#line hidden
#nullable disable

WriteLiteral("    </tbody>\r\n</table>\r\n");
#nullable restore
#line 200 "/Views/Database/_TablePreview.cshtml"
 if (Model.CSVInfo != null && Model.IsNewSource)
{
    if ((Model.Table?.PrimaryKey.Length ?? 0) != 0 && Model.CSVInfo.HasHeader.Value)
    {

#line default
#line hidden
#nullable disable

WriteLiteral("        <p>Does everything look correct? Then continue. Column names can be corrected in the header cells above.</p>\r\n");
#nullable restore
#line 204 "/Views/Database/_TablePreview.cshtml"
    }
    else if (!Model.CSVInfo.HasHeader.Value)
    {

#line default
#line hidden
#nullable disable

WriteLiteral(@"            <p>
                No header detected, It is recommended to fill in your header names.
                <button id=""firstRowAsHeader"" class=""btn btn-primary""");
BeginWriteAttribute("onclick", " onclick=\"", 11968, "\"", 12074, 6);
WriteAttributeValue("", 11978, "ForceFirstRowAsHeader(\'", 11978, 23, true);
#nullable restore
#line 207 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 12001, System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Model.CSVInfo.FileName), 12001, 47, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 12048, "\',", 12048, 2, true);
WriteAttributeValue(" ", 12050, "\'", 12051, 2, true);
#nullable restore
#line 207 "/Views/Database/_TablePreview.cshtml"
WriteAttributeValue("", 12052, Model.IsNewSource, 12052, 20, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 12072, "\')", 12072, 2, true);
EndWriteAttribute();
WriteLiteral(">Use first row as header</button>\r\n            </p>\r\n");
#nullable restore
#line 209 "/Views/Database/_TablePreview.cshtml"
    }
#line default
#line hidden
#nullable disable

WriteLiteral(@"    <p id=""columnDefinitionValidation"" class=""text-danger"" aria-live=""polite""></p>
    <button id=""prev"" class=""btn btn-primary"" onclick=""goto()"">&lt; Previous</button>
    <button id=""submitCSV"" class=""btn btn-primary"" onclick=""SubmitNewCSVTable(event);"">Next ></button>
");
#nullable restore
#line 212 "/Views/Database/_TablePreview.cshtml"
}
else
{

#line default
#line hidden
#nullable disable

WriteLiteral(@"    <p id=""columnDefinitionValidation"" class=""text-danger"" aria-live=""polite""></p>
    <button id=""prev"" class=""btn btn-primary"" onclick=""goto()"">&lt; Previous</button>
    <button id=""submitSQL"" class=""btn btn-primary"" onclick=""SubmitTable(event)"">Next ></button>
");
#nullable restore
#line 217 "/Views/Database/_TablePreview.cshtml"
}

#line default
#line hidden
#nullable disable

WriteLiteral(@"
<script>
    $(""#tableDiv"").removeClass(""default"").addClass(""edit""); //the roles are always assigned in place, there is no edit/apply cycle
    if (typeof stepHistory !== ""undefined"" && stepHistory.length === 0) {
        //Nothing to go back to: the preview was rendered into the step we are already on, as happens after a CSV
        //upload. Only flows that actually arrived here from another step get a Previous button.
        $(""#prev"").hide();
    }
    applyRememberedColumnRoles();
    updateConfirmButton(false);

    function columnNameOf(th) {
        var $th = $(th);
        if ($(""#tableDiv"").hasClass(""edit"")) {
            var $input = $("".edit input"", $th);
            if ($input.length > 0) {
                var typed = ($input.val() || """").trim();
                return typed !== """" ? typed : ($input[0].placeholder || """").replace(""..."", """");
            }
        }
        return $("".default p"", $th).text().trim();
    }

    //Keeps the ""Column roles"" panel in sync with the icons in the table header
    function refreshColumnRoles() {
        if ($(""#columnRolesPanel"").length ===");
WriteLiteral(@" 0)
            return;

        $(""#columnRolesPanel .column-role"").each(function () {
            var role = $(this).attr(""data-role"");
            var names = $(""#tablePreview tr.header ."" + role + "":visible"").map(function () {
                return columnNameOf($(this).closest(""th""));
            }).get().filter(function (name) { return name !== """"; });

            var value = $("".column-role-value"", this);
            if (names.length > 0) {
                $(this).addClass(""is-set"").removeClass(""is-missing"");
                value.empty()
                    .append($('<i class=""fas fa-check"" aria-hidden=""true""></i>'))
                    .append(document.createTextNode(names.join("", "")));
            } else {
                $(this).removeClass(""is-set"");
                value.text(value.attr(""data-empty""));
            }
        });
    }

    //Called when ""Apply column roles"" is clicked while a required role is still missing
    function highlightMissingColumnRoles() {
        var missing = $('#c");
WriteLiteral(@"olumnRolesPanel .column-role[data-required=""true""]').not("".is-set"");
        if (missing.length === 0)
            return;

        missing.addClass(""is-missing"");

        var panel = document.getElementById(""columnRolesPanel"");
        if (panel && panel.scrollIntoView)
            panel.scrollIntoView({ behavior: ""smooth"", block: ""nearest"" });
    }

    //The columns of the table as it is on screen. Used to decide whether remembered roles still belong to it.
    function columnSignature() {
        return $(""#tablePreview tr.header th"").map(function () {
            return columnNameOf($(this));
        }).get().join(""\u0001"");
    }

    function rememberColumnRoles() {
        if (typeof columnRoleMemory === ""undefined"" || $(""#tablePreview"").length === 0)
            return;

        var memory = { signature: columnSignature(), Key: [], Id: null, Name: null, Barcode: null };
        $.each([""Key"", ""Id"", ""Name"", ""Barcode""], function (index, role) {
            $(""#tablePreview tr.header ."" + role + "":visible"").each(function () {
  ");
WriteLiteral(@"              var name = columnNameOf($(this).closest(""th""));
                if (role === ""Key"") {
                    memory.Key.push(name);
                } else {
                    memory[role] = name;
                }
            });
        });
        columnRoleMemory = memory;
    }

    function applyRememberedColumnRoles() {
        if (typeof columnRoleMemory === ""undefined"" || columnRoleMemory === null)
            return;
        if (columnRoleMemory.signature !== columnSignature())
            return; //a different table, or renamed columns: the remembered roles do not belong to it

        $(""#tablePreview tr.header th"").each(function () {
            var th = $(this);
            var name = columnNameOf(th);
            if ($.inArray(name, columnRoleMemory.Key) >= 0) {
                $("".edit .Key"", th).show();
            }
            if (columnRoleMemory.Id === name) {
                $("".edit .Id"", th).show();
            }
            if (columnRoleMemory.Name === name) {
                $(""." +
"edit .Name\", th).show();\r\n            }\r\n            if (columnRoleMemory.Barcode === name) {\r\n                $(\".edit .Barcode\", th).show();\r\n            }\r\n        });\r\n    }\r\n\r\n    function onColumnRolesChanged() {\r\n        rememberColumnRoles();\r\n        if (typeof updateConfirmButton === \"function\")\r\n            updateConfirmButton($(\"#columnDefinitionValidation\").text() !== \"\"); //also refreshes the panel; keeps the validation message visible only if it already was\r\n        else\r\n            refreshColumnRoles();\r\n    }\r\n\r\n    $(document)\r\n        .off(\"input.columnRoles\")\r\n        .on(\"input.columnRoles\", \"#tablePreview tr.header input\", function () {\r\n            refreshColumnRoles();\r\n            rememberColumnRoles(); //a renamed column keeps its role, so remember it under the new name\r\n        });\r\n\r\n    function showHeaderOptions(caller) {\r\n        var matched = $(\".selector .\" + caller.closest(\"th\")[0].className + \" .Head" +
"erOptions\");\r\n        $(\".selector .HeaderOptions\").not(matched).css(\"display\", \"none\");\r\n        matched.toggle();\r\n    }\r\n\r\n    $(document)\r\n        .off(\"click.columnDefinitionMenu\")\r\n        .on(\"click.columnDefinitionMenu\", function (event) {\r\n            if ($(event.target).closest(\".HeaderOptions, #tablePreview .fa-plus\").length === 0)\r\n                $(\".selector .HeaderOptions\").css(\"display\", \"none\");\r\n        });\r\n\r\n    function AddKey(caller) {\r\n        $(\".header .\" + caller.closest(\"th\")[0].className + \" .edit .Key\").show();\r\n        $(\".selector .HeaderOptions\").css(\"display\", \"none\");\r\n        onColumnRolesChanged();\r\n    }\r\n\r\n    function AddId(caller) {\r\n        RemoveIcon($(\".header .Id:visible\"));\r\n        $(\".header .\" + caller.closest(\"th\")[0].className + \" .edit .Id\").show();\r\n        $(\".selector .HeaderOptions\").css(\"display\", \"none\");\r\n        onColumnRolesChanged();\r\n    }\r\n\r\n    function AddName(caller) {\r\n        RemoveIcon($(\".he" +
"ader .Name:visible\"));\r\n        $(\".header .\" + caller.closest(\"th\")[0].className + \" .edit .Name\").show();\r\n        $(\".selector .HeaderOptions\").css(\"display\", \"none\");\r\n        onColumnRolesChanged();\r\n    }\r\n\r\n    function AddBarcode(caller) {\r\n        RemoveIcon($(\".header .Barcode:visible\"));\r\n        $(\".header .\" + caller.closest(\"th\")[0].className + \" .edit .Barcode\").show();\r\n        $(\".selector .HeaderOptions\").css(\"display\", \"none\");\r\n        onColumnRolesChanged();\r\n    }\r\n\r\n    function RemoveIcon(caller) {\r\n        caller.hide();\r\n        onColumnRolesChanged();\r\n    }\r\n</script>\r\n\r\n<style>\r\n    .selector .HeaderOptions {\r\n        display: none;\r\n        position: relative;\r\n        background-color: white;\r\n        border: 1px solid grey;\r\n        margin-bottom: -110px;\r\n        margin-top: 6px;\r\n        float: right;\r\n        margin-right: 10px;\r\n        width: 200px;\r\n        text-align: right;\r\n    }\r\n\r\n    .selector .HeaderOptions.database-key " +
@"{
        margin-bottom: -85px;
    }

    .selector .HeaderOption {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 10px;
        padding: 3px;
        padding-right: 6px;
        border-bottom: 1px solid grey;
        white-space: nowrap;
    }

    .selector .HeaderOption > div:last-child {
        flex: 0 0 16px;
    }

        .selector .HeaderOption:hover {
            background-color: #3390ff;
            color: white;
            cursor: default;
        }

    .table-db-preview {
        margin-bottom: 14px;
        display: block;
        line-height: 1;
        min-height: 180px; /* Leave room for the column-role menu even with few preview rows. */
        max-height: 70vh;
        overflow-y: auto;
        overflow-x: auto;
    }

        .table-db-preview td {
            white-space: pre; /* ensures that DB records are not shown on mult");
WriteLiteral(@"iple lines, unless the original record has lines. WYSIWYG */
        }

        .table-db-preview .header th {
            border: 1px solid grey;
            min-width: 5ch;
            padding: 2px;
            white-space: nowrap;
            font-family: Gotham, Arial; /*Same header typography as the paginator tables: the real Gotham Medium face in Mivanix blue*/
            font-weight: 500;
            color: #003d66;
        }

        .table-db-preview tbody td {
            font-variant-numeric: tabular-nums; /*Digits share one width, so numbers in a column line up*/
        }

        #tableDiv.edit .table-db-preview .header th > .edit {
            display: flex;
            align-items: center;
            gap: 3px;
            min-width: max-content;
        }

        #tableDiv.edit .table-db-preview .header th > .edit input {
            flex: 1 0 10ch;
            min-width: 10ch;
            width: auto;
        }

        #tableDiv.edit .table-db-preview .header th > .edit .column-name-static {
            flex: 1 1 auto;
            min-width: max-content;
        }

        #ta");
WriteLiteral(@"bleDiv.edit .table-db-preview .header th > .edit i {
            flex: 0 0 16px;
            margin-right: 0;
            text-align: center;
        }

        .table-db-preview tbody td {
            border: 1px solid grey;
            min-width: 1ch;
            padding: 2px 4px;
        }

    /* ---- Column roles panel ---- */
    .column-roles-panel {
        margin: 0 0 16px;
        padding: 10px 12px 12px;
        background-color: #f8f9fa;
        border: 1px solid #dee2e6;
    }

    .column-roles-header {
        display: flex;
        flex-wrap: wrap;
        align-items: baseline;
        gap: 2px 10px;
        margin-bottom: 8px;
    }

    .column-roles-help {
        color: #555;
    }

    .column-roles-help .fa-plus {
        color: #003d66;
        margin-right: 0;
        width: auto;
    }

    #tableDiv.default .column-roles-help {
        display: none;
    }

    .column-roles-grid {
        display: grid;
");
WriteLiteral(@"        grid-template-columns: repeat(auto-fit, minmax(320px, 1fr));
        gap: 8px;
    }

    .column-role {
        display: flex;
        gap: 8px;
        padding: 5px 8px;
        background-color: #fff;
        border: 1px solid #dee2e6;
        border-left-width: 4px;
        line-height: 1.35;
    }

    .column-role.is-missing {
        border-color: #b02a37;
        box-shadow: 0 0 0 2px rgba(176, 42, 55, .2);
        animation: columnRoleAttention .4s ease-in-out 2;
    }

    @keyframes columnRoleAttention {
        50% {
            background-color: #fdf1f2;
        }
    }

    .column-role-top {
        display: flex;
        align-items: baseline;
        justify-content: space-between;
        gap: 10px;
    }

    .column-role[data-role=""Key""] {
        border-left-color: blue;
    }

    .column-role[data-role=""Id""] {
        border-left-color: #ff5e00;
    }

    .column-role[data-role=""Name""] {
        border-left-color: green;
    }

    .column-role[data-ro");
WriteLiteral(@"le=""Barcode""] {
        border-left-color: #008bc7;
    }

    .column-role-icon {
        flex: 0 0 16px;
        margin-right: 0;
        text-align: center;
        line-height: 1.6;
    }

    .column-role-body {
        flex: 1 1 auto;
        min-width: 0;
    }

    .column-role-name {
        font-weight: 600;
        color: #003d66;
    }

    .column-role-tag {
        display: inline-block;
        margin-left: 4px;
        padding: 0 6px;
        font-size: .75rem;
        font-weight: normal;
        line-height: 1.5;
        border: 1px solid transparent;
        vertical-align: 1px;
        white-space: nowrap;
    }

    .column-role-tag.tag-required {
        color: #b02a37;
        border-color: #b02a37;
    }

    .column-role-tag.tag-optional,
    .column-role-tag.tag-detected {
        color: #555;
        border-color: #adb5bd;
    }

    .column-role-desc {
        color: #555;
        font-size: .875rem;
    }

    .column-role-value {
        flex: 0 1 auto");
WriteLiteral(@";
        text-align: right;
        color: #b02a37;
        overflow-wrap: anywhere;
    }

    .column-role[data-role=""Barcode""]:not(.is-set) .column-role-value {
        color: #6c757d;
    }

    .column-role.is-set .column-role-value {
        color: #212529;
        font-weight: 600;
    }

    .column-role-value .fa-check {
        margin-right: 5px;
        color: #1b9e77;
    }

    /* ---- Preview table ---- */
    .table-preview-caption {
        margin-bottom: 4px;
        font-weight: 600;
        color: #003d66;
    }

    .column-name-static {
        display: inline-block;
        white-space: nowrap;
    }

    #columnDefinitionValidation {
        margin: 10px 0 4px;
    }

    #columnDefinitionValidation:empty {
        display: none;
    }
</style>
");
        }
        #pragma warning restore 1998
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Mivanix.EslControl.DataObject> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
