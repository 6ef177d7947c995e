#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Account__PermissionsPartial), @"mvc.1.0.view", @"/Views/Account/_PermissionsPartial.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d210c0734b6debd83af6aff644c96f41e03797850cdc51e49e2e7df145cd36a5", @"/Views/Account/_PermissionsPartial.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Account/_PermissionsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Account__PermissionsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Dictionary<string, Mivanix.EslControl.PermObj>>
    #nullable disable
    {
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Dictionary<string, Mivanix.EslControl.PermObj>> Html { get; private set; } = default!;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            using (Html.BeginForm("SetPermissions", "Account", Microsoft.AspNetCore.Mvc.Rendering.FormMethod.Post, new { @class = "form", style = "display:inline" }))
            {
                var dictByGroup = Model.GroupBy(p => p.Value.Group);

                WriteLiteral("    <li class=\"treeview-list\">\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
                Write(Mivanix.EslControl.Languages.Strings.ViewOrEdit);
                WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n                <table style=\"border-collapse: separate; border-spacing: 10px 0px\">\r\n                    <thead>\r\n                        <tr>\r\n                            <th></th>\r\n                            <th>");
                Write(Mivanix.EslControl.Languages.Strings.View);
                WriteLiteral("</th>\r\n                            <th>");
                Write(Mivanix.EslControl.Languages.Strings.Edit);
                WriteLiteral("</th>\r\n                        </tr>\r\n                    </thead>\r\n");

                foreach (var perm in dictByGroup.Where(p => p.Key == "ViewEdit").SelectMany(p => p).GroupBy(p => p.Value.SubGroup).Select(k => k.First().Value))
                {
                    WriteLiteral("                        <tr>\r\n                            <td style=\"white-space: nowrap\">");
                    Write(perm.SubGroup);
                    WriteLiteral("</td>\r\n");
                    foreach (var permission in Model.Where(p => p.Value.Group == perm.Group && p.Value.SubGroup == perm.SubGroup).Select(p => p.Key))
                    {
                        WriteLiteral("                                <td>\r\n                                    ");
                        Write(Html.CheckBoxFor(m => Model[permission].On));
                        WriteLiteral("\r\n");
                        if (!string.IsNullOrEmpty(Model[permission].Description))
                        {
                            WriteLiteral("                                        <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
                            Write(Model[permission].Description);
                            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
                        }
                        WriteLiteral("                                </td>\r\n");
                    }
                    WriteLiteral("                        </tr>\r\n");
                }

                WriteLiteral("                </table>\r\n            </li>\r\n        </ul>\r\n        <div class=\'treeview-item-content\'>\r\n            <span class=\'treeview-item-toggle\'>\r\n                <span class=\'treeview-item-toggle-collapsed\'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ESL\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
                foreach (var perm in dictByGroup.Where(p => p.Key == "ESL").SelectMany(p => p))
                {
                    WriteLiteral("                    <div class=\"treeview-item-content\">\r\n                        ");
                    Write(Html.CheckBoxFor(m => Model[perm.Key].On));
                    WriteLiteral("\r\n                        ");
                    Write(perm.Value.Name);
                    WriteLiteral("\r\n");
                    if (!string.IsNullOrEmpty(perm.Value.Description))
                    {
                        WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
                        Write(perm.Value.Description);
                        WriteLiteral("\" style=\"outline:none\"></i>\r\n");
                    }
                    WriteLiteral("                    </div>\r\n");
                }

                WriteLiteral("            </li>\r\n        </ul>\r\n\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
                Write(Mivanix.EslControl.Languages.Strings.TabPageBaseStations);
                WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
                foreach (var perm in dictByGroup.Where(p => p.Key == "Base station").SelectMany(p => p))
                {
                    WriteLiteral("                    <div>\r\n                        ");
                    Write(Html.CheckBoxFor(m => Model[perm.Key].On));
                    WriteLiteral("\r\n                        ");
                    Write(perm.Value.Name);
                    WriteLiteral("\r\n");
                    if (!string.IsNullOrEmpty(perm.Value.Description))
                    {
                        WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
                        Write(perm.Value.Description);
                        WriteLiteral("\" style=\"outline:none\"></i>\r\n");
                    }
                    WriteLiteral("                    </div>\r\n");
                }

                WriteLiteral("            </li>\r\n        </ul>\r\n\r\n        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
                Write(Mivanix.EslControl.Languages.Strings.Account);
                WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n                <table style=\"border-collapse: separate; border-spacing: 10px 0px\">\r\n                    <thead>\r\n                        <tr>\r\n                            <th></th>\r\n                            <th>");
                Write(Mivanix.EslControl.Languages.Strings.OwnAccount);
                WriteLiteral("</th>\r\n                            <th>");
                Write(Mivanix.EslControl.Languages.Strings.LowerRoles);
                WriteLiteral("</th>\r\n                            <th>");
                Write(Mivanix.EslControl.Languages.Strings.EqualRoles);
                WriteLiteral("</th>\r\n                        </tr>\r\n                    </thead>\r\n");

                foreach (var perm in dictByGroup.Where(p => p.Key == "Account").SelectMany(p => p).GroupBy(p => p.Value.SubGroup).Select(k => k.First().Value))
                {
                    WriteLiteral("                        <tr>\r\n                            <td style=\"white-space: nowrap\">\r\n                                ");
                    Write(perm.SubGroup);
                    WriteLiteral("\r\n");
                    if (!string.IsNullOrEmpty(perm.Description))
                    {
                        WriteLiteral("                                    <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
                        Write(perm.Description);
                        WriteLiteral("\" style=\"outline:none\"></i>\r\n");
                    }
                    WriteLiteral("                            </td>\r\n");

                    var permissions = Model.Where(p => p.Value.Group == perm.Group && p.Value.SubGroup == perm.SubGroup).Select(p => p.Key);
                    if (permissions.Count() == 2)
                    {
                        WriteLiteral("                                    <td></td>\r\n");
                    }

                    foreach (var permission in permissions)
                    {
                        WriteLiteral("                                <td>");
                        Write(Html.CheckBoxFor(m => Model[permission].On));
                        WriteLiteral("</td>\r\n");
                    }
                    WriteLiteral("                        </tr>\r\n");
                }

                WriteLiteral("                </table>\r\n            </li>\r\n        </ul>\r\n        <div class=\'treeview-item-content\'>\r\n            <span class=\'treeview-item-toggle\'>\r\n                <span class=\'treeview-item-toggle-collapsed\'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
                Write(Mivanix.EslControl.Languages.Strings.ImportExport);
                WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
                foreach (var perm in dictByGroup.Where(p => p.Key == "ImportExport").SelectMany(p => p))
                {
                    WriteLiteral("                    <div class=\"treeview-item-content\">\r\n                        ");
                    Write(Html.CheckBoxFor(m => Model[perm.Key].On));
                    WriteLiteral("\r\n                        ");
                    Write(perm.Value.Name);
                    WriteLiteral("\r\n");
                    if (!string.IsNullOrEmpty(perm.Value.Description))
                    {
                        WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
                        Write(perm.Value.Description);
                        WriteLiteral("\" style=\"outline:none\"></i>\r\n");
                    }
                    WriteLiteral("                    </div>\r\n");
                }

                WriteLiteral("            </li>\r\n        </ul>\r\n");
                var host = Mivanix.EslControl.EslNetworkController.HostInformation;
                if (host?.Variant == Mivanix.EslControl.EslBaseStationVariant.Mivanix3)
                {
                    WriteLiteral("            <div class='treeview-item-content'>\r\n                <span class='treeview-item-toggle'>\r\n                    <span class='treeview-item-toggle-collapsed'>\r\n                    </span>\r\n                </span>\r\n                <span>\r\n                    <input type=\"checkbox\" />\r\n                </span>\r\n                <span class=\"treeview-item-text\">\r\n                    ");
                    Write(Mivanix.EslControl.Languages.Strings.System);
                    WriteLiteral("\r\n                </span>\r\n            </div>\r\n            <ul class=\"treeview-list\" style=\"display: none\">\r\n                <li class=\"treeview-list\">\r\n");
                    foreach (var perm in dictByGroup.Where(p => p.Key == "System").SelectMany(p => p))
                    {
                        WriteLiteral("                        <div class=\"treeview-item-content\">\r\n                            ");
                        Write(Html.CheckBoxFor(m => Model[perm.Key].On));
                        WriteLiteral("\r\n                            ");
                        Write(perm.Value.Name);
                        WriteLiteral("\r\n");
                        if (!string.IsNullOrEmpty(perm.Value.Description))
                        {
                            WriteLiteral("                                <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
                            Write(perm.Value.Description);
                            WriteLiteral("\" style=\"outline:none\"></i>\r\n");
                        }
                        WriteLiteral("                        </div>\r\n");
                    }

                    WriteLiteral("                </li>\r\n            </ul>\r\n");
                }

                WriteLiteral("        <div class='treeview-item-content'>\r\n            <span class='treeview-item-toggle'>\r\n                <span class='treeview-item-toggle-collapsed'>\r\n                </span>\r\n            </span>\r\n            <span>\r\n                <input type=\"checkbox\" />\r\n            </span>\r\n            <span class=\"treeview-item-text\">\r\n                ");
                Write(Mivanix.EslControl.Languages.Strings.Notifications);
                WriteLiteral("\r\n            </span>\r\n        </div>\r\n        <ul class=\"treeview-list\" style=\"display: none\">\r\n            <li class=\"treeview-list\">\r\n");
                foreach (var perm in dictByGroup.Where(p => p.Key == "Notification").SelectMany(p => p))
                {
                    WriteLiteral("                    <div class=\"treeview-item-content\">\r\n                        ");
                    Write(Html.CheckBoxFor(m => Model[perm.Key].On));
                    WriteLiteral("\r\n                        ");
                    Write(perm.Value.Name);
                    WriteLiteral("\r\n");
                    if (!string.IsNullOrEmpty(perm.Value.Description))
                    {
                        WriteLiteral("                            <i tabindex=\"1\" class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-placement=\"right\" data-trigger=\"hover focus\" data-content=\"");
                        Write(perm.Value.Description);
                        WriteLiteral("\" style=\"outline:none\"></i>\r\n");
                    }
                    WriteLiteral("                    </div>\r\n");
                }

                WriteLiteral("            </li>\r\n        </ul>\r\n    </li>\r\n");
                WriteLiteral("    <button type=\"submit\" class=\"btn btn-primary noWarn\">");
                Write(Mivanix.EslControl.Languages.Strings.ButtonSave);
                WriteLiteral("</button>\r\n");
            }

            WriteLiteral("<button class=\"btn btn-danger noWarn\" onclick=\"location.reload()\">");
            Write(Mivanix.EslControl.Languages.Strings.ButtonCancel);
            WriteLiteral("</button>\r\n<button class=\"btn btn-grey noWarn\" onclick=\"removeRole()\">");
            Write(Mivanix.EslControl.Languages.Strings.RemoveRole);
            WriteLiteral("</button>\r\n\r\n<script>\r\n    $(document).ready(function () {\r\n        $(\"td:nth-child(4) input\").on(\"click\", function () {\r\n            if (this.checked) {\r\n                $(\"td:nth-child(3) input:not(:checked)\", $(this).closest(\"tr\")).trigger(\"click\");\r\n            }\r\n        })\r\n\r\n        $(\"td:nth-child(3) input\").on(\"click\", function () {\r\n            if (this.checked) {\r\n                $(\"td:nth-child(2) input:not(:checked)\", $(this).closest(\"tr\")).trigger(\"click\");\r\n            }\r\n        })\r\n    });\r\n</script>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
