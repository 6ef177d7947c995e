/*
 * Renders one role's permission settings as a collapsible tree inside a POST form. The model maps
 * permission keys to PermObj entries, and those entries are grouped by their Group value into
 * fixed sections: ViewEdit, ESL, Base station, Account, ImportExport, an optional System section,
 * and Notification. Each permission gets a checkbox bound to Model[key].On, and a hover popover
 * when its Description is non-empty. ViewEdit and Account are tables with one row per SubGroup and
 * one checkbox column per entry; the other sections are flat lists. The Save button sits inside
 * the form, while Cancel, Remove role and a script that cascades checkbox checks to the left in a
 * table row come after it.
 */
#pragma warning disable 1591

namespace AspNetCore
{
    #line hidden
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 1 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
    using System.Threading.Tasks;

    #line default
    #line hidden
    #line 2 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
    using Mivanix.EslControl;

    #line default
    #line hidden
    using Mivanix.EslControl.Languages;
    /// <summary>
    /// Ties the page class to the view file at this path by a SHA1 checksum, which the Razor
    /// hosting layer can compare against the current source.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"bbb2e15b7f90f6e53a96c3adde0fa32b9efac745", @"/Views/Account/_PermissionsPartial.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Account__PermissionsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Dictionary<string, PermObj>>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page into the response strictly in call order, so moving a Write or
        /// WriteLiteral moves its markup in the output. Each BeginContext(position, length,
        /// isLiteral) and EndContext pair marks one span, with true for fixed text and false for a
        /// written expression. The pairs must stay balanced around their writes.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            BeginContext(102, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 5 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
            
              // Groups the entries by PermObj.Group. The query is deferred, so each section's
              // Where below enumerates the dictionary again. Keys are matched case-sensitively
              // against fixed strings, so an entry whose Group is none of the section names is
              // never rendered and gets no input.
              var grouping = Model.GroupBy(p => p.Value.Group); 
            
            #line default
            #line hidden
            // The anonymous object becomes the form's class and style attributes. Disposal at the
            // end of the using block closes the form. Only inputs written before that point, which
            // ends at the Save button, belong to the POST to SetPermissions on Account.
            using (Html.BeginForm("SetPermissions", "Account", FormMethod.Post, new { @class = "form", style = "display:inline" }))
            {
            BeginContext(655, 382, true);
            // Opens the outer tree item for the view/edit section. The checkbox in the header has
            // no name attribute, so the browser never submits it with the form.
            WriteLiteral("    <li class=\"treeview-list\">\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
            EndContext();
            BeginContext(1038, 18, false);
#line 35 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
               // Write HTML-encodes the localized section title before sending it.
               Write(Strings.ViewOrEdit);

            #line default
            #line hidden
            EndContext();
            BeginContext(1056, 352, true);
            // The section body starts hidden with display:none. Its table has an empty label
            // column followed by View and Edit header columns, so the checkboxes of each row must
            // come in that order.
            WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n                <table style=\"border-collapse: separate; border-spacing: 10px 0px\">\r\n                    <thead>\r\n                        <tr>\r\n                            <th></th>\r\n                            <th>");
            EndContext();
            BeginContext(1409, 12, false);
#line 45 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                               Write(Strings.View);

            #line default
            #line hidden
            EndContext();
            BeginContext(1421, 39, true);
            WriteLiteral("</th>\r\n                            <th>");
            EndContext();
            BeginContext(1461, 12, false);
#line 46 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                               Write(Strings.Edit);

            #line default
            #line hidden
            EndContext();
            BeginContext(1473, 68, true);
            WriteLiteral("</th>\r\n                        </tr>\r\n                    </thead>\r\n");
            EndContext();
#line 48 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                         // Takes the ViewEdit entries, regroups them by SubGroup and keeps the
                         // first PermObj of each group as the row's representative. For example,
                         // two entries with SubGroup "Labels" give a single "Labels" row. Here
                         // perm is a PermObj, not a key/value pair, so its key is not available.
                         foreach (var perm in grouping.Where(p => p.Key == "ViewEdit").SelectMany(p => p).GroupBy(p => p.Value.SubGroup).Select(k => k.First().Value))
                        {

#line default
#line hidden
            BeginContext(1727, 90, true);
            WriteLiteral("                        <tr>\r\n                            <td style=\"white-space: nowrap\">");
            EndContext();
            BeginContext(1818, 13, false);
#line 52 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                           // The SubGroup text fills the first cell of the row,
                                                           // so it shares td position 1 with the Account
                                                           // table's labels.
                                                           Write(perm.SubGroup);

#line default
#line hidden
            EndContext();
            BeginContext(1831, 7, true);
            WriteLiteral("</td>\r\n");
            EndContext();
#line 53 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                 // Scans the whole dictionary again for entries with the same
                                 // Group and SubGroup and yields their keys in the order the
                                 // dictionary enumerates them. That order decides the columns:
                                 // with two matches, the first lands under View and the second
                                 // under Edit. A third match would add a cell with no header.
                                 foreach (var item in Model.Where(p => p.Value.Group == perm.Group && p.Value.SubGroup == perm.SubGroup).Select(p => p.Key))
                                {

#line default
#line hidden
            BeginContext(2032, 74, true);
            WriteLiteral("                                <td>\r\n                                    ");
            EndContext();
            BeginContext(2107, 43, false);
#line 55 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                   // CheckBoxFor writes a checkbox together with a hidden false
                                   // value, so an unchecked box still posts a value for that key.
                                   // The input name is derived from this expression, so changing
                                   // its shape changes the names that are posted.
                                   Write(Html.CheckBoxFor(m => Model[item].On));

#line default
#line hidden
            EndContext();
            BeginContext(2150, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 56 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                         // The popover icon is written only when Description is
                                         // neither null nor empty. Otherwise the cell holds only
                                         // the checkbox.
                                         if (!string.IsNullOrEmpty(Model[item].Description))
                                        {

#line default
#line hidden
            BeginContext(2287, 193, true);
            // The description goes into the data-content attribute of an icon that shows it on
            // hover or focus. tabindex lets a keyboard user focus the icon to open it.
            WriteLiteral("                                        <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(2481, 29, false);
#line 57 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                                                                                                                                             // Write HTML-encodes the description, so a quote
                                                                                                                                                                             // inside it is escaped and cannot end the
                                                                                                                                                                             // data-content attribute early.
                                                                                                                                                                             Write(Model[item].Description);

#line default
#line hidden
            EndContext();
            BeginContext(2510, 29, true);
            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
            EndContext();
#line 58 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                        }

#line default
#line hidden
            BeginContext(2578, 39, true);
            // Closes the cell for one checkbox. The cell count per row comes only from the inner
            // loop above.
            WriteLiteral("                                </td>\r\n");
            EndContext();
#line 60 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                }

#line default
#line hidden
            BeginContext(2648, 31, true);
            WriteLiteral("                        </tr>\r\n");
            EndContext();
#line 62 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                        }

#line default
#line hidden
            BeginContext(2704, 550, true);
            // Closes the view/edit table and opens the ESL section. The ESL title is fixed text
            // and, unlike the other section titles, is not localized.
            WriteLiteral("                </table>\r\n            </li>\r\n        </ul>\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ESL\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
            EndContext();
#line 83 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                     // Iterates the ESL entries as key/value pairs in dictionary order, one div
                     // per permission, with no SubGroup rows.
                     foreach (var perm in grouping.Where(p => p.Key == "ESL").SelectMany(p => p))
                    {

#line default
#line hidden
            BeginContext(3367, 81, true);
            WriteLiteral("                    <div class=\"treeview-item-content\">\r\n                        ");
            EndContext();
            BeginContext(3449, 41, false);
#line 85 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                       // perm.Key is the dictionary key itself, so the checkbox binds to exactly
                       // this entry's On flag.
                       Write(Html.CheckBoxFor(m => Model[perm.Key].On));

#line default
#line hidden
            EndContext();
            BeginContext(3490, 26, true);
            WriteLiteral("\r\n                        ");
            EndContext();
            BeginContext(3517, 15, false);
#line 86 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                       // The entry's Name is HTML-encoded and placed right after its checkbox.
                       Write(perm.Value.Name);

#line default
#line hidden
            EndContext();
            BeginContext(3532, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 87 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                             // The same popover rule as in the table: the icon appears only for a
                             // non-empty description.
                             if (!string.IsNullOrEmpty(perm.Value.Description))
                            {

#line default
#line hidden
            BeginContext(3638, 181, true);
            WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(3820, 22, false);
#line 88 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                                                                                                                                         Write(perm.Value.Description);

#line default
#line hidden
            EndContext();
            BeginContext(3842, 29, true);
            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
            EndContext();
#line 89 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                            }

#line default
#line hidden
            BeginContext(3898, 28, true);
            WriteLiteral("                    </div>\r\n");
            EndContext();
#line 91 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                    }

#line default
#line hidden
            BeginContext(3945, 386, true);
            // Closes the ESL list and opens the base station section with the same collapsed
            // header layout.
            WriteLiteral("            </li>\r\n        </ul>\r\n\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
            EndContext();
            BeginContext(4332, 27, false);
#line 103 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
               Write(Strings.TabPageBaseStations);

#line default
#line hidden
            EndContext();
            BeginContext(4359, 137, true);
            WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
            EndContext();
#line 107 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                     // The group key "Base station" contains a space, and must match the Group
                     // value exactly. The divs in this section have no treeview-item-content
                     // class.
                     foreach (var perm in grouping.Where(p => p.Key == "Base station").SelectMany(p => p))
                    {

#line default
#line hidden
            BeginContext(4618, 51, true);
            WriteLiteral("                    <div>\r\n                        ");
            EndContext();
            BeginContext(4670, 41, false);
#line 109 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                       // Binds this base station permission's On flag by key, as in the other flat
                       // sections.
                       Write(Html.CheckBoxFor(m => Model[perm.Key].On));

#line default
#line hidden
            EndContext();
            BeginContext(4711, 26, true);
            WriteLiteral("\r\n                        ");
            EndContext();
            BeginContext(4738, 15, false);
#line 110 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                       Write(perm.Value.Name);

#line default
#line hidden
            EndContext();
            BeginContext(4753, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 111 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                             if (!string.IsNullOrEmpty(perm.Value.Description))
                            {

#line default
#line hidden
            BeginContext(4859, 181, true);
            WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(5041, 22, false);
#line 112 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                                                                                                                                         Write(perm.Value.Description);

#line default
#line hidden
            EndContext();
            BeginContext(5063, 29, true);
            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
            EndContext();
#line 113 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                            }

#line default
#line hidden
            BeginContext(5119, 28, true);
            WriteLiteral("                    </div>\r\n");
            EndContext();
#line 115 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                    }

#line default
#line hidden
            BeginContext(5166, 386, true);
            WriteLiteral("            </li>\r\n        </ul>\r\n\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
            EndContext();
            BeginContext(5553, 15, false);
#line 127 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
               Write(Strings.Account);

#line default
#line hidden
            EndContext();
            BeginContext(5568, 352, true);
            // Opens the Account table. After the label column come three checkbox columns: own
            // account, lower roles and equal roles. These are td positions 2, 3 and 4, which the
            // script at the end relies on.
            WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n                <table style=\"border-collapse: separate; border-spacing: 10px 0px\">\r\n                    <thead>\r\n                        <tr>\r\n                            <th></th>\r\n                            <th>");
            EndContext();
            BeginContext(5921, 18, false);
#line 137 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                               Write(Strings.OwnAccount);

#line default
#line hidden
            EndContext();
            BeginContext(5939, 39, true);
            WriteLiteral("</th>\r\n                            <th>");
            EndContext();
            BeginContext(5979, 18, false);
#line 138 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                               Write(Strings.LowerRoles);

#line default
#line hidden
            EndContext();
            BeginContext(5997, 39, true);
            WriteLiteral("</th>\r\n                            <th>");
            EndContext();
            BeginContext(6037, 18, false);
#line 139 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                               Write(Strings.EqualRoles);

#line default
#line hidden
            EndContext();
            BeginContext(6055, 68, true);
            WriteLiteral("</th>\r\n                        </tr>\r\n                    </thead>\r\n");
            EndContext();
#line 141 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                         // Builds one row per Account SubGroup, with the first entry of each
                         // SubGroup as the representative, the same way the view/edit table does.
                         foreach (var perm in grouping.Where(p => p.Key == "Account").SelectMany(p => p).GroupBy(p => p.Value.SubGroup).Select(k => k.First().Value))
                        {
                            // Holds the keys of every Account entry in this SubGroup. The query is
                            // deferred, so Count() and the foreach below each rescan the whole
                            // dictionary.
                            var permRime = Model.Where(p => p.Value.Group == perm.Group && p.Value.SubGroup == perm.SubGroup).Select(p => p.Key);

#line default
#line hidden
            BeginContext(6308, 124, true);
            WriteLiteral("                        <tr>\r\n                            <td style=\"white-space: nowrap\">\r\n                                ");
            EndContext();
            BeginContext(6433, 13, false);
#line 145 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                               Write(perm.SubGroup);

#line default
#line hidden
            EndContext();
            BeginContext(6446, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 146 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                 // Unlike the view/edit table, the popover here sits in the label
                                 // cell and uses the description of the representative entry only,
                                 // so descriptions on the other entries in the SubGroup are not
                                 // shown.
                                 if (!string.IsNullOrEmpty(perm.Description))
                                {

#line default
#line hidden
            BeginContext(6562, 189, true);
            WriteLiteral("                                    <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(6752, 16, false);
#line 147 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                                                                                                                                         Write(perm.Description);

#line default
#line hidden
            EndContext();
            BeginContext(6768, 29, true);
            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
            EndContext();
#line 148 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                }

#line default
#line hidden
            BeginContext(6832, 35, true);
            WriteLiteral("                            </td>\r\n");
            EndContext();
#line 150 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                             // When a SubGroup has exactly two entries, an empty cell is inserted
                             // first, so they land under LowerRoles and EqualRoles. For example,
                             // three entries fill columns 2 to 4, two entries fill columns 3 and
                             // 4, and one entry fills only column 2 with no trailing cells.
                             if (permRime.Count() == 2)
                            {

#line default
#line hidden
            BeginContext(7106, 47, true);
            // This blank cell holds no input, so the script's third-to-second-column cascade finds
            // nothing to click in that row.
            WriteLiteral("                                    <td></td>\r\n");
            EndContext();
#line 153 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                            }

#line default
#line hidden
            BeginContext(7219, 28, true);
            WriteLiteral("                            ");
            EndContext();
#line 154 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                         // Writes one checkbox cell per key in dictionary enumeration order, which
                         // decides which header each checkbox falls under.
                         foreach (var permission in permRime)
                        {

#line default
#line hidden
            BeginContext(7317, 36, true);
            WriteLiteral("                                <td>");
            EndContext();
            BeginContext(7354, 43, false);
#line 155 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                               // Binds the On flag of each key in this SubGroup.
                               Write(Html.CheckBoxFor(m => Model[permission].On));

#line default
#line hidden
            EndContext();
            BeginContext(7397, 7, true);
            WriteLiteral("</td>\r\n");
            EndContext();
#line 156 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                        }

#line default
#line hidden
            BeginContext(7435, 31, true);
            WriteLiteral("                        </tr>\r\n");
            EndContext();
#line 158 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                    }

#line default
#line hidden
            BeginContext(7489, 410, true);
            // Closes the Account table and opens the import/export section header.
            WriteLiteral("                </table>\r\n            </li>\r\n        </ul>\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
            EndContext();
            BeginContext(7900, 20, false);
#line 170 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
           Write(Strings.ImportExport);

#line default
#line hidden
            EndContext();
            BeginContext(7920, 137, true);
            WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
            EndContext();
#line 174 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                 // Lists the ImportExport entries as flat checkbox rows in dictionary order.
                 foreach (var perm in grouping.Where(p => p.Key == "ImportExport").SelectMany(p => p))
                {

#line default
#line hidden
            BeginContext(8179, 81, true);
            WriteLiteral("                    <div class=\"treeview-item-content\">\r\n                        ");
            EndContext();
            BeginContext(8261, 41, false);
#line 176 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                   // Binds the import/export permission's On flag by its key.
                   Write(Html.CheckBoxFor(m => Model[perm.Key].On));

#line default
#line hidden
            EndContext();
            BeginContext(8302, 26, true);
            WriteLiteral("\r\n                        ");
            EndContext();
            BeginContext(8329, 15, false);
#line 177 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                   Write(perm.Value.Name);

#line default
#line hidden
            EndContext();
            BeginContext(8344, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 178 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                         // The popover icon is written only for a non-empty description.
                         if (!string.IsNullOrEmpty(perm.Value.Description))
                        {

#line default
#line hidden
            BeginContext(8450, 181, true);
            WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(8632, 22, false);
#line 179 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                                                                                                                                     Write(perm.Value.Description);

#line default
#line hidden
            EndContext();
            BeginContext(8654, 29, true);
            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
            EndContext();
#line 180 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                        }

#line default
#line hidden
            BeginContext(8710, 28, true);
            WriteLiteral("                    </div>\r\n");
            EndContext();
#line 182 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                }

#line default
#line hidden
            BeginContext(8757, 34, true);
            // Closes the import/export list. The outer tree item stays open for the sections that
            // follow.
            WriteLiteral("            </li>\r\n        </ul>\r\n");
            EndContext();
#line 184 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
         // The System section is written only while the static
         // EslNetworkController.EBS50Information is non-null, checked anew on each render. When it
         // is null, System entries get no inputs in the form.
         if (EslNetworkController.EBS50Information != null)
        {

#line default
#line hidden
            BeginContext(8863, 390, true);
            // The System header is nested one level deeper in indentation but uses the same toggle
            // and unnamed checkbox layout as the other headers.
            WriteLiteral("            <div class='treeview-item-content'>\r\n                <span class='treeview-item-toggle'>\r\n                    <span class='treeview-item-toggle-collapsed'>\r\n                    </span>\r\n                </span>\r\n                <span>\r\n                    <input type=\"checkbox\" />\r\n                </span>\r\n                <span class=\"treeview-item-text\">\r\n                    ");
            EndContext();
            BeginContext(9254, 14, false);
#line 194 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
               Write(Strings.System);

#line default
#line hidden
            EndContext();
            BeginContext(9268, 153, true);
            WriteLiteral("\r\n                </span>\r\n            </div>\r\n            <ul class=\"treeview-list\" style=\"display: none\">\r\n                <li class=\"treeview-list\">\r\n");
            EndContext();
#line 198 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                     // Lists the System entries as flat checkbox rows in dictionary order.
                     foreach (var perm in grouping.Where(p => p.Key == "System").SelectMany(p => p))
                    {

#line default
#line hidden
            BeginContext(9545, 89, true);
            WriteLiteral("                        <div class=\"treeview-item-content\">\r\n                            ");
            EndContext();
            BeginContext(9635, 41, false);
#line 200 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                       // Binds the System permission's On flag by its key.
                       Write(Html.CheckBoxFor(m => Model[perm.Key].On));

#line default
#line hidden
            EndContext();
            BeginContext(9676, 30, true);
            WriteLiteral("\r\n                            ");
            EndContext();
            BeginContext(9707, 15, false);
#line 201 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                       Write(perm.Value.Name);

#line default
#line hidden
            EndContext();
            BeginContext(9722, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 202 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                             // The popover icon is written only for a non-empty description.
                             if (!string.IsNullOrEmpty(perm.Value.Description))
                            {

#line default
#line hidden
            BeginContext(9836, 185, true);
            WriteLiteral("                                <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(10022, 22, false);
#line 203 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                                                                                                                                         Write(perm.Value.Description);

#line default
#line hidden
            EndContext();
            BeginContext(10044, 29, true);
            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
            EndContext();
#line 204 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                            }

#line default
#line hidden
            BeginContext(10104, 32, true);
            WriteLiteral("                        </div>\r\n");
            EndContext();
#line 206 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                    }

#line default
#line hidden
            BeginContext(10159, 42, true);
            // Closes the System list. This closing markup is written only inside the
            // EBS50Information branch, so it stays paired with the header opened there.
            WriteLiteral("                </li>\r\n            </ul>\r\n");
            EndContext();
#line 208 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
        }

#line default
#line hidden
            // The Notifications section is always written, whatever the System condition.
            BeginContext(10212, 350, true);
            WriteLiteral("        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
            EndContext();
            BeginContext(10563, 21, false);
#line 217 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
           Write(Strings.Notifications);

#line default
#line hidden
            EndContext();
            BeginContext(10584, 137, true);
            WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
            EndContext();
#line 221 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                 // The group key here is the singular "Notification", while the title string is
                 // plural. Only the key has to match the Group value.
                 foreach (var perm in grouping.Where(p => p.Key == "Notification").SelectMany(p => p))
                {

#line default
#line hidden
            BeginContext(10843, 81, true);
            WriteLiteral("                    <div class=\"treeview-item-content\">\r\n                        ");
            EndContext();
            BeginContext(10925, 41, false);
#line 223 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                   // Binds the notification permission's On flag by its key.
                   Write(Html.CheckBoxFor(m => Model[perm.Key].On));

#line default
#line hidden
            EndContext();
            BeginContext(10966, 26, true);
            WriteLiteral("\r\n                        ");
            EndContext();
            BeginContext(10993, 15, false);
#line 224 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                   Write(perm.Value.Name);

#line default
#line hidden
            EndContext();
            BeginContext(11008, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 225 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                         // The popover icon is written only for a non-empty description.
                         if (!string.IsNullOrEmpty(perm.Value.Description))
                        {

#line default
#line hidden
            BeginContext(11114, 181, true);
            WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(11296, 22, false);
#line 226 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                                                                                                                                     Write(perm.Value.Description);

#line default
#line hidden
            EndContext();
            BeginContext(11318, 29, true);
            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
            EndContext();
#line 227 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                        }

#line default
#line hidden
            BeginContext(11374, 28, true);
            WriteLiteral("                    </div>\r\n");
            EndContext();
#line 229 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                }

#line default
#line hidden
            BeginContext(11421, 45, true);
            // Closes the last list and the outer tree item opened at the top of the form.
            WriteLiteral("            </li>\r\n        </ul>\r\n    </li>\r\n");
            EndContext();
            BeginContext(11468, 57, true);
            // The submit button is the last thing inside the using block, so it posts every bound
            // checkbox above it.
            WriteLiteral("    <button type=\"submit\" class=\"btn btn-primary noWarn\">");
            EndContext();
            BeginContext(11526, 18, false);
#line 233 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                      Write(Strings.ButtonSave);

#line default
#line hidden
            EndContext();
            BeginContext(11544, 11, true);
            WriteLiteral("</button>\r\n");
            EndContext();
            }
            BeginContext(11558, 66, true);
            // Written after the form is closed, so clicking this button does not submit. It
            // reloads the page instead, which drops any unsaved checkbox changes.
            WriteLiteral("<button class=\"btn btn-danger noWarn\" onclick=\"location.reload()\">");
            EndContext();
            BeginContext(11625, 20, false);
#line 236 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                    Write(Strings.ButtonCancel);

#line default
#line hidden
            EndContext();
            BeginContext(11645, 70, true);
            // Also sits outside the form and only calls the page-level removeRole function, so it
            // posts none of the checkboxes.
            WriteLiteral("</button>\r\n<button class=\"btn btn-grey noWarn\" onclick=\"removeRole()\">");
            EndContext();
            BeginContext(11716, 18, false);
#line 237 "C:\GitRepos\Esl\EslCoreWebApplication\Views\Account\_PermissionsPartial.cshtml"
                                                    Write(Strings.RemoveRole);

#line default
#line hidden
            EndContext();
            BeginContext(11734, 522, true);
            // After the document is ready, checking a box in the fourth cell of a row clicks any
            // unchecked box in the third cell, and that click in turn checks the second cell. The
            // selectors are page-wide, so in the view/edit table checking Edit also checks View.
            // Unchecking never cascades.
            WriteLiteral("</button>\r\n\r\n<script>\r\n    $(document).ready(function () {\r\n        $(\"td:nth-child(4) input\").on(\"click\", function () {\r\n            if (this.checked) {\r\n                $(\"td:nth-child(3) input:not(:checked)\", $(this).closest(\"tr\")).trigger(\"click\");\r\n            }\r\n        })\r\n\r\n        $(\"td:nth-child(3) input\").on(\"click\", function () {\r\n            if (this.checked) {\r\n                $(\"td:nth-child(2) input:not(:checked)\", $(this).closest(\"tr\")).trigger(\"click\");\r\n            }\r\n        })\r\n    });\r\n</script>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled by the page activator before ExecuteAsync runs.
        /// Their private setters stop other code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// The helper is typed to the dictionary model, and every CheckBoxFor call above goes
        /// through it to read values and build input names.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Dictionary<string, PermObj>> Html { get; private set; }
    }
}
#pragma warning restore 1591
