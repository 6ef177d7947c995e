[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Backup_Index), @"mvc.1.0.view", @"/Views/Backup/Index.cshtml")]
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/Views/Backup/Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/Views/Backup/Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/Views/Backup/Index.cshtml"
using static Mivanix.EslControl.ImportExportHelper;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/Views/Backup/Index.cshtml"
using Mivanix.EslSecurity;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/Views/Backup/Index.cshtml"
using Mivanix.EslControl;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/Backup/Index.cshtml"
using Mivanix.EslControl.Languages;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"74fa9aa5f5b2071f6c9922da3d8d6ea25d3c8bb7d7a22ba24e1a8ca42929c931", @"/Views/Backup/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Backup/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Backup_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Mivanix.EslControl.ImportExportHelper.BackUpSettings>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("m-l-20 m-t-15"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("uploadZip"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("onclick", new global::Microsoft.AspNetCore.Html.HtmlString("resetInputZipFile()"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-action", "SftpConn", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 8 "/Views/Backup/Index.cshtml"
  
    ViewData["Title"] = Strings.ImportExportBackup;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"sidenav\" style=\"position: absolute;\">\r\n    <button class=\"btn btn-primary collapseButton\" data-collapsed=\"false\" hidden><i class=\"zmdi zmdi-hc-2x zmdi-caret-left\"></i></button>\r\n    <a class=\"submenuopener\" data-esl-toggle=\"#backupTab\">\r\n        Backup<i class=\"fa fa-caret-down\"></i>\r\n    </a>\r\n    <div class=\"submenu\" id=\"backupTab\">\r\n        <a class=\"tablink\" data-esl-toggle=\"#backupToFileTab\">");
#nullable restore
#line 15 "/Views/Backup/Index.cshtml"
                                                         Write(Strings.ExportBackupToFile);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n");
#nullable restore
#line 16 "/Views/Backup/Index.cshtml"
         if (SystemHelper.HostedOnEBS50)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <a class=\"tablink\" data-esl-toggle=\"#backupToUsbTab\">Store on USB-stick</a>\r\n");
#nullable restore
#line 18 "/Views/Backup/Index.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <a class=\"tablink\" data-esl-toggle=\"#backupToSftpTab\">Export to SFTP</a>\r\n    </div>\r\n    <a class=\"submenuopener\" data-esl-toggle=\"#restoreSettingsTab\">\r\n        Restore<i class=\"fa fa-caret-down\"></i>\r\n    </a>\r\n    <div class=\"submenu\" id=\"restoreSettingsTab\">\r\n        <a class=\"tablink\" data-esl-toggle=\"#restoreFromFileTab\">Import from file</a>\r\n");
#nullable restore
#line 25 "/Views/Backup/Index.cshtml"
         if (SystemHelper.HostedOnEBS50)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <a class=\"tablink\" data-esl-toggle=\"#restoreFromUsbTab\">Fetch from USB</a>\r\n");
#nullable restore
#line 27 "/Views/Backup/Index.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <a class=\"tablink\" data-esl-toggle=\"#restoreFromSftpTab\">Import from SFTP</a>\r\n    </div>\r\n    <a class=\"tablink\" data-esl-toggle=\"#sftpSettingsTab\">Configure SFTP-server</a>\r\n</div>\r\n\r\n<div class=\"tab-content\">\r\n");
            WriteLiteral("    <div class=\"container tab-pane\" id=\"backupToFileTab\" role=\"tabpanel\" aria-labelledby=\"backupToFile-Tab\">\r\n        <h3 class=\"text-info\">");
#nullable restore
#line 36 "/Views/Backup/Index.cshtml"
                        Write(Strings.ExportBackupToFile);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"<i class=""spinner m-l-10"" aria-hidden=""true""></i></h3>
        <div class=""bad"" id=""exportToFileErrorMessage""></div>
        <div class=""good"" id=""exportToFileSuccessMessage""></div>
        <table class=""separatedTable"">
            <tbody>
                <tr id=""UsbExportRow"">
                    <td style=""text-align: left;"">
                        <button class=""btn btn-primary"" id=""exportBackupButton"">Download</button>
                    </td>
                </tr>
            </tbody>
        </table>
    </div>

");
#nullable restore
#line 50 "/Views/Backup/Index.cshtml"
     if (SystemHelper.HostedOnEBS50)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        <div class=""container tab-pane"" id=""backupToUsbTab"" role=""tabpanel"" aria-labelledby=""backupToUsb-Tab"">

            <div id=""backupSettingsModal"" class=""modal fade modal-fullscreen"">
                <div class=""modal-dialog"">
                    <div class=""modal-content"">
                        <div class=""modal-header"">
                            <h3 class=""modal-title"">");
#nullable restore
#line 56 "/Views/Backup/Index.cshtml"
                                              Write(Strings.BackupSettings);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</h3>
                            <button type=""button"" class=""btn-close"" data-bs-dismiss=""modal""></button>
                        </div>
                        <div class=""modal-body"">
                            <table>
                                <tbody>
                                    <tr>
                                        <td>
                                            <p>Daily back-up to USB</p>
                                        </td>
                                        <td>
                                            <input style=""margin-left: 10px;"" type=""checkbox"" id=""dailyBackupCheckbox"" ");
#nullable restore
#line 66 "/Views/Backup/Index.cshtml"
                                                                                                   Write(Model.DailyBackupToUsb ? "checked=checked" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line 66 "/Views/Backup/Index.cshtml"
                                                                                                                                          Write(!Model.HasBackupRestorePermissions ? "disabled='disabled'" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(@" />
                                            <i class=""fas fa-question-circle text-info text-info"" data-bs-toggle=""popover"" data-bs-trigger=""hover focus"" data-bs-content=""Back-up is executed daily at 00:00"" data-bs-custom-class=""popover-ose""></i>
                                        </td>
                                    </tr>
                                </tbody>
                            </table>
                        </div>
");
#nullable restore
#line 73 "/Views/Backup/Index.cshtml"
                         if (Model.HasBackupRestorePermissions)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                <div class=\"modal-footer\">\r\n                                    <button id=\"backupSettingsSaveButton\" type=\"button\" class=\"btn btn-primary\"><i class=\"fa fa-check\" aria-hidden=\"true\"></i> ");
#nullable restore
#line 78 "/Views/Backup/Index.cshtml"
                                                                                                                                                     Write(Strings.ButtonApply);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                                    <button id=\"backupSettingsCancelButton\" type=\"button\" class=\"btn btn-default\"><i class=\"fa fa-times\" aria-hidden=\"true\"></i> ");
#nullable restore
#line 79 "/Views/Backup/Index.cshtml"
                                                                                                                                                     Write(Strings.ButtonCancel);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                                </div>\r\n                            ");
#nullable restore
#line 81 "/Views/Backup/Index.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </div>\r\n                </div>\r\n            </div>\r\n        <div>\r\n            <div style=\"display: inline-block;\">\r\n                <h3 class=\"text-info\">Store on USB-stick<i class=\"spinner m-l-10\" aria-hidden=\"true\"></i></h3>\r\n            </div>\r\n            <div id=\"backupSettings\" class=\"m-l-50\" style=\"display: inline-block;\">\r\n                <div style=\"display: flex; align-items: center; vertical-align: middle;\">\r\n                    <i class=\"fas fa-cog fa-lg\"></i>\r\n                    <p>&nbsp;");
#nullable restore
#line 90 "/Views/Backup/Index.cshtml"
                          Write(Strings.Settings);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</p>
                </div>
            </div>
        </div>


            <table class=""separatedTable"">
                <tbody>
                    <tr id=""UsbExportRow"">
                        <td style=""text-align: left;"">
                            <button class=""btn btn-primary"" id=""exportBackupToUsbButton"">");
#nullable restore
#line 98 "/Views/Backup/Index.cshtml"
                                                                                     Write(Strings.ExportBackupToUSB);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</button>
                        </td>
                        <td id=""USBFoundCell"" style=""text-align: center; width: 250px;"" hidden>
                            <div class=""bad"" id=""exportToUsbErrorMessage""></div>
                            <div class=""good"" id=""exportToUsbSuccessMessage""></div>
                        </td>
                        <td>
                            <button class=""btn btn-primary"" id=""startExportToUsbButton"" hidden>");
#nullable restore
#line 104 "/Views/Backup/Index.cshtml"
                                                                                   Write(Strings.ButtonStart);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n");
#nullable restore
#line 109 "/Views/Backup/Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"container tab-pane\" id=\"backupToSftpTab\" role=\"tabpanel\" aria-labelledby=\"backupToSftp-Tab\">\r\n        <h3 class=\"text-info\">");
#nullable restore
#line 110 "/Views/Backup/Index.cshtml"
                        Write(Strings.ExportBackup);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"<i class=""spinner m-l-10"" aria-hidden=""true""></i></h3>
        <div class=""bad"" id=""exportToSftpErrorMessage""></div>
        <div class=""good"" id=""exportToSftpSuccessMessage""></div>
        <table class=""separatedTable"">
            <tbody>
                <tr id=""UsbExportRow"">
                    <td style=""text-align: left;"">
                        <button class=""btn btn-primary"" id=""exportToSFTPButton"">Export to SFTP</button>
                    </td>
                </tr>
            </tbody>
        </table>
    </div>

");
            WriteLiteral("    <div class=\"container tab-pane\" id=\"restoreFromFileTab\" role=\"tabpanel\" aria-labelledby=\"restoreFromFile-tab\">\r\n        <h3 class=\"text-info m-b-10\">Restore / Import from file<i class=\"spinner m-l-10\" aria-hidden=\"true\"></i></h3>\r\n        <div class=\"m-b-10\" style=\"display:inline-block\">\r\n            <div style=\"display:inline-block\">\r\n                <input type=\"checkbox\" id=\"importSystemSpecificSettingsFromFileCheckbox\" /> Import system specific settings\r\n            </div>\r\n            <div style=\"display:inline-block\">\r\n                <i class=\"fas fa-question-circle text-info text-info\" data-bs-toggle=\"popover\" data-bs-trigger=\"hover focus\" data-bs-content=\"");
#nullable restore
#line 150 "/Views/Backup/Index.cshtml"
                                                                                                                                                                                                                                                                                                                      Write(Strings.SystemSpecificSettingsExplanation);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-bs-custom-class=\"popover-ose\"></i>\r\n            </div>\r\n\r\n            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "74fa9aa5f5b2071f6c9922da3d8d6ea25d3c8bb7d7a22ba24e1a8ca42929c93121487", async() => {
                WriteLiteral("\r\n                <div class=\"custom-file-upload-container\">\r\n                    <label for=\"fileInput\" class=\"btn btn-info\">\r\n                        ");
#nullable restore
#line 154 "/Views/Backup/Index.cshtml"
                   Write(Strings.UploadZIPFile);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                        <input id=""fileInput"" type=""file"" name=""file"" accept="".zip"" onchange=""uploadZip(event)"" data-esl-texttarget=""filePath"" />
                    </label>
                    <div class=""path-container""><p id=""filePath""></p></div>
                </div>
            ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n        <p><em>&nbsp;&nbsp;Warning: Restore / Import will overwrite existing configurations, templates and data</em></p>\r\n    </div>\r\n\r\n");
#nullable restore
#line 167 "/Views/Backup/Index.cshtml"
     if (SystemHelper.HostedOnEBS50)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"container tab-pane\" id=\"restoreFromUsbTab\" role=\"tabpanel\" aria-labelledby=\"restoreFromUsb-tab\">\r\n            <h3 class=\"text-info m-b-10\">Restore / Import from USB<i class=\"spinner m-l-10\" aria-hidden=\"true\"></i></h3>\r\n            <div style=\"display:inline-block\">\r\n                <div style=\"display:inline-block\">\r\n                    <input type=\"checkbox\" id=\"importSystemSpecificSettingsFromUsbCheckbox\" /> Import system specific settings\r\n                </div>\r\n                <div style=\"display:inline-block\">\r\n                    <i class=\"fas fa-question-circle text-info text-info\" data-bs-toggle=\"popover\" data-bs-trigger=\"hover focus\" data-bs-content=\"");
#nullable restore
#line 173 "/Views/Backup/Index.cshtml"
                                                                                                                                                                                                                                                                                                                          Write(Strings.SystemSpecificSettingsExplanation);

#line default
#line hidden
#nullable disable
            WriteLiteral(@""" data-bs-custom-class=""popover-ose""></i>
                </div>
                <div>
                    <div class=""bad"" id=""loadFromUsbErrorMessage""></div>
                    <table class=""separatedTable"">
                        <tbody>
                            <tr id=""USBConfigFetchRow"">
                                <td style=""text-align: left;"">
                                    <button class=""btn btn-primary"" id=""fetchConfigFilesFromUsbButton"">Fetch from USB</button>
                                </td>
                                <td id=""USBConfigFilesCell"" hidden>
                                    <select class=""form-select"" id=""USBConfigFilesSelectBox""></select>
                                </td>
                                <td>
                                    <button class=""btn btn-primary"" id=""startLoadConfigFilesFromUsbButton"" hidden>");
#nullable restore
#line 192 "/Views/Backup/Index.cshtml"
                                                                                                   Write(Strings.ButtonStart);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</button>
                                </td>
                            </tr>
                        </tbody>
                    </table>
                </div>
            </div>
        <p><em>&nbsp;&nbsp;Warning: Restore / Import will overwrite existing configurations, templates and data</em></p>
            <div id=""restartSectionUsb"" hidden>
                <br />
                <button class=""btn btn-primary"" id=""restartButtonUsb"">Restart</button>
            </div>
        </div>
");
#nullable restore
#line 205 "/Views/Backup/Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"container tab-pane\" id=\"restoreFromSftpTab\" role=\"tabpanel\" aria-labelledby=\"restoreFromSftp-tab\">\r\n        <h3 class=\"text-info m-b-10\">Restore / Import from SFTP<i class=\"spinner m-l-10\" aria-hidden=\"true\"></i></h3>\r\n        <div style=\"display:inline-block\">\r\n            <div style=\"display:inline-block\">\r\n                <input type=\"checkbox\" id=\"importSystemSpecificSettingsFromSftpCheckbox\" /> Import system specific settings\r\n            </div>\r\n            <div style=\"display:inline-block\">\r\n                <i class=\"fas fa-question-circle text-info text-info\" data-bs-toggle=\"popover\" data-bs-trigger=\"hover focus\" data-bs-content=\"");
#nullable restore
#line 211 "/Views/Backup/Index.cshtml"
                                                                                                                                                                                                                                                                                                                    Write(Strings.SystemSpecificSettingsExplanation);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"""" +
" data-bs-custom-class=\"popover-ose\"></i>\r\n            </div>\r\n            <div>\r\n                <div class=\"bad\" id=\"loadFromSftpErrorMessage\"></div>\r\n                <table class=\"separatedTable\">\r\n                    <tbody>\r\n                        <tr id=\"USBConfigFetchRow\">\r\n                            <td style=\"text-align: left;\">\r\n                                <button class=\"btn btn-primary\" id=\"fetchConfigFilesFromSftpButton\">Download from SFTP</button>\r\n                            </td>\r\n                            <td id=\"USBConfigFilesCellSftp\" hidden>\r\n                                <select class=\"form-select\" id=\"USBConfigFilesSelectBoxSftp\"></select>\r\n                            </td>\r\n                            <td>\r\n                                <button class=\"btn btn-primary\" id=\"startLoadConfigFilesFromSftpButton\" hidden>");
#nullable restore
#line 228 "/Views/Backup/Index.cshtml"
                                                                                                       Write(Strings.ButtonStart);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                            </td>\r\n                        </tr>\r\n                    </tbody>\r\n                </table>\r\n            </div>\r\n            <p><em>&nbsp;&nbsp;Warning: Restore / Import will overwrite existing configurations, templates and data</em></p>\r\n        </div>\r\n    </div>\r\n\r\n\r\n");
            WriteLiteral("    <div class=\"container tab-pane\" id=\"sftpSettingsTab\" role=\"tabpanel\" aria-labelledby=\"sftpSetting-tab\">\r\n        <h3 class=\"text-info m-b-10\">Automatic backup to SFTP<i class=\"spinner m-l-10\" aria-hidden=\"true\"></i></h3>\r\n        <div style=\"display: inline-block\">\r\n            <input type=\"checkbox\" id=\"SFTPBackupEnabledCheckbox\"");
            BeginWriteAttribute("checked", " checked=\"", 12982, "\"", 13027, 1);
#nullable restore
#line 239 "/Views/Backup/Index.cshtml"
WriteAttributeValue("", 12992, global::Mivanix.EslControl.Properties.Settings.Default.BackupSFTPEnabled, 12992, 35, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" /> ");
#nullable restore
#line 239 "/Views/Backup/Index.cshtml"
                                                                                                                         Write(Strings.Enabled);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div style=\"display: inline-block\">\r\n            <i class=\"fas fa-question-circle text-info\" data-bs-toggle=\"popover\" data-bs-placement=\"right\" data-bs-trigger=\"hover focus\" data-bs-content=\"");
#nullable restore
#line 241 "/Views/Backup/Index.cshtml"
                                                                                                                               Write(Strings.BackupSFTPInfo);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-bs-custom-class=\"popover-ose\"></i>\r\n        </div>\r\n\r\n        <div id=\"contents\">\r\n            <div style=\"width: 100%;\">\r\n                <div style=\"display: inline-block; width: 40%; max-width: 450px; margin-top: 0px;\">\r\n                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "74fa9aa5f5b2071f6c9922da3d8d6ea25d3c8bb7d7a22ba24e1a8ca42929c93132619", async() => {
                WriteLiteral("\r\n                        ");
#nullable restore
#line 246 "/Views/Backup/Index.cshtml"
                   Write(await Html.PartialAsync("~/Views/Shared/_SFTP.cshtml", Model.SftpConnection));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                        <button id=\"next\" type=\"button\" class=\"btn btn-primary\"");
                BeginWriteAttribute("onclick", " onclick=\"", 13751, "\"", 13825, 5);
                WriteAttributeValue("", 13761, "ConnectSFTP(event,", 13761, 18, true);
                WriteAttributeValue(" ", 13779, "\'", 13780, 2, true);
#nullable restore
#line 247 "/Views/Backup/Index.cshtml"
WriteAttributeValue("", 13781, Url.Action("ConnectSFTP", "Backup"), 13781, 36, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 13817, "\',", 13817, 2, true);
                WriteAttributeValue(" ", 13819, "true)", 13820, 6, true);
                EndWriteAttribute();
                WriteLiteral(">");
#nullable restore
#line 247 "/Views/Backup/Index.cshtml"
                                                                                                     Write(Strings.ButtonNext);

#line default
#line hidden
#nullable disable
                WriteLiteral(" ></button>\r\n                    ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Action = (string)__tagHelperAttribute_3.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                </div>\r\n                <div style=\"display: inline-block; max-width: 38%; vertical-align:top; margin-left: 55px;\">\r\n                    <div id=\"instructionsDiv\" style=\"margin-top: 8px;\">\r\n                        <h3>");
#nullable restore
#line 254 "/Views/Backup/Index.cshtml"
                       Write(Strings.LabelInstructions);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h3>\r\n                    </div>\r\n                    <div style=\"margin-top: 10px;\">\r\n                        <p>1. ");
#nullable restore
#line 256 "/Views/Backup/Index.cshtml"
                          Write(Strings.BackupSFTPInstructionsInfo1);

#line default
#line hidden
#nullable disable
            WriteLiteral(".</p>\r\n                        <p>2. ");
#nullable restore
#line 257 "/Views/Backup/Index.cshtml"
                          Write(Strings.BackupSFTPInstructionsInfo2);

#line default
#line hidden
#nullable disable
            WriteLiteral(".</p>\r\n                        <p>3. ");
#nullable restore
#line 258 "/Views/Backup/Index.cshtml"
                          Write(Strings.BackupSFTPInstructionsInfo3);

#line default
#line hidden
#nullable disable
            WriteLiteral(@".</p>
                    </div>
                </div>
            </div>
        </div>
    </div>
</div>

");
#nullable restore
#line 265 "/Views/Backup/Index.cshtml"
 
    Write(await Html.PartialAsync("_PrettyConfirm", string.Empty));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

<script>
    function resetInputZipFile() {
        $(""#inputZipFile"").val("""");
    }

    function resetInputFolder() {
        $(""#inputFolder"").val("""");
    }

    $(""#backupSettings"").on(""click"", function () {
        $(""#backupSettingsModal"").modal(""show"");
    });

    $(""#backupSettingsCancelButton"").on(""click"", function () {
        $(""#backupSettingsModal"").modal(""hide"");
    });

    $(""#SFTPBackupEnabledCheckbox"").on(""change"", function () {
        $.ajax({
            url: '");
#nullable restore
#line 289 "/Views/Backup/Index.cshtml"
             Write(Url.Action("SetSFTPBackup", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            headers: { [csrfH]: csrfT },
            data: {
                ""SFTPBackupEnabled"": $(""#SFTPBackupEnabledCheckbox"").is(':checked')
            },
            type: 'POST',
            success: function () {
            }
        });
    });

    $(""#backupSettingsSaveButton"").on(""click"", function () {
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 303 "/Views/Backup/Index.cshtml"
             Write(Url.Action("SaveBackupSettings", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            headers: { [csrfH]: csrfT },
            data: {
                'dailyBackupToUsb': $(""#dailyBackupCheckbox"").is("":checked""),
            },
            success: function () {
                location.reload();
            },
            error: function (xhr) {
                alert(xhr.responseText);
            }
        });
    });

    $(""#exportBackupButton"").on(""click"", function () {
        $(""#exportToFileSuccessMessage"").html("""");
        $(""#exportToFileErrorMessage"").html("""");
        $.ajax({
            url: '");
#nullable restore
#line 324 "/Views/Backup/Index.cshtml"
             Write(Url.Action("UserHasExportBackupRights", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            type: 'GET',
            success: function (json) {
                if (json[0] == ""Y"") {
                    $('body').addClass('manualloading');
                    fetch('");
#nullable restore
#line 328 "/Views/Backup/Index.cshtml"
                      Write(Url.Action("ExportBackup", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"')
                        .then((response) => {
                            console.log(response.statusText);
                            if (response.status != 200) {
                                let errorMessage = ""Error processing the request... ("" + response.status + "" "" + response.statusText + "")"";
                                throw new Error(errorMessage);
                                $('body').removeClass('manualloading');
                            }
                            else {
                                return response.blob();
                            }
                        })
                        .then((blob) => {
                            var backupName = ""backup_"" + getFormattedDateAsString() + "".zip"";
                            downloadData(backupName, blob);
                            $(""#exportToFileSuccessMessage"").html(backupName + "" successfully created"");
                            $('body').removeClass('manualloading');
                        })
                        .catch(error => {
           ");
            WriteLiteral(@"                 console.log(error);
                            $(""#exportToFileErrorMessage"").html(error);
                            $('body').removeClass('manualloading');
                        });
                }
                else {
                    $(""#exportToFileErrorMessage"").html(""Insufficient rights"");
                    $('body').removeClass('manualloading');
                }
            },
            error: function (res) {
                alert(res.responseText);
                $(""#exportToFileErrorMessage"").html(res.responseText);
            }
        })
    });

    $(""#exportToSFTPButton"").on(""click"", function () {

        $(""#exportToSftpSuccessMessage"").html("""");
        $(""#exportToSftpErrorMessage"").html("""");
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 355 "/Views/Backup/Index.cshtml"
             Write(Url.Action("BackupToSftp", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            headers: { [csrfH]: csrfT },
            success: function (response) {
                $(""#exportToSftpSuccessMessage"").html(""Backup stored: "" + response);
            },
            error: function (result) {
                $(""#exportToSftpErrorMessage"").html(""Backup failed: "" + result.responseText);
            }
        });
    });

    $(""#exportBackupToUsbButton"").on(""click"", function () {
        $(""#exportToUsbSuccessMessage"").html("""");
        $(""#exportToUsbErrorMessage"").html("""");
        $.ajax({
            type: 'GET',
            url: '");
#nullable restore
#line 369 "/Views/Backup/Index.cshtml"
             Write(Url.Action("GetUSBMounted", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            success: function (json) {
                $(""#USBFoundCell"").attr(""hidden"", false);

                if (!$.trim(json)) {
                    $(""#exportToUsbErrorMessage"").html(""");
#nullable restore
#line 372 "/Views/Backup/Index.cshtml"
                                                      Write(Strings.NoUsbDeviceFound);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\");\r\n                }\r\n                else {\r\n                    $(\"#exportToUsbSuccessMessage\").html(\"");
#nullable restore
#line 374 "/Views/Backup/Index.cshtml"
                                                         Write(Strings.UsbDeviceFound);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"."");
                    $(""#startExportToUsbButton"").attr(""hidden"", false);
                }
            }
        });
    });


    $(""#fetchConfigFilesFromUsbButton"").on(""click"", function () {
        $(""#loadFromUsbErrorMessage"").html("""");
        $.ajax({
            type: 'GET',
            url: '");
#nullable restore
#line 384 "/Views/Backup/Index.cshtml"
             Write(Url.Action("GetUSBConfigfiles", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            success: function (json) {
                if (!$.trim(json)) {
                    $(""#loadFromUsbErrorMessage"").html(""");
#nullable restore
#line 387 "/Views/Backup/Index.cshtml"
                                                   Write(Strings.NoBackupFilesFoundUSB);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\");\r\n                }\r\n                else {\r\n                    $(\"#USBConfigFilesCell\").attr(\"hidden\", false);\r\n                    $(\"#startLoadConfigFilesFromUsbButton\").attr(\"hidden\", false);\r\n                    $(\"#USBConfigFilesSelectBox\").empty();\r\n                    $.each(json, function (index) {\r\n                        $(\"#USBConfigFilesSelectBox\").append($(\"<option>\").text(json[index]));\r\n                    });\r\n                }\r\n            }\r\n        });\r\n    });\r\n\r\n    $(\"#fetchConfigFilesFromSftpButton\").on(\"click\", function () {\r\n        $(\"#loadFromSftpErrorMessage\").html(\"\");\r\n        $.ajax({\r\n            type: \'GET\',\r\n            url: \'");
#nullable restore
#line 401 "/Views/Backup/Index.cshtml"
             Write(Url.Action("GetSftpConfigfiles", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            success: function (json) {
                if (!$.trim(json)) {
                    $(""#loadFromSftpErrorMessage"").html(""");
#nullable restore
#line 404 "/Views/Backup/Index.cshtml"
                                                     Write(Strings.NoBackupFilesFoundSftp);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\");\r\n                }\r\n                else {\r\n                    $(\"#USBConfigFilesCellSftp\").attr(\"hidden\", false);\r\n                    $(\"#startLoadConfigFilesFromSftpButton\").attr(\"hidden\", false);\r\n                    $(\"#USBConfigFilesSelectBoxSftp\").empty();\r\n                    $.each(json, function (index) {\r\n                        $(\"#USBConfigFilesSelectBoxSftp\").append($(\"<option>\").text(json[index]));\r\n                    });\r\n                }\r\n            },\r\n            error: function (res) {\r\n                $(\"#loadFromSftpErrorMessage\").html(res.responseText);\r\n            }\r\n        });\r\n    });\r\n\r\n    $(\"#startLoadConfigFilesFromUsbButton\").on(\"click\", function () {\r\n        $.ajax({\r\n            type: \'POST\',\r\n            url: \'");
#nullable restore
#line 421 "/Views/Backup/Index.cshtml"
             Write(Url.Action("LoadConfigFileFromUSB", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            headers: { [csrfH]: csrfT },
            data: {
                ""configFileName"": $(""#USBConfigFilesSelectBox option:selected"").val(),
                ""importSystemSpecificSettings"": $(""#importSystemSpecificSettingsFromUsbCheckbox"").is("":checked"")
            },
            success: function (result) {
                if (String(result.success) == ""true"") {
                    var response = ""Successfully imported back-up."";
                    if (String(result.restartingApplication) == ""true"") {
                        $(""#restartSectionUsb"").attr(""hidden"", false);
                        showRestartPrompt(response);
                    }
                    else {
                    showLogoutPrompt(response + "" User accounts have been reloaded, you will need to log in again"");
                    }
                }
                else
                    showLogoutPrompt(""The backup import finished with errors. Other sections may have been imported. Please check the log for ");
            WriteLiteral(@"details. You will need to log in again."");
            },
            error: function (xhr) {
                alert(xhr.responseText);
            }
        });
    });

    $(""#startLoadConfigFilesFromSftpButton"").on(""click"", function () {
        $(""#loadFromSftpErrorMessage"").html("""");
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 446 "/Views/Backup/Index.cshtml"
             Write(Url.Action("LoadConfigFileFromSftp", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            headers: { [csrfH]: csrfT },
            data: {
                ""configFileName"": $(""#USBConfigFilesSelectBoxSftp option:selected"").val(),
                ""importSystemSpecificSettings"": $(""#importSystemSpecificSettingsFromSftpCheckbox"").is("":checked"")
            },
            success: function (result) {
                if (String(result.success) == ""true"") {
                    var response = ""Successfully imported back-up."";
                    if (String(result.restartingApplication) == ""true"") {
                        showRestartPrompt(response);
                    }
                    else 
                    {
                    showLogoutPrompt(response + "" User accounts have been reloaded, you will need to log in again"");
                    }
                }
                else {
                    showLogoutPrompt(""The backup import finished with errors. Other sections may have been imported. Please check the log for details. You will need to log in again."");
                }
 ");
            WriteLiteral(@"           },
            error: function (xhr) {
                $(""#loadFromSftpErrorMessage"").html(xhr.responseText);
            }
        });
    });

    $(""#startExportToUsbButton"").on(""click"", function () {
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 473 "/Views/Backup/Index.cshtml"
             Write(Url.Action("ExportBackupToUSB", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            headers: { [csrfH]: csrfT },
            success: function (result) {
                if (String(result.success) == ""true"") {
                    alert(""Successfully stored back-up."");
                }
                else
                    alert(""An error has occurred while exporting to USB. Please check the log."");
            },
            error: function (xhr, status, error) {
                alert(xhr.responseText);
            }
        });
    });

    function getFormattedDateAsString() {
        //Takes the current date, turns it into yyyyMMdd_HHmmss
        var date = new Date();
        //var year = date.getFullYear(); //YYYY format.
        //var month = date.getMonth() + 1; //Month is 0-11, so add 1 for the human readable format. Also, month may need a leading zero to make it MM
        //var day = date.getDate(); //Day is 1-31, so may need leading zero.
        //var hours = date.getHours(); //Hours is 0-23, so may need leading zero.
        //var minutes");
            WriteLiteral(@" = date.getMinutes(); //Minutes is 0-59, so may need leading zero.
        //var seconds = date.getSeconds(); //Seconds is 0-59, so may need leading zero.
        //return '' + year + numberTwoDigits(month) + numberTwoDigits(day) + '_' + numberTwoDigits(hours) + numberTwoDigits(minutes) + numberTwoDigits(seconds);
        return '' + date.getFullYear() + numberTwoDigits((date.getMonth() + 1)) + numberTwoDigits(date.getDate()) + '_' + numberTwoDigits(date.getHours()) + numberTwoDigits(date.getMinutes()) + numberTwoDigits(date.getSeconds());
    }

    function numberTwoDigits(number) {
        //Takes a number, turns it into a string starting with zero, then returns the last two characters
        return ('0' + number).slice(-2);
    }


    function downloadData(filenameForDownload, data) {
        var textUrl = URL.createObjectURL(data);
        var element = document.createElement('a');
        element.setAttribute('href', textUrl);
        element.setAttribute('download', filenameForDownloa");
            WriteLiteral(@"d);
        element.style.display = 'none';
        document.body.appendChild(element);
        element.click();
        document.body.removeChild(element);
    }

    function uploadZip(e) {
        e.preventDefault;
        if ($('#uploadZip input')[0].files.length > 0) {

            var data = new FormData;
            data.append(""file"", $('#uploadZip input')[0].files[0]);
            data.append(""importSystemSpecificSettings"", $(""#importSystemSpecificSettingsFromFileCheckbox"").is("":checked""));
            $.ajax({
                url: '");
#nullable restore
#line 521 "/Views/Backup/Index.cshtml"
                 Write(Url.Action("ImportBackupFromZip", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                type: 'POST',
                headers: { [csrfH]: csrfT },
                data: data,
                processData: false,
                contentType: false,
                success: function (result) {
                    if (String(result.success) == ""true"") {
                        var response = ""Successfully imported back-up."";
                        if (String(result.eslSshKeyFileUsed) == ""true"") {
                            response += ' The import contained one or more SFTP configurations protected with a keyfile. These are not part of the backup for security reasons. Visit <a href=""");
#nullable restore
#line 531 "/Views/Backup/Index.cshtml"
                                                                                                                                                                                          Write(Url.Action("SftpServersStatus", "Database"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" class=\"btn btn-outline-primary\">SFTP Servers Status</a> to fix it.\'\r\n                        }\r\n                        if (String(result.restartingApplication) == \"true\") {\r\n                            showRestartPrompt(response);\r\n                        }\r\n                        else {\r\n                        showLogoutPrompt(response + \" User accounts have been reloaded, you will need to log in again\");\r\n                        }\r\n                    }\r\n                    else {\r\n                        showLogoutPrompt(\"The backup import finished with errors. Other sections may have been imported. Please check the log for details. You will need to log in again.\");\r\n                    }\r\n                },\r\n                error: function (xhr) {\r\n                    alert(xhr.responseText);\r\n                }\r\n            })\r\n        }\r\n    }\r\n        \r\n    //Used after importing a backup that installed fonts. Shows a yes-no prompt on whether you want to reload the entire application. On");
            WriteLiteral(" yes, restarts, on no or dismiss, logs you out\r\n    function showRestartPrompt(msg) {\r\n");
#nullable restore
#line 550 "/Views/Backup/Index.cshtml"
         if (DeploymentProfile.IsCloud && !EslCoreWebApplication.General.PermissionsAttribute.HasPermission(Context, Permission.Restart))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            showLogoutPrompt(msg + \" New fonts require an application restart. An administrator with restart permission can activate them. You will need to log in again.\");\r\n            return;\r\n            ");
#nullable restore
#line 553 "/Views/Backup/Index.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        msg += \" New fonts have been installed. Do you want to restart the application? (Pressing No will log you out, as an import reloads the user accounts).\";\r\n        $(\'#confirmPopupModal\').confirm({\r\n            title: \'Restart now?\',\r\n            message: msg,\r\n            confirm: \'");
#nullable restore
#line 557 "/Views/Backup/Index.cshtml"
                  Write(Strings.ButtonYes);

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n            dismiss: \'");
#nullable restore
#line 558 "/Views/Backup/Index.cshtml"
                  Write(Strings.ButtonNo);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"'
        }).on({
            confirm: function () {
                restartApplication();
            },
            dismiss: function () {
                logoutAndReload();
            }
        });
    }

    //Used after importing a backup that didn't install fonts. Shows an alert letting you know the user will be logged out, after clicking OK logs you out
    async function showLogoutPrompt(msg) {
        await alert(msg);
        logoutAndReload();
    }

    //Invalidates the current session, then does a reload of the page causing the login prompt to appear. After login, user is redirected to the current page
    function logoutAndReload() {
        $.ajax({
            url: '");
#nullable restore
#line 581 "/Views/Backup/Index.cshtml"
             Write(Url.Action("Logout", "Account"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            type: 'GET',
            success: function () {
                location.reload();
            },
            error: function (xhr) {
                if (xhr.status === 401) {
                    // Backup import may already have invalidated this session.
                    location.reload();
                    return;
                }
                alert(xhr.responseText || 'Unable to log out. Please reload the page and try again.');
            }
        });
    }

    //Will restart the entire application (not just the front-end). Restart time depends on DB size, but UI with wait page should reappear within 30 seconds. 
    function restartApplication() {
        $.ajax({
            url: '");
#nullable restore
#line 600 "/Views/Backup/Index.cshtml"
             Write(Url.Action("RestartApplication", "Backup"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            type: 'POST',
            headers: { [csrfH]: csrfT },
            success: function() {
                alert('The application is restarting, it will be back online soon.');
            },
            error: function (xhr) {
                alert(xhr.responseText);
            }
        });
    }

    $(document).ready(function () {
        let e = document.querySelectorAll('[data-bs-toggle=""popover""]');
        [...e].map(t => new bootstrap.Popover(t));
        $('#footer').addClass('m-l-220');
        updateNavbar();
    });

    $(window).resize(function () {
        if ($('.collapseButton').data('collapsed') == false) {
            updateNavbar();
        }
    });
</script>

<style>
    html, body {
        height: 100%;
        margin: 0;
    }

    span {
        white-space: nowrap;
    }

    p {
        margin-bottom: 5px;
    }

    textarea,
    input[type=""text""] {
        border: 1px solid #cccccc;
        padding-left: 10px;
    }    

    ");
            WriteLiteral("@media (max-width: 1550px) {\r\n        body {\r\n            font-size: 15px;\r\n        }\r\n    }\r\n\r\n    ");
            WriteLiteral("@media (max-width: 1200px) {\r\n        .text-info {\r\n            font-size: 21px;\r\n        }\r\n\r\n        body {\r\n            font-size: 14px;\r\n        }\r\n    }\r\n\r\n    ");
            WriteLiteral("@media (max-width: 600px) {\r\n        .text-info {\r\n            font-size: 18px;\r\n        }\r\n\r\n        body {\r\n            font-size: 13px;\r\n        }\r\n    }\r\n\r\n    .separatedTable {\r\n        border-collapse: separate;\r\n        border-spacing: 20px 15px;\r\n    }\r\n\r\n    th {\r\n        font-size: 14px;\r\n    }\r\n\r\n    .main {\r\n        font-size: 20px; /* Increased text to enable scrolling */\r\n        padding: 0px 10px;\r\n    }\r\n</style>");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<global::Mivanix.EslControl.ImportExportHelper.BackUpSettings> Html { get; private set; } = default!;
        #nullable disable
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #nullable restore
    }
}
#pragma warning restore 1591
