/*
 * Renders the Cloud settings page from a CloudConfigViewModel: a header, an error banner when
 * posting is on but the last post failed, a settings form, three modal dialogs, and the client
 * script that drives them. Whether the model already holds a system API key decides two things:
 * whether the system name is locked behind an edit button, and whether the page offers Apply or
 * Save. The script posts the form to SaveSettings or UpdateSettings. It walks the rename modal
 * through IsAlive, key check, name check and rename calls in turn. When a modal closes it either
 * reloads the page or resets the modals, based on one flag that both modals share.
 */
using EslCoreWebApplication.Controllers;
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mivanix.EslControl.Languages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EslControl = Mivanix.EslControl;
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Cloud_Index), @"mvc.1.0.view", @"/Views/Cloud/Index.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    /// <summary>
    /// Razor page typed to CloudConfigViewModel. Model and the injected helper properties are set
    /// before ExecuteAsync runs, and ExecuteAsync writes the whole page top to bottom in one pass.
    /// </summary>
    internal sealed class Views_Cloud_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<EslCoreWebApplication.Models.CloudConfigViewModel>
    {
        /// <summary>
        /// Context of the form tag helper while it is open. Begin assigns it and End restores the
        /// enclosing context, so the two calls must stay paired around the form.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily created scope manager below. It stays null until the form
        /// is first opened.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager;
        /// <summary>
        /// The two form helpers are created fresh on each render and attached to the form's
        /// execution context.
        /// </summary>
        private Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        /// <summary>
        /// Created on first use and wired to the page's writing-scope callbacks. This lets the form
        /// body's writes be captured into a buffer instead of going straight to the response.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager { get => __backed__tagHelperScopeManager ?? (__backed__tagHelperScopeManager = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope)); }
        /// <summary>
        /// Writes the page in document order. Moving a Write or WriteLiteral call moves that markup
        /// or script in the output.
        /// </summary>
        public async override System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Stores the localized page title in ViewData under "Title", where a layout can read
            // it.
            ViewData["Title"] = EslControl.Languages.Strings.Cloud;
            // A null, empty or whitespace-only key counts as no existing connection. The flag is
            // read again for the system name field and for the Save/Apply button.
            var existingConnectionPresent = !string.IsNullOrWhiteSpace(this.Model.SystemApiKey);
            
            WriteLiteral("\r\n");
            // Writes the _PrettyConfirm partial with an empty string as its model, ahead of the
            // rest of the page.
            Write(await Html.PartialAsync("_PrettyConfirm", string.Empty));

            WriteLiteral("\r\n\r\n<div>\r\n    <div style=\"display: inline-block;\">\r\n        <h1>");
            Write(EslControl.Languages.Strings.Cloud);

            // The Settings link opens #cloudSettingsModal through Bootstrap data attributes alone,
            // with no script call.
            WriteLiteral("</h1>\r\n    </div>\r\n\r\n    <div data-bs-toggle=\"modal\" data-bs-target=\"#cloudSettingsModal\" class=\"m-l-50\" style=\"display: inline-block; cursor:pointer\">\r\n        <div style=\"display: flex; align-items: center; vertical-align: middle;\">\r\n            <p><i class=\"fas fa-cog fa-lg\"></i> ");
            Write(EslControl.Languages.Strings.Settings);

            WriteLiteral("</p>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<hr>\r\n\r\n");
            // The banner shows only when posting is enabled in the model and
            // CloudCommController.PostingSuccesfull is false. Because those members are static,
            // every request sees the same value. For example, Active true with PostingSuccesfull
            // false shows the message; Active false never does.
            if (this.Model.Active && !CloudCommController.PostingSuccesfull)
            {

            WriteLiteral("    <div class=\"alert alert-danger alert-dismissible\" role=\"alert\">\r\n        <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\"><span aria-hidden=\"true\"></span></button>\r\n        ");
            // Write HTML-encodes the string, so markup in the stored message appears as text in
            // the banner.
            Write(CloudCommController.PostingUnsuccesfullMessage);

            WriteLiteral("\r\n    </div>\r\n");
            }

            WriteLiteral("\r\n");
            // Opens the form. The lambda is the form's body, but it does not run here; it runs
            // later, inside a buffered writing scope, when the tag helpers ask for their content.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "d7b6fdfc5f2b9dfbf83a98c013ddb35f74da5f44de2c578a7ba78872212c35148455", async() => {
                WriteLiteral(@"
    <div class=""mb-3 row"">
        <label for=""Active"" class=""col-sm-4 col-form-label"">");
                Write(EslControl.Languages.Strings.LabelCloudActivatePosting);

                WriteLiteral(@"</label>
        <div class=""col-sm-8"">
            <label class=""switch switch-default switch-pill switch-info"">
                ");
                // CheckBoxFor renders the checkbox plus a hidden "false" input with the same name,
                // so an unchecked box still posts a value for Active.
                Write(Html.CheckBoxFor(Model => Model.Active, new { @class = "switch-input" }));

                WriteLiteral(@"
                <span class=""switch-label""></span>
                <span class=""switch-handle""></span>
            </label>
        </div>
    </div>
    <div class=""mb-3 row"">
        <label for=""CloudDashboardEndPoint"" class=""col-sm-4 col-form-label"">");
                Write(EslControl.Languages.Strings.LabelCloudEndpoint);

                WriteLiteral("</label>\r\n        <div class=\"col-sm-8\">\r\n            ");
                // TextBoxFor uses the property name as both id and name. The rename script finds
                // this box by an id built with nameof(Model.CloudDashboardEndpoint).
                Write(Html.TextBoxFor(Model => Model.CloudDashboardEndpoint, new { @class = "form-control" }));

                WriteLiteral("\r\n        </div>\r\n    </div>\r\n    <div class=\"mb-3 row\">\r\n        <label for=\"CloudDashboardDefaultApiKey\" class=\"col-sm-4 col-form-label\">");
                Write(EslControl.Languages.Strings.LabelCloudDefaultApiKey);

                WriteLiteral("</label>\r\n        <div class=\"col-sm-8\">\r\n            ");
                // On every key release, the script's checkApiKey shows or clears a warning under
                // the box. isGuid rejects falsy input, then requires a match of the GUID pattern
                // and no match of the all-zeros pattern. The warning never stops the form from
                // being posted.
                Write(Html.TextBoxFor(Model => Model.CloudDashboardDefaultApiKey, new { @class = "form-control", onkeyup = "checkApiKey(this.value)" }));

                WriteLiteral(@"
            <span id=""apiKeyValidation"" class=""text-danger""></span>
        </div>
    </div>
    <div class=""mb-3 row"">
        <label for=""PostInterval"" class=""col-sm-4 col-form-label"">");
                Write(EslControl.Languages.Strings.LabelCloudPostInterval);

                WriteLiteral("</label>\r\n        <div class=\"col-sm-8\">\r\n            <div class=\"input-group\" id=\"PostInterval\">\r\n");
                // The poll interval is stored as a TimeSpan but shown as a number plus a unit, so
                // the code below chooses the display unit.
                TimeSpan timeUntilNextPoll = Model.TimeUntilNextPoll;
                // Entries run from the smallest unit to the largest, and each value is the whole
                // interval expressed in that unit.
                var timePassedDict = new Dictionary<string, double>
                {
                    {"Seconds", timeUntilNextPoll.TotalSeconds},
                    {"Minutes", timeUntilNextPoll.TotalMinutes},
                    {"Hours", timeUntilNextPoll.TotalHours},
                    {"Days", timeUntilNextPoll.TotalDays},
                    {"Weeks", timeUntilNextPoll.TotalDays / 7}
                };
                // Keeps the units whose value is a whole number and takes the last one, which is
                // the largest such unit in insertion order. For example, 7200 seconds gives
                // Seconds 7200, Minutes 120, Hours 2, Days 0.083…, so Hours wins with 2. Fourteen
                // days gives Weeks with 2. A zero interval makes every value 0, so Weeks with 0 is
                // chosen.
                var biggestUnitPassed = timePassedDict.Where(p => (int)p.Value == p.Value).Last();

                WriteLiteral("                <input id=\"freqNumber\"");
                // Begins the value attribute of #freqNumber, which receives the chosen count, such
                // as 2 for two hours.
                BeginWriteAttribute("value", " value=\"", 3086, "\"", 3116, 1);
                WriteAttributeValue("", 3094, biggestUnitPassed.Value, 3094, 22, false);

                EndWriteAttribute();
                WriteLiteral(" class=\"form-control\" style=\"width:80px\" />\r\n                ");
                // Renders the unit select with id and name "freqUnit". The item whose Value equals
                // the chosen key is preselected, so number and unit together show the same
                // interval as the hidden field.
                Write(Html.DropDownList("freqUnit", new List<SelectListItem>
                {
                    new SelectListItem { Text = EslControl.Languages.Strings.seconds, Value = "Seconds", Selected = biggestUnitPassed.Key.Equals("Seconds") },
                    new SelectListItem { Text = EslControl.Languages.Strings.minutes, Value = "Minutes", Selected = biggestUnitPassed.Key.Equals("Minutes") },
                    new SelectListItem { Text = EslControl.Languages.Strings.hours, Value = "Hours", Selected = biggestUnitPassed.Key.Equals("Hours") },
                    new SelectListItem { Text = EslControl.Languages.Strings.days, Value = "Days", Selected = biggestUnitPassed.Key.Equals("Days") },
                    new SelectListItem { Text = EslControl.Languages.Strings.weeks, Value = "Weeks", Selected = biggestUnitPassed.Key.Equals("Weeks") }
                }, new { @class = "form-select" }));

                WriteLiteral("\r\n                ");
                // The hidden TimeUntilNextPoll field is the interval that gets bound on post.
                // #freqNumber has no name attribute, so the script rewrites this hidden field
                // whenever the number or unit changes.
                Write(Html.HiddenFor(Model => Model.TimeUntilNextPoll));

                WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <div class=\"mb-3 row\">\r\n        <label for=\"SystemName\" class=\"col-sm-4 col-form-label\">");
                Write(EslControl.Languages.Strings.LabelCloudSystemName);

                WriteLiteral("</label>\r\n");
                // With an existing connection the name is read-only here and can only change
                // through the rename wizard.
                if (existingConnectionPresent)
                {

                WriteLiteral(@"            <div class=""col-sm-8"">
                <div class=""input-group"">
                    ");
                    // A disabled input is left out of form submission and of FormData, so
                    // SystemName is not sent when existing settings are updated.
                    Write(Html.TextBoxFor(Model => Model.SystemName, new { disabled = "disabled", @class = "form-control" }));

                WriteLiteral(@"
                    <button type=""button"" class=""btn btn-primary"" data-bs-toggle=""modal"" data-bs-target=""#renameModal"">
                        <i class=""fas fa-pencil-alt""></i> ");
                    // The Edit button opens #renameModal, whose shown handler in the script starts
                    // the rename wizard.
                    Write(EslControl.Languages.Strings.Edit);

                WriteLiteral("\r\n                    </button>\r\n                </div>\r\n            </div>\r\n");
                }
                else
                {

                WriteLiteral("            <div class=\"col-sm-8\">\r\n                ");
                // With no existing connection, the name can be typed directly and is posted with
                // the rest of the form.
                Write(Html.TextBoxFor(Model => Model.SystemName, new { @class = "form-control" }));

                WriteLiteral("\r\n            </div>\r\n");
                }

                WriteLiteral("    </div>\r\n");
                // Ends the form body. The remaining markup is written after the form's output.
                return;
            });
            // The form helper and the end-of-form helper are attached to the same context, so both
            // process this one form element.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Adds autocomplete="off" to the form from the shared static attribute.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Runs every attached tag helper against the form before its output is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper has replaced the content, SetOutputContentAsync runs the body lambda
            // now and captures what it writes as the form's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, with its buffered body, to the page.
            Write(__tagHelperExecutionContext.Output);
            // Closes the form's scope and restores the previous execution context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n");
            // The same flag that locks the name field also picks which script function the button
            // calls, and so which controller action receives the form.
            if (existingConnectionPresent)
            {

            // updateSettings points the save modal at UpdateSettings.
            WriteLiteral("    <button class=\"btn btn-primary\" onclick=\"updateSettings()\">");
            Write(EslControl.Languages.Strings.ButtonApply);

            WriteLiteral("</button>\r\n");
            }
            else
            {

            // saveSettings points the save modal at SaveSettings.
            WriteLiteral("    <button class=\"btn btn-primary\" onclick=\"saveSettings()\">");
            Write(EslControl.Languages.Strings.ButtonSave);

            WriteLiteral("</button>\r\n");
            }

            // Every message section of the connection modal starts hidden. The script reveals one
            // per outcome, and resetModalUI hides them again.
            WriteLiteral(@"
<!-- Modal for feedback on new/updated connection -->
<div class=""modal fade"" id=""connectionModal"">
    <div class=""modal-dialog"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <h4 class=""modal-title"">");
            Write(EslControl.Languages.Strings.LabelCloudSaveConnectionSettings);

            WriteLiteral("</h4>\r\n                <i class=\"spinner spinner-sm m-l-5\" aria-hidden=\"true\"></i> ");
            WriteLiteral(@"
                <button type=""button"" class=""btn-close"" data-bs-dismiss=""modal""></button>
            </div>
            <div class=""modal-body"">
                <div id=""connectionModal_newConnection"" hidden>
                    <p>");
            Write(EslControl.Languages.Strings.CloudSaveNewConn);

            WriteLiteral(@"</p>
                </div>
                <div id=""connectionModal_updateConnection"" hidden>
                    <p>");
            Write(EslControl.Languages.Strings.CloudUpdateConn);

            WriteLiteral(@"</p>
                </div>
                <div id=""connectionModal_otherNameKnown"" hidden>
                    <p id=""connectionModal_otherNameKnownInfo""></p>
                    <p id=""connectionModal_otherNameKnownRenaming""></p>
                </div>
                <div id=""connectionModal_success"" hidden>
                    <p id=""connectionModal_succesExtraInfo"" hidden></p>
                    <p>");
            Write(EslControl.Languages.Strings.CloudConnSuccessful);

            // The success and error sections are exclusive in the script: success covers 2xx and
            // 429 responses, and error covers any status without its own branch.
            WriteLiteral(" <i class=\"fas fa-check good\"></i></p>\r\n                </div>\r\n                <div id=\"connectionModal_error\" hidden>\r\n                    <div id=\"connectionModal_errorMessage\"></div>\r\n                    <i class=\"fas fa-times bad\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"modal-footer\">\r\n                <button type=\"button\" class=\"btn btn-primary\" data-bs-dismiss=\"modal\">");
            Write(EslControl.Languages.Strings.Close);

            // The rename modal's sections follow the wizard's steps in order. Only
            // #renameModal_isAlive is visible at first, as the progress text for the first
            // request.
            WriteLiteral(@"</button>
            </div>
        </div>
    </div>
</div>

<!-- Modal for renaming the system -->
<div class=""modal fade"" id=""renameModal"">
    <div class=""modal-dialog"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <h4 class=""modal-title"">");
            Write(EslControl.Languages.Strings.LabelCloudEditName);

            WriteLiteral(@"</h4>
                <i class=""spinner spinner-sm m-l-5"" aria-hidden=""true""></i>
                <button type=""button"" class=""btn-close"" data-bs-dismiss=""modal""></button>
            </div>
            <div class=""modal-body"">
                <div id=""renameModal_isAlive"">
                    <p>");
            Write(EslControl.Languages.Strings.CloudCheckIfOnline);

            WriteLiteral(@"</p>
                </div>
                <div id=""renameModal_isAliveResult"" hidden></div>
                <div id=""systemKeyCheck"" hidden>
                    <p>");
            Write(EslControl.Languages.Strings.CloudCheckSystemKey);

            WriteLiteral(@"</p>
                </div>
                <div id=""systemKeyCheckResult"" hidden></div>
                <div id=""renameQuestion"" hidden>
                    <p>");
            Write(EslControl.Languages.Strings.CloudRenameQuestion);

            // Yes leads to the rename form and history is kept. No leads to a second confirmation
            // before the system is removed from the cloud.
            WriteLiteral(@"</p>
                    <div class=""container-fluid"">
                        <div class=""classic-row mb-2"">
                            <button type=""button"" class=""btn btn-primary"" onclick=""openRenameForm()"">");
            Write(EslControl.Languages.Strings.ButtonYes);

            WriteLiteral("</button>\r\n                            <button type=\"button\" class=\"btn btn-primary\" onclick=\"doNotMigrate()\">");
            Write(EslControl.Languages.Strings.ButtonNo);

            // #migrateSystemName feeds both the uniqueness check and the rename request, so both
            // use the same typed value.
            WriteLiteral(@"</button>
                        </div>
                    </div>
                </div>
                <div id=""renameForm"" hidden>
                    <div class=""row mb-3"">
                        <label for=""migrateSystemName"" class=""col-sm-4 col-form-label"">");
            Write(EslControl.Languages.Strings.LabelCloudNewSystemName);

            WriteLiteral(@"</label>
                        <div class=""col-sm-8"">
                            <input id=""migrateSystemName"" class=""form-control"" type=""text"" />
                        </div>
                    </div>
                    <button type=""button"" class=""btn btn-primary"" onclick=""checkNewSystemName()"">");
            Write(EslControl.Languages.Strings.ButtonCloudCheckName);

            // #checkSystemName is the progress label. It is shown while CheckIfNameUnique runs and
            // hidden again in the request's complete callback.
            WriteLiteral("</button>\r\n                    <label id=\"checkSystemName\" hidden>");
            Write(EslControl.Languages.Strings.CloudEnterNewName);

            WriteLiteral(@"</label>
                    <label id=""checkSystemNameResult""></label>
                </div>
                <div id=""performRename"" hidden>
                    <p>");
            Write(EslControl.Languages.Strings.CloudRenameInProgress);

            WriteLiteral(@"</p>
                </div>
                <div id=""performRenameResult"" hidden></div>

                <div id=""confirmDoNotMigrate"" hidden>
                    <p>");
            Write(EslControl.Languages.Strings.CloudRemoveHistoryQuestion);

            // Yes here calls removeClientFromCloud; No only hides this confirmation and leaves the
            // rest of the wizard as it was.
            WriteLiteral(@"</p>
                    <div class=""container-fluid"">
                        <div class=""classic-row mb-2"">
                            <button type=""button"" class=""btn btn-primary"" onclick=""removeClientFromCloud()"">");
            Write(EslControl.Languages.Strings.ButtonYes);

            WriteLiteral("</button>\r\n                            <button type=\"button\" class=\"btn btn-primary\" onclick=\"closeDoNotMigrate()\">");
            Write(EslControl.Languages.Strings.ButtonNo);

            WriteLiteral(@"</button>
                        </div>
                    </div>
                </div>
                <div id=""removeName"" hidden>
                    <p>");
            Write(EslControl.Languages.Strings.CloudRemoveInProgress);

            // These footer buttons start hidden. A failed key check reveals #removeNameAndKeyBtn
            // as the end of that path through the wizard.
            WriteLiteral(@"</p>
                </div>
                <div id=""removeNameResult"" hidden></div>
            </div>
            <div class=""modal-footer"">
                <button type=""button"" class=""btn btn-warning"" onclick=""removeKey()"" id=""removeKeyBtn"" hidden>");
            Write(EslControl.Languages.Strings.ButtonCloudRemoveKey);

            // Passes 'renameModal' so that dismissing the confirmation reopens the rename modal.
            WriteLiteral("</button>\r\n                <button type=\"button\" class=\"btn btn-warning\" onclick=\"removeNameAndKey(\'renameModal\')\" id=\"removeNameAndKeyBtn\" hidden>");
            Write(EslControl.Languages.Strings.ButtonCloudRemoveNameAndKey);

            WriteLiteral("</button>\r\n                <button type=\"button\" class=\"btn btn-primary\" data-bs-dismiss=\"modal\">");
            Write(EslControl.Languages.Strings.Close);

            WriteLiteral(@"</button>
            </div>
        </div>
    </div>
</div>

<!--Modal with settings. Currently it's only to clear existing settings easily-->
<div id=""cloudSettingsModal"" class=""modal fade modal-fullscreen"">
    <div class=""modal-dialog"" style=""min-width:30%"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <h3 class=""modal-title"">");
            Write(EslControl.Languages.Strings.CloudSettings);

            // The remove-all row names every field it clears by reusing the form's own label
            // strings.
            WriteLiteral("</h3>\r\n                <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\"></button>\r\n            </div>\r\n            <div class=\"modal-body\">\r\n                <table>\r\n                    <tbody>\r\n                        <tr>\r\n                            <td>");
            Write(EslControl.Languages.Strings.CloudSettingsRemoveAll);

            WriteLiteral(" (");
            Write(EslControl.Languages.Strings.LabelCloudEndpoint);

            WriteLiteral(", ");
            Write(EslControl.Languages.Strings.LabelCloudDefaultApiKey);

            WriteLiteral(", ");
            Write(EslControl.Languages.Strings.LabelCloudSystemName);

            WriteLiteral(")</td>\r\n                            <td><button type=\"button\" class=\"btn btn-primary\" onclick=\"removeAllSettings()\">");
            Write(EslControl.Languages.Strings.ButtonRemove);

            WriteLiteral(@"</button></td>
                        </tr>
                        <tr>
                            <td>");
            Write(EslControl.Languages.Strings.CloudSettingsRemoveOnlyName);

            WriteLiteral(" (");
            Write(EslControl.Languages.Strings.LabelCloudSystemName);

            // Passes 'cloudSettingsModal' so that dismissing the confirmation reopens the settings
            // modal.
            WriteLiteral(")</td>\r\n                            <td><button type=\"button\" class=\"btn btn-primary\" onclick=\"removeNameAndKey(\'cloudSettingsModal\')\">");
            Write(EslControl.Languages.Strings.ButtonRemove);

            WriteLiteral(@"</button></td>
                        </tr>
                    </tbody>
                </table>
            </div>
            <div class=""modal-footer"">
                <button type=""button"" class=""btn btn-primary"" data-bs-dismiss=""modal"">");
            Write(EslControl.Languages.Strings.Close);

            // secondsPerUnit converts the selected unit to seconds. The change handler writes the
            // hidden field as days.hh:mm:ss: whole days come from dividing by 86400, and the time
            // of day from the UTC ISO string of that many seconds. For example, 2 Hours gives 7200
            // seconds and "0.02:00:00", while 25 Hours gives 90000 seconds and "1.01:00:00".
            WriteLiteral(@"</button>
            </div>
        </div>
    </div>
</div>

<script>
    var secondsPerUnit = { 'Seconds': 1, 'Minutes': 60, 'Hours': 60 * 60, 'Days': 60 * 60 * 24, 'Weeks': 60 * 60 * 24 * 7 };

    $('#freqNumber, #freqUnit').on('change', function () {
        var multiplier = secondsPerUnit[$('#freqUnit').val()];
        var totalSeconds = $('#freqNumber').val() * multiplier;
        $('#TimeUntilNextPoll').val(Math.floor(totalSeconds / 86400) + '.' + new Date(totalSeconds * 1000).toISOString().substr(11, 8)); //days.hh:mm:ss
    });

    function checkApiKey(toCheck) {
        let feedback = document.getElementById('apiKeyValidation');
        if(!isGuid(toCheck)) {
            feedback.textContent = 'This is not a valid API key';
        }
        else {
            feedback.textContent = '';
        }
    }

    function isGuid(toCheck) {
        if (!toCheck) {  // [ if(value) ] is true when value is not a null, undefined, NaN, empty, 0 or false
            return false;
        }
        const validGuid = /^(\{|\()?([0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12})|([0-9a-fA-F]{32})(\}|\))?$/;
        const emptyGuid = /^(\{|\()?(0{8}-(0{4}-){3}0{12})|(0{32})(\}|\))?$/;
        return validGuid.test(toCheck) && !emptyGuid.test(toCheck);
    }

    ///save/edit connection modal functions
    var formUrl = null;

    function saveSettings() {
        formUrl = '");
            // Url.Action resolves the route on the server and embeds the URL in the script.
            // saveSettings only stores the URL and opens the modal; the request is sent by the
            // modal's shown handler.
            Write(Url.Action("SaveSettings", "Cloud"));

            WriteLiteral(@"';
        $('#connectionModal_newConnection').removeAttr('hidden');
        $('#connectionModal_updateConnection').attr('hidden', true);
        $('#connectionModal').modal('show');
    }

    function updateSettings() {
        formUrl = '");
            // Same as saveSettings, but it targets UpdateSettings and shows the update wording
            // instead of the new-connection wording.
            Write(Url.Action("UpdateSettings", "Cloud"));

            // The post runs only once the modal is fully shown and only if formUrl is set.
            // FormData is built from the first form element in the document. processData and
            // contentType set to false make jQuery send the FormData unchanged, with a multipart
            // content type chosen by the browser. Success marks the page for reload when the modal
            // closes.
            WriteLiteral(@"';
        $('#connectionModal_newConnection').attr('hidden', true);
        $('#connectionModal_updateConnection').removeAttr('hidden');
        $('#connectionModal').modal('show');
    }

    $('#connectionModal')
        .on('shown.bs.modal', function () { //When the modal has loaded
            if (formUrl) { //true when not undefined, null, empty, 0, NaN or false
                var data = new FormData($('form')[0]);
                $.ajax({
                    url: formUrl,
                    type: 'POST',
                    headers: { [csrfH]: csrfT },
                    data: data,
                    processData: false,
                    contentType: false,
                    success: function () {
                        makeModalReloadOnClose();
                        $('#connectionModal_success').removeAttr('hidden');
                    },
                    error: function (result) {
                        if (result.status == 302) { //Known under a different name; let customer know
                            makeModalReloadOnClose();
                            $('#connectionModal_otherNameKnown').removeAttr('hidden');
                            $('#connectionModal_otherNameKnownInfo').html('<i class=""fas fa-info-circle neutral""></i> ");
            // Status 302 means the system is known under another name, which arrives as
            // responseText. encodeText escapes that name before it is spliced into HTML.
            Write(EslControl.Languages.Strings.CloudCheckNameSystemKnownFoundOne);

            WriteLiteral(" \' + encodeText(result.responseText) + \' ");
            Write(EslControl.Languages.Strings.CloudCheckNameSystemKnownFoundTwo);

            WriteLiteral("');\r\n                            $(\'#connectionModal_otherNameKnownRenaming\').html(\'<i class=\"fas fa-info-circle neutral\"></i> ");
            Write(EslControl.Languages.Strings.CloudCheckNameSystemKnownRename);

            // Status 308 shows only the redirect info and clears the renaming line that a 302
            // would have filled.
            WriteLiteral(@"');
                        } else if (result.status == 308) { //308 thrown by controller means this Client was newly added (probably due to emptied DB or removed Client on Cloud Dashboard side)
                            makeModalReloadOnClose();
                            $('#connectionModal_otherNameKnown').removeAttr('hidden');
                            $('#connectionModal_otherNameKnownInfo').html('<i class=""fas fa-info-circle neutral""></i> ");
            Write(EslControl.Languages.Strings.CloudCheckNameSystemKnownRedirect);

            // Status 410 puts the name from responseText between the two localized parts, as the
            // 302 branch does. Every branch except the last sets the reload flag.
            WriteLiteral(@"');
                            $('#connectionModal_otherNameKnownRenaming').html('');
                        } else if (result.status == 410) { //This system is a clone and has been automatically renamed.
                            makeModalReloadOnClose();
                            $('#connectionModal_otherNameKnown').removeAttr('hidden');
                            $('#connectionModal_otherNameKnownInfo').html('<i class=""fas fa-info-circle neutral""></i> ");
            Write(EslControl.Languages.Strings.CloudCheckNameSystemKnownGoneOne);

            WriteLiteral(" \' + encodeText(result.responseText) + \' ");
            Write(EslControl.Languages.Strings.CloudCheckNameSystemKnownGoneTwo);

            WriteLiteral("');\r\n                            $(\'#connectionModal_otherNameKnownRenaming\').html(\'");
            Write(EslControl.Languages.Strings.CloudCheckNameSystemKnownRename);

            // Status 429 still counts as a saved connection: it shows the success section plus the
            // extra notice. Any other failure writes responseText with .text(), so it is never
            // parsed as HTML. On close, the shared reloadOnClose flag chooses between reloading
            // the page and resetting the modals.
            WriteLiteral(@"');
                        } else if (result.status == 429) { //This system wanted to poll faster than allowed.
                            makeModalReloadOnClose();
                            $('#connectionModal_succesExtraInfo').removeAttr('hidden');
                            $('#connectionModal_succesExtraInfo').html('The system wanted to poll faster than the Cloud Dashboard allows. Minimum time allowed has been automatically set.');
                            $('#connectionModal_success').removeAttr('hidden');
                        } else {
                            $('#connectionModal_error').removeAttr('hidden');
                            $('#connectionModal_errorMessage').text(result.responseText);
                        }
                    }
                });
            }
        })
        .on('hidden.bs.modal', function () { //When the modal has closed
            if (reloadOnClose) {
                reloadPage(); //reloading the page already resets the UI
            } else {
                resetModalUI(); //if the page is not reloaded, only the modals UI needs to be reset
            }
        });
    ///end save/edit connection modal functions

    ///rename modal functions
    $('#renameModal')
        .on('shown.bs.modal', function () { //When the modal has loaded
            $.ajax({
                url: '");
            Write(Url.Action("IsAlive", "Cloud"));

            // First wizard step: every time the rename modal opens it posts the endpoint currently
            // in the text box to IsAlive, even if that value has not been saved yet.
            WriteLiteral(@"',
                type: 'POST',
                headers: { [csrfH]: csrfT },
                data: { cloudEndpoint: $('#");
            // nameof yields "CloudDashboardEndpoint", which matches the id that TextBoxFor gave
            // the endpoint box.
            Write(nameof(Model.CloudDashboardEndpoint));

            // A falsy response body stops the wizard at the offline message. Only a truthy body
            // moves on to the key check.
            WriteLiteral(@"').val() },
                success: function (isalive) { //isAlive is a bool sent back by the method we called
                    if (isalive) {
                        $('#renameModal_isAliveResult').html('");
            Write(EslControl.Languages.Strings.CloudIsOnline);

            WriteLiteral(" <i class=\"fas fa-check good\"></i>\');\r\n                        isApiKeyCorrect(); //next step in the wizard\r\n                    } else {\r\n                        $(\'#renameModal_isAliveResult\').html(\'");
            Write(EslControl.Languages.Strings.CloudIsNotOnline);

            WriteLiteral(@"');
                    }
                },
                error: function (response) {
                    $('#renameModal_isAlive').html('");
            Write(EslControl.Languages.Strings.CloudApiUncaughtError);

            // The complete callback swaps the progress text for the result whatever the outcome.
            // isApiKeyCorrect is step two: it asks CheckSystemApiKeyAndFingerprint whether the
            // stored key still matches.
            WriteLiteral(" \' + encodeText(response.responseText))\r\n                },\r\n                complete: function () {\r\n                    $(\'#renameModal_isAlive\').attr(\'hidden\', true);\r\n                    $(\'#renameModal_isAliveResult\').removeAttr(\'hidden\');\r\n                }\r\n            });\r\n        })\r\n        .on(\'hidden.bs.modal\', function () { //When the modal has closed\r\n            if (reloadOnClose) {\r\n                reloadPage(); //reloading the page already resets the UI\r\n            } else {\r\n                resetModalUI(); //if the page is not reloaded, only the modals UI needs to be reset\r\n            }\r\n        });\r\n\r\n    function isApiKeyCorrect() {\r\n        $(\'#systemKeyCheck\').removeAttr(\'hidden\');\r\n        $.ajax({\r\n            url: \'");
            Write(Url.Action("CheckSystemApiKeyAndFingerprint", "Cloud"));

            WriteLiteral("\',\r\n            type: \'GET\',\r\n            headers: { [csrfH]: csrfT },\r\n            success: function () {\r\n                $(\'#systemKeyCheckResult\').html(\'");
            Write(EslControl.Languages.Strings.CloudSystemKeyCorrect);

            // A matching key goes straight to the rename question, and history is kept through a
            // rename.
            WriteLiteral(@" <i class=""fas fa-check good""></i>');
                askForRename();//next step in the wizard. Rename and keep the history
            },
            error: function (response) {
                if (response.status == 302) {
                    $('#systemKeyCheckResult').html('");
            Write(EslControl.Languages.Strings.CloudRenameWizardKnownNameOne);

            WriteLiteral(" \' + encodeText(response.responseText) + \' ");
            Write(EslControl.Languages.Strings.CloudRenameWizardKnownNameTwo);

            // Statuses 302 and 410 also continue to the rename question, but they set the reload
            // flag, because the server reported a different or changed name.
            WriteLiteral(" <i class=\"fas fa-info-circle neutral\"></i>\');\r\n                    askForRename();//next step in the wizard. Rename and keep the history\r\n                    makeModalReloadOnClose();\r\n                } else if (response.status == 410) {\r\n                    $(\'#systemKeyCheckResult\').html(\'");
            Write(EslControl.Languages.Strings.CloudRenameWizardCloneNameOne);

            WriteLiteral(" \' + encodeText(response.responseText) + \' ");
            Write(EslControl.Languages.Strings.CloudRenameWizardCloneNameOne);

            // Any other failure ends the wizard with an explanation and reveals the remove
            // name-and-key button as the only way forward.
            WriteLiteral(" <i class=\"fas fa-info-circle neutral\"></i>\');\r\n                    askForRename();//next step in the wizard. Rename and keep the history\r\n                    makeModalReloadOnClose();\r\n                } else {\r\n                    $(\'#systemKeyCheckResult\').html(\'<p>");
            Write(EslControl.Languages.Strings.CloudSystemKeyError);

            WriteLiteral("</p>\'\r\n                        + \'<p>");
            Write(EslControl.Languages.Strings.CloudSystemKeyQuestion);

            // askForRename and openRenameForm only reveal sections. No request is made until the
            // name is checked.
            WriteLiteral(@"</p>');
                    $('#removeNameAndKeyBtn').removeAttr('hidden'); //remove key and name button is the endpoint for this path through the wizard
                }
            },
            complete: function () {
                $('#systemKeyCheck').attr('hidden', true);
                $('#systemKeyCheckResult').removeAttr('hidden');
            }
        });
    }

    function askForRename() {
        $('#renameQuestion').removeAttr('hidden');
    }

    function openRenameForm() {
        //Move on to inputting a new name for this system, which will be done with a migration on the Cloud.
        $('#renameForm').removeAttr('hidden');
    }

    function checkNewSystemName() {
        $('#checkSystemName').removeAttr('hidden');
        $.ajax({
            url: '");
            Write(Url.Action("CheckIfNameUnique", "Cloud"));

            // Step three checks the typed name. For 401 and 409, jQuery runs the matching
            // statusCode handler after the error callback, so its text replaces the generic error
            // text.
            WriteLiteral(@"',
            type: 'GET',
            headers: { [csrfH]: csrfT },
            data: { 'name': $('#migrateSystemName').val() },
            statusCode: {
                401: function () {
                    $('#checkSystemNameResult').html('");
            Write(EslControl.Languages.Strings.CloudCheckNameApiError);

            WriteLiteral(@" <i class=""fas fa-times bad""></i>');
                },
                409: function () {
                    $('#checkSystemNameResult').html('");
            Write(EslControl.Languages.Strings.CloudCheckNameNotAvailable);

            WriteLiteral(@"');
                }
            },
            success: function () {
                $('#checkSystemNameResult').html('");
            Write(EslControl.Languages.Strings.CloudNameIsUnique);

            // Only a successful uniqueness check chains into renameAndMigrate, so a rename is
            // never sent for a name the server rejected.
            WriteLiteral(@"');
                renameAndMigrate();
            },
            error: function (response) {
                $('#checkSystemNameResult').html('");
            Write(EslControl.Languages.Strings.CloudApiUncaughtError);

            WriteLiteral(@" ' + encodeText(response.responseText));
            },
            complete: function () {
                $('#checkSystemName').attr('hidden', true);
                $('#checkSystemNameResult').removeAttr('hidden');
            }
        });
    }

    function renameAndMigrate() {
        $.ajax({
            url: '");
            Write(Url.Action("RenameSystem", "Cloud"));

            // Sends the same #migrateSystemName value as a PATCH to RenameSystem.
            WriteLiteral(@"',
            type: 'PATCH',
            headers: { [csrfH]: csrfT },
            data: { 'newName': $('#migrateSystemName').val() },
            success: function () {
                $('#performRenameResult').html('");
            Write(EslControl.Languages.Strings.CloudRenameSuccessful);

            // A successful rename sets the reload flag so that closing the modal reloads the page
            // and shows the new name.
            WriteLiteral(" <i class=\"fas fa-check good\"></i>\');\r\n                makeModalReloadOnClose();\r\n            },\r\n            error: function (result) {\r\n                $(\'#performRenameResult\').html(\'");
            Write(EslControl.Languages.Strings.CloudRenameError);

            WriteLiteral(@" ' + encodeText(result.responseText));
            },
            complete: function () {
                $('#performRename').attr('hidden', true);
                $('#performRenameResult').removeAttr('hidden');
            }
        });
    }

    function closeDoNotMigrate() {
        $('#confirmDoNotMigrate').attr('hidden', true);
    }

    function doNotMigrate() {
        $('#renameForm').attr('hidden', true);
        $('#confirmDoNotMigrate').removeAttr('hidden'); //Reconfirm that the user wants to remove the history.
    }

    function removeClientFromCloud() {
        $('#removeName').removeAttr('hidden');
        $.ajax({
            url: '");
            Write(Url.Action("CloudRemoveSystemFromCloud", "Cloud"));

            // Runs only after the second confirmation and removes this system from the cloud.
            // Success sets the reload flag.
            WriteLiteral(@"',
            type: 'DELETE',
            headers: { [csrfH]: csrfT },
            success: function () {
                $('#removeNameResult').html('");
            Write(EslControl.Languages.Strings.CloudRemoveSuccessful);

            WriteLiteral(@"');
                makeModalReloadOnClose();
            },
            error: function (result) {
                $('#removeNameResult').html('");
            Write(EslControl.Languages.Strings.CloudRemoveError);

            WriteLiteral(@" ' + encodeText(result.responseText));
            },
            complete: function () {
                $('#removeName').attr('hidden', true);
                $('#removeNameResult').removeAttr('hidden');
            }
        });
    }

    function removeKey() {
        $.ajax({
            url: '");
            Write(Url.Action("CloudRemoveSystemKey", "Cloud"));

            // Removing the key reloads at once on success. On failure it closes the modal and
            // alerts.
            WriteLiteral(@"',
            type: 'DELETE',
            headers: { [csrfH]: csrfT },
            success: function () { reloadPage(); },
            error: function () {
                $('#renameModal').modal('hide');
                alert('");
            Write(EslControl.Languages.Strings.CloudSystemKeyUnknownError);

            // reloadOnClose is declared with var, so it exists before any handler runs, and it is
            // assigned by the time a modal can close. resetModalUI returns both modals to their
            // first state: connection sections hidden, the rename wizard back to its isAlive
            // progress, the typed name cleared, and the flag set back to false.
            WriteLiteral("\'); //This should never happen. It is all local operations on the config file.\r\n            }\r\n        });\r\n    }\r\n    ///end rename modal functions\r\n\r\n    ///generic modal functions\r\n    var reloadOnClose = false;\r\n\r\n    function resetModalUI() {\r\n        $(\'#connectionModal_newConnection\').attr(\'hidden\', true);\r\n        $(\'#connectionModal_updateConnection\').attr(\'hidden\', true);\r\n        $(\'#connectionModal_success\').attr(\'hidden\', true);\r\n        $(\'#connectionModal_succesExtraInfo\').attr(\'hidden\', true);\r\n        $(\'#connectionModal_error\').attr(\'hidden\', true);\r\n\r\n        $(\'#renameModal_isAlive\').removeAttr(\'hidden\');\r\n        $(\'#renameModal_isAliveResult\').attr(\'hidden\', true);\r\n        $(\'#systemKeyCheck\').attr(\'hidden\', true);\r\n        $(\'#systemKeyCheckResult\').attr(\'hidden\', true);\r\n        $(\'#renameQuestion\').attr(\'hidden\', true);\r\n        $(\'#renameForm\').attr(\'hidden\', true);\r\n        $(\'#migrateSystemName\').val(\'\');\r\n        $(\'#checkSystemName\').attr(\'hidden\', true);\r\n        $(\'#checkSyste");
            // encodeText escapes by setting text on a detached div and reading back its HTML; for
            // example, <b> becomes &lt;b&gt;.
            WriteLiteral(@"mNameResult').attr('hidden', true);
        $('#performRename').attr('hidden', true);
        $('#performRenameResult').attr('hidden', true);
        $('#confirmDoNotMigrate').attr('hidden', true);
        $('#removeName').attr('hidden', true);
        $('#removeNameResult').attr('hidden', true);
        $('#removeKeyBtn').attr('hidden', true);
        $('#removeNameAndKeyBtn').attr('hidden', true);

        reloadOnClose = false;
    }

    function makeModalReloadOnClose() {
        reloadOnClose = true;
    }

    function reloadPage() {
        window.location.reload();
    }

    function encodeText(text) {
        return $('<div>').text(text).html();
    }

    function removeNameAndKey(source) {
        $('#' + source).modal('hide');
        $('#confirmPopupModal').confirm({
            title: '");
            Write(EslControl.Languages.Strings.ButtonCloudRemoveNameAndKey);

            WriteLiteral("\',\r\n            message: \'");
            Write(EslControl.Languages.Strings.LabelAreYouSure);

            WriteLiteral("\',\r\n            confirm: \'");
            Write(EslControl.Languages.Strings.ButtonYes);

            WriteLiteral("\',\r\n            dismiss: \'");
            Write(EslControl.Languages.Strings.ButtonNo);

            // The confirm dialog's confirm and dismiss events each get a handler. Dismiss reopens
            // the source modal. For the rename modal, the earlier hide has already fired its
            // hidden handler, so reopening restarts the wizard from the IsAlive check.
            WriteLiteral(@"'
        }).on({
            confirm: function () {
                $.ajax({
                    url: '");
            // After name and key are removed, the page reloads so that it renders as having no
            // existing connection.
            Write(Url.Action("CloudRemoveSystemNameAndKey", "Cloud"));

            WriteLiteral(@"',
                    type: 'DELETE',
                    headers: { [csrfH]: csrfT },
                    success: function () {
                        reloadPage();
                    },
                    error: function () {
                        alert('");
            Write(EslControl.Languages.Strings.CloudRemoveUnknownError);

            WriteLiteral(@"');
                    } //This should never happen. It is all local operations on the config file.
                });
            },
            dismiss: function () {
                $('#' + source).modal('show');
            }
        });
    }

    function removeAllSettings() {
        $('#cloudSettingsModal').modal('hide');
        $('#confirmPopupModal').confirm({
            title: '");
            Write(EslControl.Languages.Strings.CloudSettingsRemoveAll);

            WriteLiteral("\',\r\n            message: \'");
            Write(EslControl.Languages.Strings.LabelAreYouSure);

            WriteLiteral("\',\r\n            confirm: \'");
            Write(EslControl.Languages.Strings.ButtonYes);

            WriteLiteral("\',\r\n            dismiss: \'");
            Write(EslControl.Languages.Strings.ButtonNo);

            WriteLiteral(@"'
        }).on({
            confirm: function () {
                $.ajax({
                    url: '");
            // Sends a DELETE to CloudRemoveAllSettings and reloads the page on success so that the
            // emptied settings are rendered.
            Write(Url.Action("CloudRemoveAllSettings", "Cloud"));

            WriteLiteral(@"',
                    type: 'DELETE',
                    headers: { [csrfH]: csrfT },
                    success: function () {
                        reloadPage();
                    },
                    error: function () {
                        alert('");
            Write(EslControl.Languages.Strings.CloudRemoveUnknownError);

            WriteLiteral(@"');
                    } //This should never happen. It is all local operations on the config file.
                });
            },
            dismiss: function () {
                $('#cloudSettingsModal').modal('show');
            }
        });
    }
    ///end generic modal functions
</script>

<style>
    .modal-body .btn {
        margin-left: .25rem;
        margin-right: .25rem;
    }

        .modal-body .btn:first-child {
            margin-left: 0;
        }

        .modal-body .btn:last-child {
            margin-right: 0;
        }
</style>
");
        }
        /// <summary>
        /// The RazorInject properties are set on activation before ExecuteAsync runs. Url supplies
        /// every Url.Action call embedded in the script.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to the view model, so the CheckBoxFor, TextBoxFor and HiddenFor lambdas
        /// bind to CloudConfigViewModel properties.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<EslCoreWebApplication.Models.CloudConfigViewModel> Html { get; private set; }
        /// <summary>
        /// Each page instance has its own runner, which runs the form's tag helpers.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// One static instance of the autocomplete="off" attribute serves every render. It is only
        /// read, so sharing it across pages is fine.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("autocomplete", new global::Microsoft.AspNetCore.Html.HtmlString("off"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
