/*
 * Renders a picker for choosing the backup directory on an SFTP server from an
 * SftpConnectionModel. The model's connection fields are written into a getSFTPConfig script
 * function, which builds a JSON body for a given path. On load the script sends an empty path to
 * SftpRequestFolder and puts the returned HTML into #fileSelector, and clicking any element with
 * class directory loads that folder the same way. The Save button posts the path stored in
 * #currentPath's data-path to RequestSFTPIntervalSelector and replaces #contents with the reply,
 * so the SFTP page's main area moves on to the next step.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Template__SFTPDirectorySelector), @"mvc.1.0.view", @"/Views/Template/_SFTPDirectorySelector.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
    using Mivanix.EslControl.Languages;
#nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"e226cafc762613a5703faa7965e8567817ff2787244fd74773e126b3944cc499", @"/Views/Template/_SFTPDirectorySelector.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Template/_SFTPDirectorySelector.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Template__SFTPDirectorySelector : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<EslCoreWebApplication.Models.SftpConnectionModel>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Nothing here is awaited, so the whole page is written synchronously in source order.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div>\r\n    <div style=\"display: inline-block;\">\r\n        <h4>");
#nullable restore
       Write(Strings.PleaseSelectBackupDirectory);

#nullable disable
            WriteLiteral("<i class=\"spinner m-l-10\"></i></h4>\r\n    </div>\r\n</div>\r\n<div id=\"fileSelector\"></div>\r\n<button class=\"btn btn-primary\" id=\"directorySaveButton\">");
#nullable restore
                                                             Write(Strings.ButtonSave);

#nullable disable
            WriteLiteral(@"</button>

<script>
    var SFTPPathCSVFile;

    function getSFTPConfig(path) {
        return JSON.stringify({
            'Hostname': '");
#nullable restore
                    Write(new global::Microsoft.AspNetCore.Html.HtmlString(global::System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Model.Hostname ?? string.Empty)));

#nullable disable
            WriteLiteral("\',\r\n            \'Port\' : \'");
#nullable restore
                 // Written without encoding. Because it sits in quotes, the JSON carries it as a
                 // string, for example "Port":"22" when Port is 22.
                 Write(new global::Microsoft.AspNetCore.Html.HtmlString(Model.Port.ToString()));

#nullable disable
            WriteLiteral("\',\r\n            \'Username\': \'");
#nullable restore
                     // Encoded the same way as the hostname, with null written as an empty string.
                     Write(new global::Microsoft.AspNetCore.Html.HtmlString(global::System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Model.Username ?? string.Empty)));

#nullable disable
            WriteLiteral("\',\r\n            \'Password\': \'");
#nullable restore
                     // Encoded the same way and kept in the page script, so each folder request
                     // and the final save can resend it without asking again.
                     Write(new global::Microsoft.AspNetCore.Html.HtmlString(global::System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Model.Password ?? string.Empty)));

#nullable disable
            WriteLiteral(@"',
            'Path': path
        });
    }

    function requestSFTPFolder(path) {
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
             // Posts the connection settings and path as JSON with the csrfH header. On success
             // the returned HTML replaces #fileSelector, and on failure the response text is shown
             // in an alert.
             Write(Url.Action("SftpRequestFolder", "Template"));

#nullable disable
            WriteLiteral(@"',
            contentType: 'application/json; charset=utf-8',
            headers: { [csrfH]: csrfT },
            data: getSFTPConfig(path),
            success: function (json) {
                $('#fileSelector').html(json);
            },
            error: function (xhr, status, error) {
                alert(xhr.responseText);
            }
        });
    }

    $('#directorySaveButton').on('click', function () {
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
             // The same settings go to this action, but the path comes from the data-path of the
             // #currentPath element that the last folder listing contained.
             Write(Url.Action("RequestSFTPIntervalSelector", "Template"));

#nullable disable
            // On load an empty path is requested. A directory click appends '/' to the element's
            // data-name, so a name of backups requests backups/. The click handler is delegated
            // from document because the directory elements arrive later in replaced HTML.
            WriteLiteral(@"',
            contentType: 'application/json; charset=utf-8',
            headers: { [csrfH]: csrfT },
            data: getSFTPConfig($('#currentPath').data('path')),
            success: function (html) {
                $('#contents').html(html);
            },
            error: function (xhr, status, error) {
                alert(xhr.responseText);
            }
        });
    });

    $(document).ready(function () {
        requestSFTPFolder('');
    });

    $(document).on('click', '.directory', function (event) {
        requestSFTPFolder($(this).data('name') + '/');
    });
</script>

<style>
    .directory {
        cursor: pointer;
        color: #2a9df4 !important;
    }

    .targetfile {
        cursor: pointer;
        color: #32cd32 !important;
    }

    td, th {
        padding: 0 15px;
    }
</style>

");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<EslCoreWebApplication.Models.SftpConnectionModel> Html { get; private set; } = default!;
        #nullable restore
    }
}
#pragma warning restore 1591
