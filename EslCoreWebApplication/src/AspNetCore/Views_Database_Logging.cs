/*
 * Renders the log page for a LogSettings model as HTML, writing markup, localized text and model
 * values in document order from ExecuteAsync. The page has a chooser listing every LoggingTables
 * enum member, an empty container that the embedded script fills from the GetPagination action,
 * and a settings modal. The modal's inputs show the model's flags and record limit. When
 * HasLogSettingsEditPermission is false, those inputs are disabled or read-only and the
 * Apply/Cancel footer is omitted. The assembly attribute registers this class as the compiled view
 * for /Views/Database/Logging.cshtml, so MVC can find it by that path.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database_Logging), @"mvc.1.0.view", @"/Views/Database/Logging.cshtml")]
namespace AspNetCore
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.ViewComponents;
    using Microsoft.Extensions.Localization;
    using EslCoreWebApplication;
    /// <summary>
    /// The checksum attributes let the Razor runtime tie this class to the exact content of the
    /// view and of _ViewImports that it was built from.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"c6eba96b2fdae21f216eacea92356b9aa8887e1b", @"/Views/Database/Logging.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database_Logging : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<EslCoreWebApplication.General.AdvancedHelper.LogSettings>
    {
        /// <summary>
        /// Static so every render shares one instance; it adds id="empty" to the placeholder option
        /// in the chooser.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("empty"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The value attribute for the placeholder option; it is both written to the HTML and
        /// copied into the OptionTagHelper's Value property.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Scratch buffer filled by EndWriteTagHelperAttribute: it holds the empty content of the
        /// minimized selected/hidden attributes and, inside the loop, each enum member's text for
        /// its value attribute.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Holds the context of the tag helper element currently being rendered; each Begin call
        /// replaces it and each End call restores the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner per page instance; it runs every tag helper attached to the current execution
        /// context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily built scope manager below; null until the first option
        /// element is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Built on first use because it binds this instance's StartTagHelperWritingScope
                // and EndTagHelperWritingScope, so child content is captured into this page's
                // output stack.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reused for every option element: CreateTagHelper is called again for each option, so the
        /// field only ever holds the helper of the element being rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom. Every BeginContext is paired with an EndContext; their
        /// arguments give the source position, the length, and whether the span is literal text,
        /// for diagnostics. Awaited partials and tag helpers must finish before the next write, or
        /// output would appear out of order.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            BeginContext(66, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(134, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            #line 3 "/Views/Database/Logging.cshtml"
  
    // Puts the localized Logs text into ViewData["Title"] before any markup is written, so
    // anything that reads ViewData later in this request sees it.
    ViewData["Title"] = Mivanix.EslControl.Languages.Strings.Logs;

#line default
#line hidden
            BeginContext(182, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(185, 65, false);
#line 7 "/Views/Database/Logging.cshtml"
             // Rendered ahead of all page markup, so whatever _SharedLibraries emits comes before
             // the chooser, the modal and the script below.
             Write(await Html.PartialAsync("~/Views/Shared/_SharedLibraries.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(250, 92, true);
            WriteLiteral("\r\n\r\n<div>\r\n    <div style=\"display: inline-block;\">\r\n        <h1  style=\"text-align: left;\">");
            EndContext();
            BeginContext(343, 12, false);
#line 11 "/Views/Database/Logging.cshtml"
                                  // The localized heading text goes through Write, which
                                  // HTML-encodes it, unlike the WriteLiteral chunks around it.
                                  Write(Mivanix.EslControl.Languages.Strings.Logs);

#line default
#line hidden
            EndContext();
            BeginContext(355, 253, true);
            // The div with id logSettings is the click target that the script below uses to open
            // the settings modal; the CSS at the end gives it a pointer cursor.
            WriteLiteral("&nbsp;</h1>\r\n    </div>\r\n    <div id=\"logSettings\" style=\"margin-left: 50px; display: inline-block;\">\r\n        <div style=\"display: flex; align-items: center; vertical-align: middle;\">\r\n            <i class=\"fas fa-cog fa-lg\"></i>\r\n            <p>&nbsp;");
            EndContext();
            BeginContext(609, 16, false);
#line 15 "/Views/Database/Logging.cshtml"
              Write(Mivanix.EslControl.Languages.Strings.Settings);

#line default
#line hidden
            EndContext();
            BeginContext(625, 160, true);
            // The select is plain HTML, not a tag helper. Its onchange calls openLog with the
            // element, so each new choice sends one request for that table.
            WriteLiteral("</p>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<select id=\"logChooser\" onchange=\"openLog(this)\" style=\"margin-top: 15px; width: 200px;\" class=\"form-control\">\r\n    ");
            EndContext();
            BeginContext(785, 68, false);
            // Starts the placeholder option. The lambda is its child content and writes the
            // localized Choose text; it runs only if no tag helper supplies content itself. The
            // quoted string is just an identifier for this tag helper usage.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "36c47bc9e40d438fb59bdcb0c9eb0ec9", async() => {
                BeginContext(830, 14, false);
                Write(Mivanix.EslControl.Languages.Strings.Choose);
                EndContext();
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Mirrors the value attribute into the helper, so the OptionTagHelper and the rendered
            // markup carry the same value.
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            // An empty write scope yields an empty buffer, which becomes the bare minimized
            // attribute selected.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("selected", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Same trick for hidden: the placeholder starts out selected but is not offered again
            // in the opened list, so users can only pick real tables.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("hidden", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Runs the option helper. If it left the content untouched, SetOutputContentAsync runs
            // the child-content lambda to produce the inner text before the element is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Pops this element's scope; at top level this returns to the outer context, so the
            // next Begin starts cleanly.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            EndContext();
            BeginContext(853, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 23 "/Views/Database/Logging.cshtml"
     // Enum.GetValues returns the members sorted by underlying value, so the options appear in
     // that order. An enum with no members leaves only the placeholder, and adding a member adds
     // an option with no change here.
     foreach(Mivanix.EslControl.LogTableHelper.LoggingTables item in Enum.GetValues(typeof(Mivanix.EslControl.LogTableHelper.LoggingTables)))
    {

#line default
#line hidden
            BeginContext(968, 8, true);
            WriteLiteral("        ");
            EndContext();
            BeginContext(976, 120, false);
            // Each iteration builds a fresh option element; the lambda captures the current item,
            // so each label matches its own member.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "d289d5c1577649a3821a23e3007c29e3", async() => {
                BeginContext(998, 14, true);
                WriteLiteral("\r\n            ");
                EndContext();
                BeginContext(1014, 62, false);
                // The visible label comes from EnumHelper.GetDisplayValue with "Name" and true,
                // while the value attribute below uses the member itself, so label and value can
                // differ.
                Write(Mivanix.EslControl.EnumHelper<Mivanix.EslControl.LogTableHelper.LoggingTables>.GetDisplayValue(item, "Name", true));
                EndContext();
                BeginContext(1077, 10, true);
                WriteLiteral("\r\n        ");
                EndContext();
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#line 25 "/Views/Database/Logging.cshtml"
                               // WriteLiteral on the enum writes its ToString() text, the member
                               // name, into the attribute buffer without encoding; that name
                               // becomes the option value and later the logname sent to
                               // GetPagination.
                               WriteLiteral(item);

#line default
#line hidden
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // The buffered member name becomes the helper's Value and is then added as the value
            // attribute with double quotes.
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            EndContext();
            BeginContext(1096, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 26 "/Views/Database/Logging.cshtml"
    }

#line default
#line hidden
            BeginContext(1105, 367, true);
            // The empty col-md-12 div with id logpaginationtable is the container that openLog
            // fills with the returned table HTML; the modal markup follows.
            WriteLiteral("</select>\r\n\r\n<div class=\"row\" style=\"margin-left:0px\">\r\n    <div class=\"col-md-12\" id=\"logpaginationtable\"></div>\r\n</div>\r\n\r\n<div id=\"loggingSettingsModal\" class=\"modal fade modal-fullscreen\" style=\"margin-left:0px\">\r\n    <div class=\"modal-dialog\">\r\n        <div class=\"modal-content\">\r\n            <div class=\"modal-header\">\r\n                <h3 class=\"modal-title\">");
            EndContext();
            BeginContext(1473, 19, false);
#line 33 "/Views/Database/Logging.cshtml"
                                  Write(Mivanix.EslControl.Languages.Strings.LogSettings);

#line default
#line hidden
            EndContext();
            BeginContext(1492, 507, true);
            WriteLiteral(@"</h3>
                <button type=""button"" class=""close"" data-dismiss=""modal"">&times;</button>
            </div>
            <div class=""modal-body"">
                <table>
                    <tbody>
                        <tr>
                            <td>
                                <p>Log exceptions</p>
                            </td>
                            <td>
                                <input style=""margin-left: 10px;"" type=""checkbox"" id=""logExceptionsCheckbox"" ");
            EndContext();
            BeginContext(2001, 44, false);
#line 43 "/Views/Database/Logging.cshtml"
                                                                                               // Emits checked=checked only when LogExceptions is
                                                                                               // true; an empty string leaves the checkbox
                                                                                               // unchecked.
                                                                                               Write(Model.LogExceptions ? "checked=checked" : "");

#line default
#line hidden
            EndContext();
            BeginContext(2046, 1, true);
            WriteLiteral(" ");
            EndContext();
            BeginContext(2049, 64, false);
#line 43 "/Views/Database/Logging.cshtml"
                                                                                                                                                   // Without edit permission the checkbox gets
                                                                                                                                                   // disabled='disabled', so it still shows the stored
                                                                                                                                                   // value but cannot be toggled. The same expression
                                                                                                                                                   // repeats for every checkbox in the modal.
                                                                                                                                                   Write(!Model.HasLogSettingsEditPermission ? "disabled='disabled'" : "");

#line default
#line hidden
            EndContext();
            BeginContext(2114, 154, true);
            WriteLiteral(" />\r\n                                <i class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(2269, 32, false);
#line 44 "/Views/Database/Logging.cshtml"
                                                                                                                                                                                                                                                                    // Written through Write, so the explanation text is
                                                                                                                                                                                                                                                                    // HTML-encoded inside the data-content attribute
                                                                                                                                                                                                                                                                    // that the popover reads.
                                                                                                                                                                                                                                                                    Write(Mivanix.EslControl.Languages.Strings.LogExceptionsExplanation);

#line default
#line hidden
            EndContext();
            BeginContext(2301, 367, true);
            WriteLiteral(@"""></i>
                            </td>
                        </tr>
                        <tr>
                            <td>
                                <p>Log messages</p>
                            </td>
                            <td>
                                <input style=""margin-left: 10px;"" type=""checkbox"" id=""logMessagesCheckbox"" ");
            EndContext();
            BeginContext(2670, 42, false);
#line 50 "/Views/Database/Logging.cshtml"
                                                                                            // Same pattern as the exception flag, driven by
                                                                                            // LogMessages and the logMessagesCheckbox id that
                                                                                            // the save handler reads.
                                                                                            Write(Model.LogMessages ? "checked=checked" : "");

#line default
#line hidden
            EndContext();
            BeginContext(2713, 1, true);
            WriteLiteral(" ");
            EndContext();
            BeginContext(2716, 64, false);
#line 50 "/Views/Database/Logging.cshtml"
                                                                                                                                                Write(!Model.HasLogSettingsEditPermission ? "disabled='disabled'" : "");

#line default
#line hidden
            EndContext();
            BeginContext(2781, 154, true);
            WriteLiteral(" />\r\n                                <i class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(2936, 30, false);
#line 51 "/Views/Database/Logging.cshtml"
                                                                                                                                                                                                                                                                    Write(Mivanix.EslControl.Languages.Strings.LogMessagesExplanation);

#line default
#line hidden
            EndContext();
            BeginContext(2966, 213, true);
            // This popover sets data-html="true", so its data-content is read as markup: the
            // literal paragraph tag around the encoded warning text is rendered as HTML in the
            // popup.
            WriteLiteral("\"></i>\r\n                                <i class=\"fas fa-exclamation-circle medium\" data-toggle=\"popover\" id=\"logMessagesWarningPopover\" data-trigger=\"hover focus\" data-html=\"true\" data-content=\"<p class=\'medium\'>");
            EndContext();
            BeginContext(3180, 26, false);
#line 52 "/Views/Database/Logging.cshtml"
                                                                                                                                                                                                                                                                                                                                                                        Write(Mivanix.EslControl.Languages.Strings.LogMessagesWarning);

#line default
#line hidden
            EndContext();
            BeginContext(3206, 226, true);
            WriteLiteral(@".</p>""></i>
                            </td>
                        </tr>                        
                    </tbody>
                </table>
                <h5 style=""margin-bottom: 10px; margin-top: 10px;"">");
            EndContext();
            BeginContext(3433, 22, false);
#line 56 "/Views/Database/Logging.cshtml"
                                                            // Localized heading for the cleanup group: record
                                                            // limit and the two table-deletion flags.
                                                            Write(Mivanix.EslControl.Languages.Strings.CleanupOptions);

#line default
#line hidden
            EndContext();
            BeginContext(3455, 160, true);
            WriteLiteral("</h5>\r\n                <table>\r\n                    <tbody>\r\n                        <tr>\r\n                            <td>\r\n                                <p>");
            EndContext();
            BeginContext(3616, 32, false);
#line 60 "/Views/Database/Logging.cshtml"
                              Write(Mivanix.EslControl.Languages.Strings.AmountOfLogRecordsToKeep);

#line default
#line hidden
            EndContext();
            BeginContext(3648, 159, true);
            WriteLiteral("</p>\r\n                            </td>\r\n                            <td>\r\n                                <input class=\"digitsInput\" id=\"maxLogMessagesInput\" ");
            EndContext();
            BeginContext(3809, 53, false);
#line 63 "/Views/Database/Logging.cshtml"
                                                                                                          // A text box uses readonly rather than disabled: it
                                                                                                          // still shows the number and jQuery .val() still
                                                                                                          // reads it on save, though the save button is only
                                                                                                          // rendered with permission.
                                                                                                          Write(!Model.HasLogSettingsEditPermission ? "readonly" : "");

#line default
#line hidden
            EndContext();
            BeginContext(3863, 65, true);
            WriteLiteral(" style=\"margin-left: 10px; max-width: 100px;\" type=\"text\" value=\"");
            EndContext();
            BeginContext(3930, 19, false);
#line 63 "/Views/Database/Logging.cshtml"
                                                                                                                                                                                         // MaxLogRecords is written encoded into the value
                                                                                                                                                                                         // attribute. The box is a text input, so the save
                                                                                                                                                                                         // handler sends whatever text it holds, unparsed.
                                                                                                                                                                                         Write(Model.MaxLogRecords);

#line default
#line hidden
            EndContext();
            BeginContext(3950, 155, true);
            WriteLiteral("\" />\r\n                                <i class=\"fas fa-question-circle text-info text-info\" data-toggle=\"popover\" data-trigger=\"hover focus\" data-content=\"");
            EndContext();
            BeginContext(4106, 32, false);
#line 64 "/Views/Database/Logging.cshtml"
                                                                                                                                                                                                                                                                    Write(Mivanix.EslControl.Languages.Strings.MaxLogRecordsExplanation);

#line default
#line hidden
            EndContext();
            BeginContext(4138, 173, true);
            WriteLiteral("\"></i>\r\n                            </td>\r\n                        </tr>\r\n                        <tr>\r\n                            <td>\r\n                                <p>");
            EndContext();
            BeginContext(4312, 23, false);
#line 67 "/Views/Database/Logging.cshtml"
                              Write(Mivanix.EslControl.Languages.Strings.DeleteLogTables);

#line default
#line hidden
            EndContext();
            BeginContext(4335, 186, true);
            WriteLiteral("</p>\r\n                            </td>\r\n                            <td>\r\n                                <input style=\"margin-left: 10px;\" type=\"checkbox\" id=\"deleteLogTablesCheckbox\" ");
            EndContext();
            BeginContext(4523, 46, false);
#line 70 "/Views/Database/Logging.cshtml"
                                                                                                           // Reflects DeleteLogTables; the id
                                                                                                           // deleteLogTablesCheckbox is the one the save
                                                                                                           // handler reads.
                                                                                                           Write(Model.DeleteLogTables ? "checked=checked" : "");

#line default
#line hidden
            EndContext();
            BeginContext(4570, 1, true);
            WriteLiteral(" ");
            EndContext();
            BeginContext(4573, 64, false);
#line 70 "/Views/Database/Logging.cshtml"
                                                                                                                                                    Write(!Model.HasLogSettingsEditPermission ? "disabled='disabled'" : "");

#line default
#line hidden
            EndContext();
            BeginContext(4638, 170, true);
            WriteLiteral(" />\r\n                            </td>\r\n                        </tr>\r\n                        <tr>\r\n                            <td>\r\n                                <p>");
            EndContext();
            BeginContext(4809, 26, false);
#line 74 "/Views/Database/Logging.cshtml"
                              Write(Mivanix.EslControl.Languages.Strings.DeleteStatusTables);

#line default
#line hidden
            EndContext();
            BeginContext(4835, 189, true);
            WriteLiteral("</p>\r\n                            </td>\r\n                            <td>\r\n                                <input style=\"margin-left: 10px;\" type=\"checkbox\" id=\"deleteStatusTablesCheckbox\" ");
            EndContext();
            BeginContext(5026, 49, false);
#line 77 "/Views/Database/Logging.cshtml"
                                                                                                             // Reflects DeleteStatusTables and follows the same
                                                                                                             // checked/disabled rules as the other checkboxes.
                                                                                                             Write(Model.DeleteStatusTables ? "checked=checked" : "");

#line default
#line hidden
            EndContext();
            BeginContext(5076, 1, true);
            WriteLiteral(" ");
            EndContext();
            BeginContext(5079, 64, false);
#line 77 "/Views/Database/Logging.cshtml"
                                                                                                                                                      Write(!Model.HasLogSettingsEditPermission ? "disabled='disabled'" : "");

#line default
#line hidden
            EndContext();
            BeginContext(5144, 147, true);
            WriteLiteral(" />\r\n                            </td>\r\n                        </tr>\r\n                    </tbody>\r\n                </table>\r\n            </div>\r\n");
            EndContext();
#line 83 "/Views/Database/Logging.cshtml"
            // Without edit permission the footer, and with it the Apply and Cancel buttons, is not
            // rendered. Their click handlers below then match no element, and the modal can only
            // be closed with the header's close button.
            if (Model.HasLogSettingsEditPermission)
            {

#line default
#line hidden
                BeginContext(5382, 194, true);
                WriteLiteral("\r\n                    <div class=\"modal-footer\">\r\n                        <button id=\"logSettingsSaveButton\" type=\"button\" class=\"btn btn-primary\"><i class=\"fa fa-check\" aria-hidden=\"true\"></i> ");
                EndContext();
                BeginContext(5577, 19, false);
#line 85 "/Views/Database/Logging.cshtml"
                                                                                                                                                                              // Apply button label; the button's id
                                                                                                                                                                              // logSettingsSaveButton is what the script binds the
                                                                                                                                                                              // save request to.
                                                                                                                                                                              Write(Mivanix.EslControl.Languages.Strings.ButtonApply);

#line default
#line hidden
                EndContext();
                BeginContext(5596, 157, true);
                WriteLiteral("</button>\r\n                        <button id=\"logSettingsCancelButton\" type=\"button\" class=\"btn btn-default\"><i class=\"fa fa-close\" aria-hidden=\"true\"></i> ");
                EndContext();
                BeginContext(5754, 20, false);
#line 86 "/Views/Database/Logging.cshtml"
                                                                                                                                                                                                          // Cancel only hides the modal; the inputs keep any
                                                                                                                                                                                                          // edits until the page reloads.
                                                                                                                                                                                                          Write(Mivanix.EslControl.Languages.Strings.ButtonCancel);

#line default
#line hidden
                EndContext();
                BeginContext(5774, 55, true);
                WriteLiteral("</button>\r\n                    </div>\r\n                ");
                EndContext();
#line 87 "/Views/Database/Logging.cshtml"
            }

#line default
#line hidden
            BeginContext(5853, 261, true);
            // On page ready the script turns on every popover and sets the chooser's value to an
            // empty string, so the placeholder shows again after a reload instead of a choice the
            // browser may have restored.
            WriteLiteral(@"        </div>
    </div>
</div>

<script>
    $(function () {
        $('[data-toggle=""popover""]').popover();
        $(""#logChooser"").val("""");
    });

    function openLog(selection) {
        $.ajax({
            type: 'get',
            url: '");
            EndContext();
            BeginContext(6115, 39, false);
#line 102 "/Views/Database/Logging.cshtml"
             // The server builds the GetPagination URL and writes it encoded into the JavaScript
             // string, so routing changes need no script edits.
             Write(Url.Action("GetPagination", "Database"));

#line default
#line hidden
            EndContext();
            BeginContext(6154, 889, true);
            // openLog sends a GET with the fixed pagination action and controller names and
            // logname set to the chosen enum member name. A non-blank response replaces the
            // container's HTML; a whitespace-only one leaves the previous table in place. A failed
            // request shows the response text in an alert.
            WriteLiteral(@"',
            data: {
                'paginationAction' : 'PaginationRequest',
                'paginationController': 'Database',
                'logname': selection.value
            },
            success: function (response) {
                if (response.trim().length > 0) { //Logtable partial returned
                    $('#logpaginationtable').html(response);
                }
            },
            error: function (xhr) {
                alert(xhr.responseText);
            }
        });
    }

    $(""#logSettings"").on(""click"", function () {
        $(""#loggingSettingsModal"").modal(""show"");
    });

    $(""#logSettingsCancelButton"").on(""click"", function () {
        $(""#loggingSettingsModal"").modal(""hide"");
    });

    $(""#logSettingsSaveButton"").on(""click"", function () {
        $.ajax({
            type: 'post',
            url: '");
            EndContext();
            BeginContext(7044, 41, false);
#line 128 "/Views/Database/Logging.cshtml"
             // URL of the SaveLogSettings action that the Apply handler posts to.
             Write(Url.Action("SaveLogSettings", "Database"));

#line default
#line hidden
            EndContext();
            BeginContext(7085, 896, true);
            // The post sends the three checkbox states as booleans from is(":checked"), which
            // jQuery sends as "true"/"false", plus the raw text of the record-limit box. On
            // success the page reloads, so the modal is rendered again from the stored settings;
            // on failure the server's text is alerted and the form keeps the user's edits.
            WriteLiteral(@"',
            data: {
                'logExceptions': $(""#logExceptionsCheckbox"").is("":checked""),
                'logMessages': $(""#logMessagesCheckbox"").is("":checked""),
                'maxLogRecords': $(""#maxLogMessagesInput"").val(),
                'deleteLogTables': $(""#deleteLogTablesCheckbox"").is("":checked""),
                'deleteStatusTables': $(""#deleteStatusTablesCheckbox"").is("":checked"")
            },
            success: function () {
                location.reload();
            },
            error: function (xhr) {
                alert(xhr.responseText);
            }
        });
    });
</script>

<style>
    input {
        border: 1px solid #a9a9a9;
        border-radius: 4px;
        padding-left: 4px;
        padding-right: 4px;
        outline: none;
    }

    #logSettings:hover {
        cursor: pointer;
    }

</style>

");
            EndContext();
            BeginContext(7982, 67, false);
#line 160 "/Views/Database/Logging.cshtml"
// Rendered last, after the inline script and styles, so all page elements already exist when its
// output is written.
Write(await Html.PartialAsync("~/Views/Shared/_DigitsInputFilter.cshtml"));

#line default
#line hidden
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The five RazorInject properties are set by the view activator before ExecuteAsync runs.
        /// Url builds the two action URLs, and Html renders both partials.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to LogSettings to match the page's model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IHtmlHelper<EslCoreWebApplication.General.AdvancedHelper.LogSettings> Html { get; private set; }
    }
}
#pragma warning restore 1591
