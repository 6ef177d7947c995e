#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared__SoftwareInfoAndUpdatePartial), @"mvc.1.0.view", @"/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    #line default
    using Microsoft.AspNetCore.Html;

    #line default
#nullable restore
    using Microsoft.AspNetCore.Mvc.Rendering;

#nullable disable
#nullable restore
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

#nullable disable
    using global::Microsoft.AspNetCore.Http;

    #line default
#nullable restore
    using Microsoft.AspNetCore.Mvc;

#nullable disable
#nullable restore
    using Microsoft.AspNetCore.Razor.TagHelpers;

#nullable disable
    using EslCoreWebApplication;

    #line default
#nullable restore
    using System;

#nullable disable
#nullable restore

#nullable disable

    #line default
#nullable restore
    using System.Threading.Tasks;

#nullable disable
#nullable restore
    using Newtonsoft.Json;

#nullable disable
#nullable restore
    using Microsoft.AspNetCore.SignalR;

#nullable disable
#nullable restore
    using Microsoft.AspNetCore.Localization;

#nullable disable

#nullable restore
#line (1,2)-(1,17) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
using System.Runtime.InteropServices;

#line default
#line hidden
#nullable disable
#nullable restore
#line (2,2)-(2,20) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
using System.Reflection;

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,2)-(3,36) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
using EslCoreWebApplication.General;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,2)-(5,22) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
using Mivanix.EslControl;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,2)-(6,44) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
using Mivanix.EslControl.Languages;

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,44) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
using Mivanix.EslControl.Properties;

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,36) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
using EslCoreWebApplication;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"43e3cc9b5ef8a2e18d2be5ee5ac20dede77f287bb0a720dcbd4db9f692dbf080", @"/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared__SoftwareInfoAndUpdatePartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mivanix.EslControl.SystemPermissions>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("firmwareFile"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("onclick", new global::Microsoft.AspNetCore.Html.HtmlString("resetFirmwareUpdateFile()"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n<div class=\"card\">\r\n    <div class=\"card-header\">\r\n        <h3 class=\"m-0\"> ");
#nullable restore
#line (13,27)-(13,84) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
Write(Strings.GroupBoxSoftwareInfo);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h3>\r\n    </div>\r\n    <div class=\"card-body\">\r\n        <table>\r\n            <tbody>\r\n");
#nullable restore
#line (18,17)-(18,50) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                 if (SystemHelper.HostedOnEBS50)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <tr>\r\n                        <th>Firmware Version: </th>\r\n                        <td>");
#nullable restore
#line (21,28)-(21,79) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                       Write(Mivanix.EslControl.EslNetworkController.HostInformation.Version);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                    </tr>\r\n");
#nullable restore
#line (23,18)-(23,24) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                <tr>\r\n                    <th>Application version: </th>\r\n                    <td>");
#nullable restore
#line (26,30)-(26,120) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                   Write(Assembly.GetAssembly(typeof(Program))!.GetName().Version?.ToString());

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                </tr>\r\n");
#nullable restore
#line (28,17)-(28,50) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                 if (!SystemHelper.HostedOnEBS50)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <tr>\r\n                        <th>Platform: </th>\r\n                        <td>");
#nullable restore
#line (31,28)-(31,65) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                       Write(RuntimeInformation.RuntimeIdentifier);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                    </tr>\r\n");
#nullable restore
#line (33,18)-(33,24) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </tbody>\r\n        </table>\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line (40,2)-(40,48) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
 if (SystemUpdateHelper.BuiltInUpdateCheckEnabled)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line (41,2)-(41,93) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
     if (Model.FirmwareUpdatePermission || !SystemHelper.HostedOnEBS50)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"m-b-20\"></div>\r\n");
            WriteLiteral("    <div class=\"card\">\r\n        <div class=\"card-header\">\r\n            <h3 class=\"m-0\">");
#nullable restore
#line (50,30)-(50,65) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                       Write(Strings.UpdateFirmware);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <i class=\"spinner m-l-10\"></i></h3>\r\n        </div>\r\n\r\n        <div class=\"card-body\">\r\n            <!-- SETTINGS -->\r\n            <table>\r\n                <tbody>\r\n");
#nullable restore
#line (59,25)-(59,58) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     if(Model.ViewGlobalSettingsPermission)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <tr>\r\n                            <th>Check for update daily:</th>\r\n                            <td>\r\n                                <label class=\"switch switch-text switch-pill switch-info m-b-0\">\r\n                                    <input id=\"software-midnight-check-box\"\r\n                                           type=\"checkbox\"\r\n                                           class=\"switch-input\"\r\n                                           onchange=\"toggleSoftwareMidnightCheck()\"\r\n                                           ");
#nullable restore
#line (69,44)-(69,110) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                      Write(Settings.Default.SoftwareVersionMidnightCheckEnabled ? "checked" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                           ");
#nullable restore
#line (70,44)-(70,113) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                      Write(!Model.ChangeGlobalSettingsPermission ? "disabled" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(" />\r\n\r\n                                    <span class=\"switch-label\"\r\n                                          data-on=\"");
#nullable restore
#line (73,48)-(73,84) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                              Write(Strings.WebAppSwitchOn);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"\r\n                                          data-off=\"");
#nullable restore
#line (74,48)-(74,85) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                               Write(Strings.WebAppSwitchOff);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"></span>\r\n\r\n                                    <span class=\"switch-handle\"></span>\r\n                                </label>\r\n\r\n                                <i class=\"fas fa-question-circle text-info m-l-10\"\r\n                                    data-bs-toggle=\"popover\"\r\n                                    data-bs-trigger=\"hover focus\"\r\n                                    data-bs-content=\"This option enables your device to check every day at midnight for an available update. If there is one, you\'ll get a notification on your next visit to ESL Web Server.\"\r\n                                   data-bs-custom-class=\"popover-ose\">\r\n                               </i>\r\n                            </td>\r\n                        </tr>\r\n");
#nullable restore
#line (84,26)-(84,32) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line (85,21)-(85,54) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     if (SystemHelper.HostedOnEBS50)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <tr>\r\n                            <th>Download update automatically:</th>\r\n                            <td>\r\n                                <label class=\"switch switch-text switch-pill switch-info m-b-0\">\r\n                                    <input id=\"software-auto-download-box\"\r\n                                           type=\"checkbox\"\r\n                                           class=\"switch-input\"\r\n                                           onchange=\"toggleSoftwareAutoDownload()\"\r\n                                           ");
#nullable restore
#line (95,44)-(95,104) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                      Write(Settings.Default.SoftwareAutomaticDownloadEnabled ? "checked" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                           ");
#nullable restore
#line (96,44)-(96,109) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                      Write(!Model.SystemSettingsPermission ? "disabled" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(" />\r\n\r\n                                    <span class=\"switch-label\"\r\n                                          data-on=\"");
#nullable restore
#line (99,48)-(99,84) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                              Write(Strings.WebAppSwitchOn);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"\r\n                                          data-off=\"");
#nullable restore
#line (100,48)-(100,85) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                               Write(Strings.WebAppSwitchOff);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"></span>\r\n\r\n                                    <span class=\"switch-handle\"></span>\r\n                                </label>\r\n\r\n                                <i class=\"fas fa-question-circle text-info m-l-10\"\r\n                                    data-bs-toggle=\"popover\"\r\n                                    data-bs-trigger=\"hover focus\"\r\n                                    data-bs-content=\"Allow automatic downloads when this page opens or a daily check runs. After using Check online, select Download update to start the download. An update is typically around 225MB in size.\"\r\n                                    data-bs-custom-class=\"popover-ose\">\r\n                               </i>\r\n                            </td>\r\n                        </tr>\r\n");
#nullable restore
#line (110,26)-(110,32) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    <tr id=\"firmwareOnlineCheckRow\" ");
#nullable restore
#line (112,53)-(112,95) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                 Write(Model.ViewGlobalSettingsPermission ? "" : "hidden");

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n                        <td>\r\n                            <button id=\"checkBtn\" type=\"button\" class=\"btn btn-primary m-t-10\" onclick=\"checkForUpdate()\">Check online</button>\r\n");
#nullable restore
#line (115,33)-(115,66) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                             if (SystemHelper.HostedOnEBS50)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <button id=\"downloadUpdateBtn\" type=\"button\" class=\"btn btn-primary m-t-10\" onclick=\"downloadUpdate()\" hidden>Download update</button>\r\n                                <button id=\"installBtn\" type=\"button\" class=\"btn btn-success m-t-10\" onclick=\"startMenderUpdate()\" hidden>Start installation</button>\r\n");
#nullable restore
#line (118,34)-(118,40) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n\r\n            <div class=\"mt-3\">\r\n                <div class=\"bad\" id=\"firmwareUpdateErrorMessage\"></div>\r\n                <div class=\"good\" id=\"firmwareUpdateSuccessMessage\"></div>\r\n                <div class=\"good\" id=\"versiontxtcontents\"></div>\r\n            </div>\r\n\r\n");
#nullable restore
#line (128,17)-(128,100) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
             if (SystemHelper.HostedOnEBS50 && Model.FirmwareUpdatePermission)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <!-- ACTIONS -->\r\n                <table>\r\n                    <tbody>\r\n                        <tr id=\"firmwareUploadMenderRow\">\r\n                            <th>Upload Mender image:</th>\r\n                            <td>\r\n                                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "43e3cc9b5ef8a2e18d2be5ee5ac20dede77f287bb0a720dcbd4db9f692dbf08023705", async() => {
                WriteLiteral("\r\n                                    <div class=\"custom-file-upload-container\">\r\n                                        <label for=\"menderFileInput\" class=\"btn btn-info\">\r\n                                            ");
#nullable restore
#line (144,48)-(144,95) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                       Write(Strings.UploadImage);

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                                            <input autocomplete=""off""
                                                   type=""file""
                                                   name=""file""
                                                   accept="".mender""
                                                   onchange=""firmwareUpdateFileImported(event)""
                                                   id=""menderFileInput""
                                                   data-esl-texttarget=""menderFilePath"") />
                                        </label>

                                        <div class=""path-container"">
                                            <p id=""menderFilePath"" class=""text-truncate""></p>
                                        </div>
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
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                            </td>
                        </tr>

                        <tr id=""firmwareUploadProgressRow"" hidden>
                            <th>Upload progress:</th>
                            <td>
                                <progress id=""firmwareUploadProgressBar""
                                          value=""0""
                                          max=""100"">
                                    0%
                                </progress>
                            </td>
                        </tr>

                        <tr id=""USBMenderFetchRow"">
                            <th>");
#nullable restore
#line (167,33)-(167,84) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                           Write(Strings.FetchMenderImageUSB);

#line default
#line hidden
#nullable disable
            WriteLiteral(@":</th>
                            <td>
                                <button class=""btn btn-primary""
                                        id=""fetchMenderImagesFromUSBButton"")>
                                    ");
#nullable restore
#line (170,36)-(170,63) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                               Write(Strings.ButtonFetch);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                </button>
                            </td>
                        </tr>

                        <tr id=""USBMenderImagesRow"" hidden>
                            <th>");
#nullable restore
#line (175,33)-(175,92) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                           Write(Strings.SelectUSBMenderImage);

#line default
#line hidden
#nullable disable
            WriteLiteral(@":</th>
                            <td>
                                <select class=""form-select""
                                        id=""USBMenderImagesSelectBox"")>
                                </select>
                            </td>
                        </tr>

                        <tr id=""startUSBMenderImageFirmwareUpdateRow"" hidden>
                            <th>Start USB update:</th>
                            <td>
                                <button class=""btn btn-primary""
                                        id=""startUSBMenderImageFirmwareUpdateButton"")>
                                    ");
#nullable restore
#line (189,36)-(189,65) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                               Write(Strings.ButtonApply);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                </button>
                            </td>
                        </tr>

                        <tr id=""firmwareUpdateRebootRow"" hidden>
                            <th>Reboot:</th>
                            <td>
                                <button class=""btn btn-primary""
                                        id=""firmwareUpdateRebootButton"")>
                                    ");
#nullable restore
#line (199,36)-(199,65) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                               Write(Strings.ButtonApply);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </button>\r\n                            </td>\r\n                        </tr>\r\n                    </tbody>\r\n                </table>\r\n");
#nullable restore
#line (205,17)-(205,24) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n         <div id=\"rebootToInstallModal\" class=\"modal fade\">\r\n            <div class=\"modal-dialog\">\r\n                <div class=\"modal-content\">\r\n                    <div class=\"modal-header\">\r\n                        <i class=\"fas fa-power-off text-danger fa-lg m-r-10 m-t-5\"></i>\r\n                        <h4 class=\"modal-title\">Reboot</h4>\r\n                        <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\"></button>\r\n                    </div>\r\n                    <div class=\"modal-body\">\r\n                        <p>");
#nullable restore
#line (216,29)-(216,65) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                      Write(Strings.Rebooting);

#line default
#line hidden
#nullable disable
            WriteLiteral(".</p>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
#nullable restore
#line (221,2)-(221,9) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
    }
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<script>\r\n    $(document).ready(function () {\r\n        let e = document.querySelectorAll(\'[data-bs-toggle=\"popover\"]\');\r\n        [...e].map(t => new bootstrap.Popover(t));\r\n    });\r\n\r\n");
#nullable restore
#line (232,11)-(232,32) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
if (Model.FirmwareUpdatePermission || !SystemHelper.HostedOnEBS50) {

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        function toggleSoftwareMidnightCheck() {\r\n            $.ajax({\r\n                type: \'POST\',\r\n                url: \'");
#nullable restore
#line (239,23)-(239,76) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                 Write(Url.Action("SetMidnightCheck", "Advanced"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n                data: { \'setting\': $(\'#software-midnight-check-box\').prop(\'checked\') },\r\n                headers: { [csrfH]: csrfT },\r\n                error: function (xhr) {\r\n                    alert(xhr.responseText);\r\n                }\r\n            });\r\n        }\r\n        ");
#nullable restore
#line (247,11)-(247,17) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (249,2)-(249,48) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
 if (SystemUpdateHelper.BuiltInUpdateCheckEnabled)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line (250,2)-(250,93) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
     if (Model.FirmwareUpdatePermission || !SystemHelper.HostedOnEBS50)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        document.addEventListener('DOMContentLoaded', function () {
            if ($('#software-auto-download-box').prop('checked')) {
                downloadUpdate(true);
            } else {
                checkForUpdate(true);
            }
        });

        function checkForUpdate(automatic = false) {
            return requestFirmwareUpdateStatus('");
#nullable restore
#line (264,49)-(264,99) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                         Write(Url.Action("CheckForUpdate", "Advanced"));

#line default
#line hidden
#nullable disable
            WriteLiteral("?automatic=' + automatic);\r\n        }\r\n\r\n        function downloadUpdate(automatic = false) {\r\n            return requestFirmwareUpdateStatus('");
#nullable restore
#line (268,49)-(268,103) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                         Write(Url.Action("DownloadUpdate", "Advanced"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"', {
                method: 'POST',
                headers: { [csrfH]: csrfT },
                body: new URLSearchParams({ automatic })
            });
        }

        async function requestFirmwareUpdateStatus(url, options = {}) {
            const buttons = $('#checkBtn, #downloadUpdateBtn, #installBtn');
            const status = $('#versiontxtcontents').prop('hidden', false);
            buttons.prop('disabled', true);
            showSpinner();

            try {
                const response = await fetch(url, { cache: 'no-store', ...options });
                if (!response.ok || response.redirected) {
                    throw new Error('Unexpected firmware update response');
                }

                const downloadAvailable = response.headers.get('X-Firmware-Download-Available') === 'true';
                $('#downloadUpdateBtn').prop('hidden', !downloadAvailable);

                status.removeClass('bad').addClass('good');
                if (response.status ");
            WriteLiteral("=== 204) {\r\n                    status.text(\'No update available, you are using the latest version!\');\r\n                } else {\r\n                    const message = await response.text();\r\n                    if (response.headers.get(\'Content-Type\')?.startsWith(\'text/html\')) {\r\n                        status.html(message);\r\n                    } else {\r\n                        status.text(message);\r\n                    }\r\n                }\r\n\r\n                const installReady = response.status === 200;\r\n                $(\'#installBtn\').prop(\'hidden\', !installReady);\r\n                $(\'#USBMenderFetchRow, #firmwareUploadMenderRow\').prop(\'hidden\', installReady || response.status === 201);\r\n            } catch {\r\n                status.removeClass(\'good\').addClass(\'bad\').text(\'Unable to get firmware update status. Please try again.\');\r\n            } finally {\r\n                buttons.prop(\'disabled\', false);\r\n                hideSpinner();\r\n            }\r\n        }\r\n        ");
#nullable restore
#line (298,11)-(298,17) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
    }
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    function showSpinner() {\r\n        document.body.classList.add(\'manualloading\'); //There is no listener for fetch, as there is no event associated.\r\n    }\r\n\r\n    function hideSpinner() {\r\n        document.body.classList.remove(\'manualloading\');\r\n    }\r\n\r\n");
#nullable restore
#line (309,6)-(309,103) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
    if (SystemUpdateHelper.BuiltInUpdateCheckEnabled && SystemHelper.HostedOnEBS50 && Model.FirmwareUpdatePermission)
{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            function toggleSoftwareAutoDownload() {
                const checkbox = $('#software-auto-download-box');
                const enabled = checkbox.prop('checked');
                checkbox.prop('disabled', true);
                $.ajax({
                    type: 'POST',
                    url: '");
#nullable restore
#line (322,27)-(322,82) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     Write(Url.Action("SetSoftwareAutoDownload", "Advanced"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    data: { 'setting': enabled },
                    headers: { [csrfH]: csrfT },
                    error: function (xhr) {
                        checkbox.prop('checked', !enabled);
                        alert(xhr.responseText);
                    },
                    complete: function () {
                        checkbox.prop('disabled', false);
                    }
                });
            }

            function resetFirmwareUpdateFile() {
                $(""#firmwareUpdateFile"").val("""");
            }
            ");
#nullable restore
#line (337,13)-(337,19) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (339,2)-(339,95) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
 if (SystemHelper.HostedOnEBS50 && Model.FirmwareUpdatePermission)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            $(\"#fetchMenderImagesFromUSBButton\").on(\"click\", function () {\r\n                $(\"#firmwareUpdateSuccessMessage\").html(\"\");\r\n                $(\"#firmwareUpdateErrorMessage\").html(\"\");\r\n                $.ajax({\r\n                    type: \'GET\',\r\n                    url: \'");
#nullable restore
#line (349,27)-(349,78) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     Write(Url.Action("GetUSBMenderImages", "System"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n                    success: function (json) {\r\n                        if (!$.trim(json)) {\r\n                            $(\"#firmwareUpdateErrorMessage\").html(\"");
#nullable restore
#line (352,68)-(352,114) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                            Write(Strings.NoMenderImagesFoundUSB);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\");\r\n                        }\r\n                        else {\r\n                            $(\"#USBMenderImagesRow\").attr(\"hidden\", false);\r\n                            $(\"#startUSBMenderImageFirmwareUpdateRow\").attr(\"hidden\", false);\r\n                            $(\"#USBMenderImagesSelectBox\").empty();\r\n                            $.each(json, function (index) {\r\n                                $(\"#USBMenderImagesSelectBox\").append(\"");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "43e3cc9b5ef8a2e18d2be5ee5ac20dede77f287bb0a720dcbd4db9f692dbf08043747", async() => {
                WriteLiteral(@""" + $('<div>').text(json[index]).html() + """);
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@""");
                            });
                        }
                    }
                });
            });

            $(""#startUSBMenderImageFirmwareUpdateRow"").on(""click"", function () {
                $(""#firmwareUpdateSuccessMessage"").html(""");
#nullable restore
#line (365,61)-(365,104) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                   Write(Strings.FirmwareUpdating);

#line default
#line hidden
#nullable disable
            WriteLiteral(@".."");
                $(""#firmwareUpdateErrorMessage"").html("""");
                $(""#firmwareUpdateRebootRow"").attr(""hidden"", true);
                $('#firmwareOnlineCheckRow').attr('hidden', true);
                $('#firmwareUploadMenderRow').attr('hidden', true);
                $.ajax({
                    type: 'POST',
                    url: '");
#nullable restore
#line (371,27)-(371,110) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     Write(Url.Action("FirmwareUpdateFromUSBFile", "System"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    headers: { [csrfH]: csrfT },
                    data: {
                        ""firmwareFileName"": $(""#USBMenderImagesSelectBox option:selected"").val()
                    },
                    success: function (json) {
                        if (json.item1 == ""success"") {
                            $(""#firmwareUpdateSuccessMessage"").html(""");
#nullable restore
#line (378,72)-(378,126) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                       Write(Strings.FirmwareUpdateCompleted);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\");\r\n                            $(\"#firmwareUpdateRebootRow\").attr(\"hidden\", false);\r\n                        }\r\n                        else if (json.item1 == \"updating\") {\r\n                            $(\"#firmwareUpdateErrorMessage\").html(\"");
#nullable restore
#line (381,69)-(381,126) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                            Write(Strings.FirmwareUpdateInProgress);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\");\r\n                            $(\"#firmwareUpdateSuccessMessage\").html(\"\");\r\n                        }\r\n                        else {\r\n                            $(\"#firmwareUpdateErrorMessage\").html(json.item2);\r\n                            $(\"#firmwareUpdateSuccessMessage\").html(\"\");\r\n                        }\r\n                    }\r\n                });\r\n            });\r\n\r\n            var firmwareFiles;\r\n            var chunkSize = 1048576; //1 MB\r\n            var reader = new FileReader();\r\n            var firmwareData;\r\n            var currentHashValue;\r\n\r\n            function firmwareUpdateFileImported(e) {\r\n                e.preventDefault();\r\n                $(\"#firmwareUpdateRebootRow\").attr(\"hidden\", true);\r\n                if ($(\'#firmwareFile input\')[0].files.length > 0) {\r\n                    $(\"#menderFilePath\").attr(\"title\", $(\'#firmwareFile input\')[0].files[0].name);\r\n                    reader.readAsArrayBuffer($(\'#firmwareFile input\')[0].files[0]);\r\n                    reader.onload = function () {\r\n                        firmwareData = reader.result;\r\n                        reader = null;\r\n\r\n                        beginUploadFirmware();\r\n                    };\r\n                }\r\n            }\r\n\r\n            function beginUploadFirmware() {\r\n                $.ajax({\r\n                    url: \'");
#nullable restore
#line (408,26)-(408,100) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     Write(Url.Action("BeginUploadFirmware", "System"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    type: 'POST',
                    headers: { [csrfH]: csrfT },
                    success: function (json) {
                        $('#firmwareUploadProgressRow').removeAttr('hidden');
                        $('#USBMenderFetchRow').attr('hidden', true);
                        $('#firmwareOnlineCheckRow').attr('hidden', true);
                        $('#firmwareUploadProgressRow').val(' 0% ');
                        $('#firmwareUpdateErrorMessage').html('');
                        $('#firmwareUpdateSuccessMessage').html('');
                        if (json == 'updating')
                            $('#firmwareUpdateErrorMessage').html('");
#nullable restore
#line (421,65)-(421,122) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                               Write(Strings.FirmwareUpdateInProgress);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\');\r\n                        else {\r\n                            reader = new FileReader();\r\n                            currentHashValue = 0;\r\n                            uploadFirmware(0);\r\n                        }\r\n                    },\r\n                });\r\n            }\r\n\r\n            function uploadFirmware(fileIdx, attempt = 0) {\r\n                if (fileIdx >= firmwareData.byteLength) {\r\n                    startMenderUpdate();\r\n                    return;\r\n                }\r\n\r\n                var slicedFirmwareData = firmwareData.slice(fileIdx, fileIdx + chunkSize);\r\n                var bytes = new Uint8Array(slicedFirmwareData);\r\n\r\n                var binary = \"\";\r\n                for (var i = 0; i ");
            Write(new Microsoft.AspNetCore.Html.HtmlString("<"));
            WriteLiteral(@"bytes.byteLength; i++)
                binary += String.fromCharCode(bytes[i]);

                var b64encoded = btoa(binary);

                var fd = new FormData;
                fd.append(""contents"", b64encoded);

                $.ajax({
                    url: '");
#nullable restore
#line (444,26)-(444,95) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     Write(Url.Action("UploadFirmware", "System"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    type: 'POST',
                    headers: { [csrfH]: csrfT },
                    data: fd,
                    contentType: false,
                    processData: false,
                    success: function (json) {
                        let expectedHash = currentHashValue;
                        for (var i = 0; i ");
            Write(new Microsoft.AspNetCore.Html.HtmlString("<"));
            WriteLiteral(@"bytes.byteLength; i++) {
                            expectedHash = (256 * expectedHash + bytes[i]) % 1000000007;
                        }

                        if(expectedHash === json.item1) {
                            currentHashValue = expectedHash;
                            var until = Math.min(firmwareData.byteLength, fileIdx + chunkSize);
                            var progress = (until / firmwareData.byteLength) * 100;
                            $(""#firmwareUploadProgressBar"").val(progress);
                            uploadFirmware(fileIdx + chunkSize);
                        } else if (attempt ");
            Write(new Microsoft.AspNetCore.Html.HtmlString("<"));
            WriteLiteral(@" 3) {
                            console.warn(`Chunk hash mismatch at index ${fileIdx}. Retrying...`);
                            uploadFirmware(fileIdx, attempt + 1);
                        } else {
                            $(""#firmwareUpdateErrorMessage"").html(""");
#nullable restore
#line (466,74)-(466,127) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                       Write(Strings.CorruptedFirmwareDataDetected);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"."");
                        }
                    },
                    error: function (xhr, status, error) {
                        const errMsg = xhr.responseText || ""Unknown error during upload"";
                        if(attempt ");
            Write(new Microsoft.AspNetCore.Html.HtmlString("<"));
            WriteLiteral(@" 3) {
                            console.warn(`Uploading chunk failed [${status}]: ${errMsg}. Retrying...`);
                            uploadFirmware(fileIdx, attempt + 1);
                        } else {
                            $(""#firmwareUpdateErrorMessage"").html(`Upload failed: ${errMsg}`);
                        }
                    }
                });
            }

            function startMenderUpdate() {
                const onlineButtons = $('#checkBtn, #downloadUpdateBtn');
                let installationCompleted = false;
                $(""#firmwareUpdateSuccessMessage"").html(""");
#nullable restore
#line (481,61)-(481,119) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                   Write(Strings.FirmwareInstallationStarted);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"."");
                $('#versiontxtcontents').html('').attr('hidden', true); //clear out the text and hide the box
                $('#installBtn').attr('disabled', true);
                onlineButtons.prop('disabled', true);
                $.ajax({
                    url: '");
#nullable restore
#line (485,26)-(485,97) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     Write(Url.Action("StartFirmwareInstall", "System"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    type: 'POST',
                    headers: { [csrfH]: csrfT },
                    success: function (json) {
                        if (json.item1 == ""success"") {
                            installationCompleted = true;
                            $(""#firmwareUpdateSuccessMessage"").html(""");
#nullable restore
#line (490,72)-(490,126) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                                                       Write(Strings.FirmwareUpdateCompleted);

#line default
#line hidden
#nullable disable
            WriteLiteral(".\");\r\n                            $(\"#firmwareUpdateRebootRow\").attr(\"hidden\", false);\r\n                        }\r\n                        else {\r\n                            $(\"#firmwareUploadProgressRow\").attr(\"hidden\", true);\r\n                            $(\"#firmwareUpdateSuccessMessage\").html(\"\");\r\n                            $(\"#firmwareUpdateErrorMessage\").html(json.item2);\r\n                        }\r\n                    },\r\n                    complete: function () {\r\n                        if (!installationCompleted)\r\n                            onlineButtons.prop(\'disabled\', false);\r\n                    }\r\n                });\r\n            }\r\n\r\n            function clearFirmwareTempAndReboot() {\r\n                $(\'#rebootToInstallModal\').modal(\"show\");\r\n\r\n                $.ajax({\r\n                    type: \"POST\",\r\n                        url: \'");
#nullable restore
#line (508,27)-(508,98) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
                     Write(Url.Action("ClearFirmwareFolderAndReboot", "System"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
                    headers: { [csrfH]: csrfT },
                    dataType: ""json"",
                    success: function () {
                    }
                });
            }

            $(""#firmwareUpdateRebootButton"").on(""click"", function () {
                clearFirmwareTempAndReboot();
            });
        ");
#nullable restore
#line (523,9)-(523,15) "/Views/Shared/_SoftwareInfoAndUpdatePartial.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("</script>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mivanix.EslControl.SystemPermissions> Html { get; private set; }
    }
}
#pragma warning restore 1591
