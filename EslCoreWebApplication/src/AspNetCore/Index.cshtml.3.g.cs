#pragma warning disable 1591

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
#nullable restore
#line 1 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\_ViewImports.cshtml"
using EslCoreWebApplication;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\_ViewImports.cshtml"
using EslCoreWebApplication.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\_ViewImports.cshtml"
using Mivanix.EslControl.Processors;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"dbdea40c16003f2830c375e07696a731cabaed63", @"/Views/ESL/Index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_ESL_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<EslViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 19 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
  
    ViewData["Title"] = "ESL Commander";

#line default
#line hidden
#nullable disable
            WriteLiteral("<style>\r\n    .scanner {\r\n        width: 100%;\r\n        height: 540px;\r\n        overflow: hidden;\r\n        margin: 0;\r\n    }\r\n\r\n        .scanner .lastScan table {\r\n            margin: 0 auto;\r\n        }\r\n\r\n    .scannerImg {\r\n        width: 100%;\r\n        height: 100%;\r\n        object-fit: cover;\r\n    }\r\n\r\n    .blurredTag {\r\n        background: linear-gradient(134deg, #ff3deb, #34befa, darkorchid);\r\n        background-size: 180% 180%;\r\n        animation: gradient-animation 3s ease infinite;\r\n    }\r\n\r\n    @@keyframes gradient-animation {\r\n        0% {\r\n            background-position: 0% 50%;\r\n        }\r\n\r\n        50% {\r\n            background-position: 100% 50%;\r\n        }\r\n\r\n        100% {\r\n            background-position: 0% 50%;\r\n        }\r\n    }\r\n\r\n    .scannerText {\r\n        padding: 22px;\r\n        border-radius: 8px;\r\n        margin: 6px;\r\n    }\r\n\r\n    grid {\r\n        display: grid;\r\n        grid-template-columns: 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em 1em;\r\n    }\r\n</style>\r\n\r\n<div id=\"img-modal\" class=\"modal\">\r\n    <closeScanner class=\"close\">");
            WriteLiteral("&times;</closeScanner>\r\n    <div class=\"modal-content\">\r\n        ");
#nullable restore
#line 97 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
   Write(await Html.PartialAsync("~/Views/Partials/_Scanner.cshtml", new EslScannerModel(0, 0.0, "Online")));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
    </div>
</div>

<button type=""button"" class=""collapsible"">Settings</button>
<div class=""content"">
    <form class=""userInput"">
                            <table>
                                <tr id=""pollInterval"">
                                    <td>");
#nullable restore
#line 105 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
               Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderPollInterval);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                                    <td><input name=\"PollInterval\" /></td>\r\n                                </tr>\r\n                                <tr id=\"associateInterval\">\r\n                                    <td>");
#nullable restore
#line 108 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
               Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderScanInterval);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td> ");
            WriteLiteral(@"
                                    <td><input name=""AssociateInterval"" /></td>
                                </tr>
                                <tr id=""pollTimeout"">
                                    <td>");
#nullable restore
#line 111 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
               Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderPollTimeout);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</td>
                                    <td><input name=""PollTimeout"" /></td>
                                </tr>
                                <tr id=""pollInfoRatio"">
                                    <td>");
#nullable restore
#line 114 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
               Write(Mivanix.EslControl.Languages.Strings.LabelPollInfoRatio);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</td>
                                    <td><input name=""PollInfoRatio"" /></td>
                                </tr>
                                <tr>
                                    <td>
                                        <button type=""submit"" onclick=""sendSettings(event)"" class=""btn btn-primary"">");
#nullable restore
#line 118 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                                                                              Write(Mivanix.EslControl.Languages.Strings.ButtonSave);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                                    </td>\r\n                                </tr>\r\n                            </table>\r\n                        </form>\r\n</div>\r\n\r\n");
#nullable restore
#line 124 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
 if(Model.DisplayOptions == "true") {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"    <button type=""button"" class=""collapsible"">Global Display Options</button>
    <div class=""content"">
        <form class=""userInput"">
            <fieldset class=""displayOptions"">
                <legend>");
#nullable restore
#line 129 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                   Write(Mivanix.EslControl.Languages.Strings.DisplayOptionsTitle);

#line default
#line hidden
#nullable disable
            WriteLiteral(" </legend>\r\n                ");
            WriteLiteral("\r\n");
            WriteLiteral("                <input type=\"radio\" name=\"normalDisplayOption\" value=\"normal\">\r\n                <label for=\"normalDisplayOption\">");
#nullable restore
#line 133 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                            Write(Mivanix.EslControl.Languages.Strings.ComboBoxDisplayOptionNormal);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
                <br><input type=""radio"" name=""invertedDisplayOption"" value=""inverted"">
                <label for=""invertedDisplayOption"">");
#nullable restore
#line 135 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                              Write(Mivanix.EslControl.Languages.Strings.ComboBoxDisplayOptionFlipped);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
                <br><input type=""radio"" name=""NoDisplayOption"" value=""off"">
                <label for=""NoDisplayOption"">");
#nullable restore
#line 137 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                       Write(Mivanix.EslControl.Languages.Strings.ComboBoxDisplayOptionNoDisplay);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
                <input id=""pickDisplayOptions"" type=""hidden""></input>
            </fieldset>
            <abbr title=""Fill in the boxes below to send specific images to the ESL regardless of the image sent from controller. NOWAIT MUST BE CHECKED TO USE"">
                <fieldset class=""sendImage"">
                    <legend>");
#nullable restore
#line 142 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                       Write(Mivanix.EslControl.Languages.Strings.DisplayOptionsPickImageTitle);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</legend>
                    <label>Image ID</label>
                    <input pattern=""[0-9]{1,}"" id=""imageIDInput"" />
                    <div>
                        <label>Image File Name</label>
                        <input pattern=""^[a-z0-9A-Z]{1,16}\.[a-zA-Z0-9]{3}"" id=""imageFileInput"" />
                    </div>
                    <div>
                        <label>NOW_WAIT bit</label> <input name=""nowait"" id=""sendImageNOWAIT"" type=""checkbox"" value=""true"" /> <br>
                    </div>
                    <div>
                        <label for=""voltagePicker"">Battery Capacity</label>
                        <ul>
                            <li><input id=""batteryCapacity10"" name=""battery"" type=""radio"" />10%</li>
                            <li><input id=""batteryCapacity30"" name=""battery"" type=""radio"" />30%</li>
                            <li><input id=""batteryCapacity50"" name=""battery"" type=""radio"" />50%</li>
                            <li><input id=""batteryCapacity80"" name=""battery"" type=""radio"" />8");
            WriteLiteral(@"0%</li>
                            <li><input id=""batteryCapacity100"" name=""battery"" type=""radio"" />100%</li>
                        </ul>
                    </div>

                    <input id=""sendImage"" type=""hidden""></input>
                </fieldset>
            </abbr>
        </form>
    </div>
");
#nullable restore
#line 166 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"userInput\">\r\n    <form>\r\n        <input type='file' name=\"file\" onchange='performAction($(\"input[type=file]\")[0].files[0])' style='display: none'>\r\n    </form>\r\n    <table>\r\n        <tr>\r\n            <td> ");
#nullable restore
#line 170 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
            Write(Mivanix.EslControl.Languages.Strings.ExportCSV);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                <input type=""file"" id=""Files"" onchange=""readFromCSV()"" accept="".csv"" />
                <button onclick=""document.getElementById('Files').click()"">Upload</button>
            </td>
        </tr>
        <tr>
            <td>
                <button name=""add"" onclick=""AddClicked(this)"" value=""add"">Add</button>
                <label>");
#nullable restore
#line 177 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                  Write(Mivanix.EslControl.Languages.Strings.LabelAddESL);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
            </td>
            <td>
                <input name=""MAC"" id=""textMAC"" autofocus placeholder=""Last 6 Digits of MAC"" required minLength=""6"" maxLength=""17"" onkeydown=""checkMAC(event)"" />
            </td>
            <td>
                <button onclick=""remove(event)"">");
#nullable restore
#line 183 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                           Write(Mivanix.EslControl.Languages.Strings.ButtonRemove);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</button>
            </td>

            <td>
                <button class=""but-ex"" type=""submit"">Export</button>
            </td>
            <td><input id=""changedData"" type=""hidden""></input></td>
        </tr>
        <tr>
            <td>");
#nullable restore
#line 191 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
           Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderIndex);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n            <td>");
#nullable restore
#line 192 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
           Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderMAC);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n            <td>");
#nullable restore
#line 193 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
           Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderStatus);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n        </tr>\r\n        ");
#nullable restore
#line 195 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
       Write(Html.EslList(Model.EslList));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
    </table>
</div>

<script>
    // COLLAPSIBLE START
    var coll = document.getElementsByClassName(""collapsible"");
    var i;
    for (i = 0; i < coll.length; i++) {
        coll[i].addEventListener(""click"", function () {
            this.classList.toggle(""active"");
            var content = this.nextElementSibling;
            if (content.style.display === ""block"") {
                content.style.display = ""none"";
            } else {
                content.style.display = ""block"";
            }
        });
    }
</script>

<script>
    document.getElementsByClassName('but-ex')[0].addEventListener('click',
        () =>
        {
            exportCSV();
        }
    );
</script>

<script>

    function checkMAC(event) {
        var textMAC = document.getElementById('textMAC').value;
        if (event.keyCode == 13) {
            AddClicked();
        } 
    }
</script>

");
            WriteLiteral(@"
    <script>
        // Get the modal
        var modal = document.getElementById(""img-modal"");

        let scanners = Object.values(document.getElementsByClassName(""scanner""));
        scanners.forEach((scanner) => {
            scanner.onclick = function () {
                modal.style.display = ""block"";
            }
        });

        // When the user clicks on <span> (x), close the modal
        let closes = Object.values(document.getElementsByTagName(""closeScanner""));
        closes.forEach((close) => {
            close.onclick = function () {
                modal.style.display = ""none"";
            }
        });

        // When the user clicks anywhere outside of the modal, close it
        window.onclick = function (event) {
            if (event.target == modal) {
                modal.style.display = ""none"";
            }
        }
    </script>
");
#nullable restore
#line 221 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
  
    ViewData["Title"] = "ESL Commander";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            DefineSection("Scripts", async() => {
                WriteLiteral("\r\n    <script>\r\n        function readFromCSV() {\r\n            var file = document.getElementById(\"Files\").files[0];\r\n\r\n            if (file !== undefined) {\r\n                performAction(file);\r\n            }\r\n            return;\r\n        }\r\n    </script>\r\n    ");
#nullable restore
#line 232 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
     if (ViewBag.ErrorMessage != null)
    {

#line default
#line hidden
#nullable disable
                WriteLiteral("        <script>\r\n            alert(\'");
#nullable restore
#line 234 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
              Write(global::System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Convert.ToString((object)ViewBag.ErrorMessage) ?? string.Empty));

#line default
#line hidden
#nullable disable
                WriteLiteral("\');\r\n        </script>\r\n");
#nullable restore
#line 236 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
    }

#line default
#line hidden
#nullable disable
                WriteLiteral("    ");
#nullable restore
#line 237 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
     if (Model.DisplayOptions == "true")
    {

#line default
#line hidden
#nullable disable
                WriteLiteral(@"        <script>
            updateDisplayOptionsLogic = function (event) {
                document.getElementById(""sendImage"").value = """";
                document.getElementsByName(""nowait"")[0].checked = false;
                document.getElementById(""imageIDInput"").value = """";
                document.getElementById(""imageFileInput"").value = """";

                document.getElementById(""pickDisplayOptions"").value = event.target.value;
            }

            sendImage = function (event) {
                document.getElementById(""sendImage"").value = """";
                document.getElementById(""pickDisplayOptions"").value = """";
                var sendImgNOWAIT = document.getElementsByName(""nowait"")[0];

                if (sendImgNOWAIT.checked === true) {
                    if (document.getElementById(""imageIDInput"").value != """" && document.getElementById(""imageFileInput"").valu");
                WriteLiteral(@"e != """") {
                        let imageID = Number(document.getElementById(""imageIDInput"").value);
                        let imageFile = document.getElementById(""imageFileInput"").value;
                        if (imageFile.length === 8 + 4 && isNaN(imageID) === false) {
                            document.getElementById(""sendImage"").value = Array.from({ length: 8 + 4 }, (x, i) => imageFile.charCodeAt(i))
                                .concat([(imageID >> 0) & 0xff, (imageID >> 8) & 0xff, (imageID >> 16) & 0xff, (imageID >> 24) & 0xff])
                                .concat([sendImgNOWAIT.checked ? 1 : 0])
                                .concat(batteryCapacity);
                        }
                    }
                }
            }
        </script>
    <script>
        // SEND IMAGE START
        let sendImageRadio = document.getElementsByClassName(""sendImage"")[0];
        let sendImageInputs = Object.values(sendImageRadio.getElementsByTagName(""input""));
        sendImageInp");
                WriteLiteral(@"uts.forEach((sendImageInput) => {
            sendImageInput.addEventListener(""change"", sendImage);
        });
        // SEND IMAGE END
        // ELEMENTARY DISPLAY OPTIONS START
        let displayRadio = document.getElementsByClassName(""displayOptions"")[0];
        let inputs = Object.values(displayRadio.getElementsByTagName(""input""));
        inputs.forEach((input) => {
            input.addEventListener(""change"", updateDisplayOptionsLogic);
        });
        // ELEMENTARY DISPLAY OPTIONS END
    </script>
    ");
#nullable restore
#line 267 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
    }

#line default
#line hidden
#nullable disable
                WriteLiteral("    <script>\r\n        function readFromCSV() {\r\n            var input = \"");
#nullable restore
#line 270 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                   Write(global::System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Path.GetDirectoryName(Request.HasFormContentType ? (string)Request.Form["file"] : null) ?? string.Empty));

#line default
#line hidden
#nullable disable
                WriteLiteral(@""" + ""\\"" + document.getElementById(""Files"").value.split(""\\"").pop();
            window.location.href = window.location.href + ""/?file="" + input;
        }

    </script>

    <script>
        // POLLING SETTINGS START
        let settingsDiv = document.getElementsByClassName(""content"")[0];
        settingsDiv.getElementsByTagName(""input"").namedItem(""PollInterval"").value = ");
#nullable restore
#line 279 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                                                                Write(Model.PollIntervalMs);

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n        settingsDiv.getElementsByTagName(\"input\").namedItem(\"AssociateInterval\").value = ");
#nullable restore
#line 280 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                                                                            Write(Model.AssociateInfoPeriod);

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n        settingsDiv.getElementsByTagName(\"input\").namedItem(\"PollTimeout\").value = ");
#nullable restore
#line 281 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                                                                Write(Model.PollTimeout.TotalSeconds);

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n        settingsDiv.getElementsByTagName(\"input\").namedItem(\"PollInfoRatio\").value = ");
#nullable restore
#line 282 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                                                                                Write(Model.PollInfoRatio);

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n        // POLLING SETTINGS END\r\n    </script>\r\n");
            }
            );
            WriteLiteral("\r\n");
            DefineSection("_LanguageJavascript", async() => {
                WriteLiteral("\r\n    <script>\r\n        const languageID = \"");
#nullable restore
#line 287 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
                             Write(CultureInfo.CurrentCulture.Name);

#line default
#line hidden
#nullable disable
                WriteLiteral("\";\r\n        var xLangMap = {\r\n");
#nullable restore
#line 289 "C:\Users\developer\source\repos\eslcmd-controller\EslCoreWebApplication\Views\ESL\Index.cshtml"
               Write(Html.Raw(PageConstants.GetLanguageJavascript()));

#line default
#line hidden
#nullable disable
                WriteLiteral("        }\r\n        xLangMap [languageID];\r\n    </script>\r\n");
            }
            );
            WriteLiteral("\r\n");
            DefineSection("_StyleSheets", async() => {
                WriteLiteral("\r\n    <link rel=\"stylesheet\" href=\"css/ESLPage.css\" />\r\n");
            }
            );
            WriteLiteral(@"
    <!-- GLOBAL DISPLAY OPTIONS TEMPLATE START-->

    <!-- GLOBAL DISPLAY OPTIONS END -->
    <!-- CSV Export -->
    <script>
        function exportCSV() {
            let table = document.getElementsByTagName(""esl-list"")[0];
            let rows = Array.from(table.getElementsByTagName(""tr""));
            let fields = Array.prototype.map.call(rows, x => Array.prototype.map.call(x.getElementsByTagName(""td""), y => y.innerText));
            let csv = fields.filter((x, i) => 0 < i).map(x => x.join()).join(""\r\n"");
            let sampleCsv = fields.filter((x, i) => 0 < i).map(x => x.map(() => """").join()).join(""\r\n"");
            let dataFile = new Blob([csv], { type: ""text/csv"" });
            let sampleFile = new Blob([sampleCsv], { type: ""text/csv"" });

            let download = document.createElement(""a"");
            download.href = URL.createObjectURL(sampleFile);
            download.setAttribute(""download"", ""Sample.csv"");
            download.click();

            let download2 = document.createElement(""a"");
            d");
            WriteLiteral("ownload2.href = URL.createObjectURL(dataFile);\r\n            download2.setAttribute(\"download\", \"ExportFiles.csv\");\r\n            download2.click();\r\n        }\r\n    </script>\r\n    <!-- CSV Export End-->\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<EslViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
