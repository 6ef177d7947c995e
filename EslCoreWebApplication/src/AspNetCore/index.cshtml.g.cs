[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Database_index), @"mvc.1.0.view", @"/Views/Database/index.cshtml")]
#pragma warning disable 1591

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 1 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Localization;

#line default
#line hidden
#line 1 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
using Mivanix.EslControl.Languages;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"35dae3dea3e66461fd80ea666e464980835f7da6", @"/Views/Database/index.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Database_index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<string>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            BeginContext(124, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(141, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 7 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
   
    if (@Model == "CSV")
    {
        ViewData["Title"] = Strings.ButtonConfigure + " CSV";
    }
    else if (@Model == "SQL")
    {
        ViewData["Title"] = Strings.ButtonConfigure + " SQL";
    }
    else if (@Model == "CSV_Edit" || @Model == "Query")
    {
        ViewData["Title"] = Strings.Edit;
    }
    else
    {
        ViewData["Title"] = Strings.ButtonConfigure;
    }

#line default
#line hidden
            BeginContext(566, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(569, 65, false);
#line 23 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
Write(await Html.PartialAsync("~/Views/Shared/_SharedLibraries.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(634, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(637, 61, false);
#line 24 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
Write(await Html.PartialAsync("~/Views/Shared/_InputFilter.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(698, 53, true);
            WriteLiteral("\r\n\r\n<div>\r\n    <div style=\"display: inline-block;\">\r\n");
            EndContext();
#line 29 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
         if (@Model == "CSV")
        {

#line default
#line hidden
            BeginContext(792, 17, true);
            WriteLiteral("            <h1 >");
            EndContext();
            BeginContext(810, 30, false);
#line 31 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
             Write(Strings.ConfigureCSVConnection);

#line default
#line hidden
            EndContext();
            BeginContext(840, 7, true);
            WriteLiteral("</h1>\r\n");
            EndContext();
#line 32 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
        }
        else if (@Model == "SQL")
        {

#line default
#line hidden
            BeginContext(903, 17, true);
            WriteLiteral("            <h1 >");
            EndContext();
            BeginContext(921, 30, false);
#line 34 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
             Write(Strings.ConfigureSQLConnection);

#line default
#line hidden
            EndContext();
            BeginContext(951, 7, true);
            WriteLiteral("</h1>\r\n");
            EndContext();
#line 35 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
        }
        else if (@Model == "SFTP")
        {

#line default
#line hidden
            BeginContext(1015, 17, true);
            WriteLiteral("            <h1 >");
            EndContext();
            BeginContext(1033, 31, false);
#line 37 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
             Write(Strings.ConfigureSFTPConnection);

#line default
#line hidden
            EndContext();
            BeginContext(1064, 7, true);
            WriteLiteral("</h1>\r\n");
            EndContext();
#line 38 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
        }
        else if (@Model == "CSV_Edit")
        {

#line default
#line hidden
            BeginContext(1132, 17, true);
            WriteLiteral("            <h1 >");
            EndContext();
            BeginContext(1150, 12, false);
#line 40 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
             Write(Strings.Edit);

#line default
#line hidden
            EndContext();
            BeginContext(1162, 40, true);
            WriteLiteral("</h1>\r\n            <h3>Upload csv</h3>\r\n");
            EndContext();
#line 42 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
        }
        else if (@Model == "Query")
        {

#line default
#line hidden
            BeginContext(1260, 17, true);
            WriteLiteral("            <h1 >");
            EndContext();
            BeginContext(1278, 12, false);
#line 44 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
             Write(Strings.Edit);

#line default
#line hidden
            EndContext();
            BeginContext(1290, 35, true);
            WriteLiteral("</h1>\r\n            <h3>Query</h3>\r\n");
            EndContext();
#line 46 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
        }

#line default
#line hidden
            BeginContext(1336, 1764, true);
            WriteLiteral(@"    </div>
    <div style=""display: inline-block; margin-left: 10px;"">
        <div class=""spinner""></div>
    </div>
</div>

<div class=""screen"">
    <div class=""slideDiv"">
        <div id=""_UploadOrSFTP"" class=""content""></div>
        <div id=""connectionSettings"" class=""content""></div>
        <div id=""_CsvUpload"" class=""content""></div>
        <div id=""_SFTP"" class=""content""></div>
        <div id=""_FileSelection"" class=""content""></div>
        <div id=""_CSVTableSFTP"" class=""content""></div>
        <div id=""_TableSelection"" class=""content""></div>
        <div id=""_AskFrequency"" class=""content""></div>
        <div id=""_AskBandwidth"" class=""content""></div>
        <div id=""_Replace"" class=""content""></div>
        <div id=""_AskGeneratedTables"" class=""content""></div>
        <div id=""_AskPermissionStaging"" class=""content""></div>
        <div id=""_CreateStagingError"" class=""content""></div>
        <div id=""_CreateStagingTriggersError"" class=""content""></div>
        <div id=""_ManualStaging"" class=""content""></div>
        <div id=""_AskReadOnly"" class=""content");
            WriteLiteral(@"""></div>
        <div id=""_SameStructure"" class=""content""></div>
        <div id=""_DiffStructure"" class=""content""></div>
        <div id=""_AddOrActionColumn"" class=""content""></div>
        <div id=""_ReplaceOrOverwriteFile"" class=""content""></div>
        <div id=""_AskLocalOverWriteMode"" class=""content""></div>
        <div id=""_OkNewConnection"" class=""content""></div>
        <div id=""_OkNewImport"" class=""content""></div>
        <div id=""_OkNewOverwrite"" class=""content""></div>
        <div id=""_CSVDiffFormatError"" class=""content""></div>
    </div>
</div>

<script>
    $(document).ready(function () {
        //actually all of them can be visible and the content can be emptied or filled using ajax requests
        if (""");
            EndContext();
            BeginContext(3101, 5, false);
#line 88 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
            Write(Model);

#line default
#line hidden
            EndContext();
            BeginContext(3106, 20, true);
            WriteLiteral("\" == \"CSV_Edit\" || \"");
            EndContext();
            BeginContext(3127, 5, false);
#line 88 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
                                                         Write(Model);

#line default
#line hidden
            EndContext();
            BeginContext(3132, 368, true);
            WriteLiteral(@""" == ""CSV"") {
            $(""#_CsvUpload"").addClass(""visible"");
            $.ajax({
                url: ""/Database/LoadStep"",
                type: ""GET"",
                data: { ""LoadStep"": ""_CsvUpload"" },
                success: function (result) {
                    $(""#_CsvUpload"").html(result);
                }
            })
        } else if (""");
            EndContext();
            BeginContext(3501, 5, false);
#line 100 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
              Write(Model);

#line default
#line hidden
            EndContext();
            BeginContext(3506, 4146, true);
            WriteLiteral(@""" == ""SFTP"") {
            $(""#_SFTP"").addClass(""visible"");
            $.ajax({
                url: ""/Database/LoadStep"",
                type: ""GET"",
                data: { ""LoadStep"": ""SFTPConn"" },
                success: function (result) {
                    $(""#_SFTP"").html(result);
                }
            })
        } else if (location.pathname.indexOf(""/ApiCsv"") >= 0 || location.pathname.indexOf(""/CMS"") >= 0) {
            $(""#connectionSettings"").addClass(""visible"");
            $.get(""/Database/LoadStep"", { ""LoadStep"": location.pathname.indexOf(""/CMS"") >= 0 ? ""_ManualCMS"" : ""ApiCsvConn"" }, function (result) {
                $(""#connectionSettings"").html(result);
            });
        } else {
            $(""#connectionSettings"").addClass(""visible"");
            $.ajax({
                url: ""/Database/SQLConn"",
                type: ""GET"",
                data: {""Conn"": ""Data""},
                success: function (result) {
                    $(""#connectionSettings"").html(result);
                }
            })
        }
        $("".spinner"").hide();
    });

    $(document).ajaxComplete(function () {
        $("".spinner"").hide();
    });

    $(document).ajaxSend(function () {
        $("".spinner"").show();
    });

    var shift = 0;
    var loadMsg = ""Loading..."";
    function csvFileData() {
        var data = new FormData();
        data.append(""file"", $('#upload input')[0].files[0]);
        return data;
    }
    function goto(target, ev) {
        if (target && target.loadStep) {
            if (target.loadStep.charAt(0) == '/') {
                location.href = target.loadStep;
                return;
            }
            target = target.loadStep;
        }
        if (typeof ev !== 'undefined') {
            evt =");
            WriteLiteral(@" ev;
        } else {
            evt = event;
        }
        if (typeof target !== 'undefined') {

            var current = $(evt.target).closest("".content"");
            var target = $(""#"" + target);
            var next = current.index() < target.index();
            var iterator = next ? current.next() : current.prev();
            while (iterator.index($("".slideDiv"").children()) != target.index($("".slideDiv"").children())) {
                iterator.removeClass(""visible"");
                iterator = next ? iterator.next() : iterator.prev();
            }
            shift += next ? -100 : 100;
            target.addClass(""visible"");
            if (target.is("":empty"") || target.attr('id') == ""_TableSelection"" || target.attr('id') == ""_AskGeneratedTables"" || target.attr('id') == ""_FileSelection"") {
                target.html(""Loading..."");
                $.ajax({
                    url: ""/Database/LoadStep"",
                    type: ""GET"",
                    data: {""LoadStep"":");
            WriteLiteral(@" target[0].id},
                    success: function (result) {
                        target.html(result);
                    }
                })
            }
        } else {
            shift += 100;
            setTimeout(function () { //after transition is done
                $(evt.target).closest("".content"").nextAll().addBack().removeClass(""visible"");
            }, 350);
        }
        $('.slideDiv').css('left', shift + ""%"");
    }


    function ConnectSFTP(event) {
        $.ajax({
            url: ""/Database/ConnectSFTP"",
            type: ""POST"",
            data: new FormData($(event.target).closest(""form"")[0]),
            processData: false,
            contentType: false,
            complete: function (result) {
                if (result.status == ""200"")
                    goto(result.responseJSON, event);
                else
                    alert(result.responseText);
            },
            succes: function (result) {
            },
         ");
            WriteLiteral(@"   error: function (result) {
                alert(""Cannot connect to this SFTP server."");
            }
        })
    }

    function ConnectSQL(event) {
        $.ajax({
            url: ""/Database/ConnectSQL"",
            type: ""POST"",
            data: new FormData($(event.target).closest(""form"")[0]),
            processData: false,
            contentType: false,
            complete: function (result) {
                if (result.status == ""200"")
                    goto(result.responseJSON, event);
                else
                    alert(result.responseText);
            }
        })
    }

    function upload(event) {
        if ($(""#tableDiv.edit"").length > 0) {
            toggleEditMode();
        }
        event.preventDefault();
        if ($('#upload input')[0].files.length > 0) {
            $(""#tableDiv"").html(loadMsg);
            $('body').addClass('loading');
            var data = new FormData;
            data.append(""file"", $('#upload input')[0].fi");
            WriteLiteral(@"les[0]);
            data.append(""isNewSource"", """);
            EndContext();
            BeginContext(7653, 5, false);
#line 264 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
                                   Write(Model);

#line default
#line hidden
            EndContext();
            BeginContext(7658, 10385, true);
            WriteLiteral(@""" == ""CSV"");
            $.ajax({
                url: '/Database/CSVUpload',
                type: 'POST',
                data: data,
                processData: false,
                contentType: false,
                success: function (result) {
                    $(""#explanation"").show();
                    $(""#tableDiv"").html(result);
                    updateConfirmButton();
                },
                error: function (xhr, status, error) {
                    alert(xhr.responseText);
                }
            })
        }
    }

    function SubmitNewCSVTable(event) {
        var PrimaryKey = [];
        var HeaderNames = [];
        var headers = $(""#tablePreview th:visible"");
        $.each($(""#tablePreview th:has(.Key:visible)""), function (index, elem) {
            PrimaryKey.push(headers.index(elem));
        });
        $.each($(""#tablePreview th:visible p""), function (index, elem) {
            HeaderNames.push($(elem).html());
        });
        $");
            WriteLiteral(@".ajax({
            url: ""/Database/SubmitNewCSVTable"",
            type: ""POST"",
            data: { 'Headers': HeaderNames, 'PrimaryKey': PrimaryKey, 'Id': headers.index($(""#tablePreview th:has(.Id:visible)"")), 'Name': headers.index($(""#tablePreview th:has(.Name:visible)"")) }, //todo also header names? no should not be necesary because if you change display names, and upload a new file in the same format, it still finds matches with the old one, hmm, but if your source file names change, to what you renamed headers to, it won't match. Maybe separate sourcename/displayname
            complete: function (result) {
                if (result.status == 200)
                    goto(result.responseJSON, event);
                else
                    alert(result.responseText);
            }
        })
    }

    function SubmitCSVOverwriteFile(event) {
        $.ajax({
            url: ""/Database/CsvUploadDbase"",
            type: ""POST"",
            data: csvFileData(), processData: false, contentType: false,
            complete: f");
            WriteLiteral(@"unction (result) {
                goto(result.responseJSON, event);
            }
        })
    }

    function SubmitCSVChangeFile(event) {
        $.ajax({
            url: ""/Database/CsvUploadChangeFile"",
            type: ""POST"",
            data: csvFileData(), processData: false, contentType: false,
            complete: function (result) {
                goto(result.responseJSON, event);
            }
        })
    }

    function SubmitTable(event) {
        $.ajax({
            url: ""/Database/SubmitNewSQLTable"",
            type: ""POST"",
            data: { 'Id': $(""th:visible"").index($(""th:has(.Id:visible)"")), 'Name': $(""th:visible"").index($(""th:has(.Name:visible)"")),
                'Barcode': $(""th:visible"").index($(""th:has(.Barcode:visible)"")), 'selectedTable': $(""#ProductTable"").val(),
                'PrimaryKey': $.map($(""th:visible:has(.Key:visible)""), function (th) { return $(""th:visible"").index(th); }) },
            complete: function (result) {
                if (result.status == 200)
                    goto(result.responseJSON, event);
                else
                    alert(result.responseText);
            }
        });
    }

    function submitSchedule(freqNumber, freqUnit, start, immediateUpdates, event) {
        $.ajax({
        ");
            WriteLiteral(@"    url: ""/Database/SubmitSchedule"",
            type: ""POST"",
            data: { ""freqNumber"": freqNumber, ""freqUnit"": freqUnit, ""start"": start, ""immediateUpdates"": immediateUpdates },
            complete: function (result) {
                goto(result.responseJSON, event);
            }
        });
    }

    function SubmitDataOption(option, event) {
        $.ajax({
            url: ""/Database/SubmitDataOption"",
            type: ""POST"",
            data: { ""option"": option},
            complete: function (result) {
                goto(result.responseJSON, event);
            }
        });
    }

    function SubmitWriteLocalOverWriteMode(localOverWriteMode, event) {
        $.ajax({
            url: ""/Database/SubmitWriteLocalOverWriteMode"",
            type: ""POST"",
            data: { ""localOverWriteMode"": localOverWriteMode },
            complete: function (result) {
                goto(result.responseJSON, event);
            }
        });
    }

    function sub");
            WriteLiteral(@"mitWritePermission(writePermission, event, localOverWriteMode = """") {
            $.ajax({
                url: ""/Database/SubmitWritePermission"",
                type: ""POST"",
                data: { ""permission"": writePermission == ""ReadWrite"", ""localOverWriteMode"": localOverWriteMode },
                complete: function (result) {
                    goto(result.responseJSON, event);
                }
            });
    }

    function submitStaging(choice, event) {
        if (choice == ""Manual"") {
            goto(""_ManualStaging"", event)
        } else {
            $.ajax({
                url: ""/Database/CreateStaging"",
                type: ""POST"",
                complete: function (result) {
                    goto(result.responseJSON, event);
                },
                error: function (result) {
                    goto(""_CreateStagingError"", event);
                }
            })
        }
    }

    function confirmImportCSV(replace, event) {
        $.ajax");
            WriteLiteral(@"({
            url: replace == true || replace == ""True"" ? ""/Database/CsvUploadDbase"" : ""/Database/CsvUploadChangeFile"",
            type: ""POST"",
            data: csvFileData(), processData: false, contentType: false,
            complete: function (result) {
                goto(result.responseJSON, event);
            }
        });
    }


    function verifyStagingTable(event) {
        $.ajax({
            url: ""/Database/CheckStagingTable"",
            type: ""POST"",
            success: function (result) {
                if (result) {
                    goto(result, event);
                } else {
                    //still no staging
                }
            }
        })
    }

    function updateConfirmButton() {
        var nextButton = $('#submitCSV, #submitSQL');
        if ($('.Key:visible').length > 0 && $('.Id:visible').length > 0 && $('.Name:visible').length > 0) {
            nextButton.removeClass('btn-secondary');
            nextButton.addClass('btn-primary');
            nextButton[0].disabled = false;
        } else {
            nextButton.remo");
            WriteLiteral(@"veClass('btn-primary');
            nextButton.addClass('btn-secondary');
            nextButton[0].disabled = true;
        }
    }

    function toggleEditMode() {
        var nextButton = $('#submitCSV, #submitSQL');
        $(""#save"").toggle();
        nextButton.toggle();
        $(""#discard"").toggle();
        $(""#edit"").toggle();
        $('#tableDiv').toggleClass('default edit');
        updateConfirmButton();
    };

    function save() {
        $.each($(""tr.header th""), function (i, elem) {
            //copy .edit to .default
            if ($("".edit input"", $(elem)).val() != """") {
                $("".default p"", $(elem)).html($("".edit input"", $(elem)).val());
            } else if ($("".edit input"", $(elem))[0].placeholder.replace(""..."", """") != $("".default p"", $(elem)).html()) {
                $("".default p"", $(elem)).html($("".edit input"", $(elem))[0].placeholder.replace(""..."", """"));
            }
            if ($("".edit .Key:visible"", $(elem)).length >= 1)
             ");
            WriteLiteral(@"   $("".default .Key"", $(elem)).show();
            else
                $("".default .Key"", $(elem)).hide();
            if ($("".edit .Id:visible"", $(elem)).length >= 1)
                $("".default .Id"", $(elem)).show();
            else
                $("".default .Id"", $(elem)).hide();
            if ($("".edit .Name:visible"", $(elem)).length >= 1)
                $("".default .Name"", $(elem)).show();
            else
                $("".default .Name"", $(elem)).hide();
        });
        toggleEditMode();
    }

    function discard() {
        $.each($(""tr.header th""), function (i, elem) {
            //copy .default to .edit
            if ($(""tr.header"").hasClass(""HasHeader"")) {
                $("".edit input"", $(elem)).val($("".default p"", $(elem)).html());
            } else {
                $("".edit input"", $(elem)).val("""");
            }
            //css(""display"") != ""none"" because .default is invisible, so .Key:invisible wouldn't work
            if ($("".default .Key"", $(ele");
            WriteLiteral(@"m)).css(""display"") != ""none"") {
                AddKey($("".edit .Key"", $(elem)));
            } else {
                RemoveIcon($("".edit .Key"", $(elem)));
            }
            if ($("".default .Id"", $(elem)).css(""display"") != ""none"") {
                AddId($("".edit .Id"", $(elem)));
            } else {
                RemoveIcon($("".edit .Id"", $(elem)));
            }
            if ($("".default .Name"", $(elem)).css(""display"") != ""none"") {
                AddName($("".edit .Name"", $(elem)));
            } else {
                RemoveIcon($("".edit .Name"", $(elem)));
            }
        });
        if ($(""#edit"").is("":hidden""))
            toggleEditMode();
    }
</script>

<style>
    #tableDiv table input {
        border: 1px solid #a9a9a9;
        border-radius: 4px;
        padding-left: 4px;
        padding-right: 4px;
        outline: none;
        width: calc(100% - 22px);
        min-width: 130px;
    }

    .content button {
        margin: 2px 0px 2px 0px;
 ");
            WriteLiteral(@"   }

    .screen {
        overflow: hidden;
        width: 100%;
    }

    .slideDiv {
        position: relative;
        overflow: hidden;
        float: left;
        height: auto;
        width: 900%;
        left: 0;
        -webkit-transition: all 0.35s ease-in-out;
        transition: all 0.35s ease-in-out;
    }

        .slideDiv .content {
            position: relative;
            float: left;
            height: auto;
            width: calc(100%/9);
            display: none;
        }

            .slideDiv .content.visible {
                display: inline;
            }

    .fa-plus {
        margin-right: 3px;
        width: 16px;
    }

    .Key {
        margin-right: 3px;
        color: blue;
    }

    .Id {
        margin-right: 3px;
        color: #ff5e00;
    }

    .Name {
        margin-right: 3px;
        color: green;
    }

    .default .edit {
        display: none;
    }

    .edit .default {
        display: none;
   ");
            WriteLiteral(@" }

    .option {
        background: #e0e0e0;
        color: black;
        padding: 6px;
        margin-bottom: 6px;
    }
</style>

");
            EndContext();
            BeginContext(18044, 57, false);
#line 591 "R:\Mivanix\All EslCore2\EslCoreWebApplication\Views\Database\index.cshtml"
Write(await Html.PartialAsync("~/Views/Shared/_Spinner.cshtml"));

#line default
#line hidden
            EndContext();
            BeginContext(18101, 4, true);
            WriteLiteral("\r\n\r\n");
            EndContext();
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<string> Html { get; private set; }
    }
}
#pragma warning restore 1591
