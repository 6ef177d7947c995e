/*
 * Renders a list of SFTP directory entries as an HTML file browser: a toolbar with home and
 * refresh buttons, the current path, and a scrollable table of entries. The first list entry only
 * supplies the path; its FullName is cut back to its parent folder, which becomes both the visible
 * heading and the data-path value that the refresh button sends back. Each remaining entry becomes
 * a table row showing its name, size, modified time and a permission string built by
 * GetRightsString. Directories get a folder link, .txt and .csv files get a link with class
 * targetfile, and other files are plain text. Each element carries the entry's full path in
 * data-name and a class that page script can select on, while the inline script here wires up only
 * the two toolbar buttons.
 */
#pragma checksum "/Views/Shared/_SFTPTreeView.cshtml" "{ff1816ec-aa5e-4d10-87f7-6f4963833460}" "998fda1d1ccaf1fcc319d6d8397e299bbedc60b6"
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Shared__SFTPTreeView), @"mvc.1.0.view", @"/Views/Shared/_SFTPTreeView.cshtml")]
namespace AspNetCore {
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Mivanix.EslControl.Languages;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"998fda1d1ccaf1fcc319d6d8397e299bbedc60b6", @"/Views/Shared/_SFTPTreeView.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Shared__SFTPTreeView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<List<Renci.SshNet.Sftp.ISftpFile>>
    {
        /// <summary>
        /// Writes the whole page from top to bottom into the page's output without awaiting
        /// anything. BeginContext/EndContext pairs bracket each chunk: WriteLiteral emits fixed
        /// markup as it is, while Write HTML-encodes each value it is given.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            BeginContext(145, 2, true);
            WriteLiteral("\r\n");
            EndContext();
#line 10 "/Views/Shared/_SFTPTreeView.cshtml"
  
    // Splits the first entry's full path on '/'. For example, "/home/user/data" gives the pieces
    // "", "home", "user" and "data".
    var paths = this.Model[0].FullName.Split('/');
    var parent_dir = new StringBuilder();
    // Rejoins every piece except the last, each followed by '/'. The example above gives
    // "/home/user/". A path with no '/' yields an empty string, so refresh would then request the
    // same "" as home. A path ending in '/' keeps itself, because its last piece is empty: "/a/b/"
    // stays "/a/b/".
    for (var i = 0; i < paths.Length - 1; i++)
    {
        parent_dir.Append(paths[i]);
        parent_dir.Append('/');
    }

#line default
#line hidden
            BeginContext(374, 2, true);
            WriteLiteral("\r\n");
            EndContext();
            BeginContext(1439, 9, true);
            WriteLiteral("\r\n<div>\r\n");
            EndContext();
            BeginContext(1448, 400, true);
            // The ids homeButton, refreshButton and currentPath are the hooks the script at the
            // end of the page looks up, so renaming any of them means changing that script too.
            WriteLiteral(@"    <div style=""display: inline-block; margin-left: 8px; cursor: pointer;"" id=""homeButton""><img src='../../images/home.png' title=""Home"" style='height: 24px; width: 24px; min-width: 24px;' /></div>
    <div style=""display: inline-block; margin-left: 8px; cursor: pointer;"" id=""refreshButton""><img src='../../images/refresh.png' title=""Refresh"" style='height: 24px; width: 24px; min-width: 24px;' /></div>
    <div style=""display: inline-block; margin-left: 30px;"">
        <h5 id=""currentPath"" data-path=""");
            EndContext();
            BeginContext(1957, 4, false);
#line 28 "/Views/Shared/_SFTPTreeView.cshtml"
                                   // Stores the parent path in the heading's data-path attribute,
                                   // where the refresh handler reads it. Because Write encodes the
                                   // value, a quote inside a path cannot close the attribute
                                   // early.
                                   Write(parent_dir);

#line default
#line hidden
            EndContext();
            BeginContext(1961, 49, true);
            WriteLiteral("\"><img src=\'../../images/folder.png\' style=\'height: ");
            EndContext();
            BeginContext(2010, 2, true);
            WriteLiteral("24");
            EndContext();
            BeginContext(2012, 37, true);
            WriteLiteral("px; width: 24px; min-width: 24px;\' /> ");
            EndContext();
            BeginContext(2054, 4, false);
#line 28 "/Views/Shared/_SFTPTreeView.cshtml"
                                                                                                                       // Writes the same parent path again, this time as
                                                                                                                       // the visible heading text after the folder icon.
                                                                                                                       Write(parent_dir);

#line default
#line hidden
            EndContext();
            BeginContext(2058, 145, true);
            WriteLiteral("</h5>\r\n    </div>\r\n</div>\r\n<br />\r\n\r\n<div id=\"table-wrapper\">\r\n    <div id=\"table-scroll\">\r\n        <table id=\"filesTable\">\r\n            <tr><th>");
            EndContext();
            BeginContext(2204, 12, false);
#line 34 "/Views/Shared/_SFTPTreeView.cshtml"
               // Column headers come from the Strings resource class, so their text follows the
               // current UI language.
               Write(Strings.Name);

#line default
#line hidden
            EndContext();
            BeginContext(2216, 36, true);
            WriteLiteral("</th><th style=\'text-align: right;\'>");
            EndContext();
            BeginContext(2253, 12, false);
#line 34 "/Views/Shared/_SFTPTreeView.cshtml"
                                                                                          Write(Strings.Size);

#line default
#line hidden
            EndContext();
            BeginContext(2265, 36, true);
            WriteLiteral("</th><th style=\'text-align: right;\'>");
            EndContext();
            BeginContext(2302, 15, false);
#line 34 "/Views/Shared/_SFTPTreeView.cshtml"
                                                                                                                                                             Write(Strings.Changed);

#line default
#line hidden
            EndContext();
            BeginContext(2317, 9, true);
            WriteLiteral("</th><th>");
            EndContext();
            BeginContext(2327, 14, false);
#line 34 "/Views/Shared/_SFTPTreeView.cshtml"
                                                                                                                                                                                                            Write(Strings.Rights);

#line default
#line hidden
            EndContext();
            BeginContext(2341, 12, true);
            WriteLiteral("</th></tr>\r\n");
            EndContext();
#line 35 "/Views/Shared/_SFTPTreeView.cshtml"
             // Starts at index 1 because entry 0 only provided the current path above and is never
             // shown as a row.
             for (var i = 1; i < this.Model.Count; i++)
            {
                // Directories and files get different row markup. A directory row leaves the size
                // cell empty, and a file row shows its size in KB.
                if (this.Model[i].IsDirectory)
                {
                
#line default
#line hidden
                BeginContext(2508, 112, true);
                WriteLiteral("\r\n                        <tr>\r\n                            <td>\r\n                                <a data-name=\"");
                EndContext();
                BeginContext(2621, 17, false);
#line 45 "/Views/Shared/_SFTPTreeView.cshtml"
                                    // Puts the directory's full path in data-name on an anchor
                                    // with class "directory", which client script can use to know
                                    // which folder to open.
                                    Write(this.Model[i].FullName);

#line default
#line hidden
                EndContext();
                BeginContext(2638, 218, true);
                WriteLiteral("\" class=\"directory\">\r\n                                    <div style=\"white-space: nowrap\">\r\n                                        <div style=\"display: inline-block\">\r\n                                            <img");
                EndContext();
                BeginWriteAttribute("src", " src=\'", 2856, "\'", 2946, 1);
#line 48 "/Views/Shared/_SFTPTreeView.cshtml"
// Picks the "up" icon only when Name is exactly " .." including the leading space. Any other name,
// including ".." without the space, gets the normal folder icon.
WriteAttributeValue("", 2862, this.Model[i].Name == " .." ? "../../images/folder_up.png" : "../../images/folder.png", 2862, 84, false);

#line default
#line hidden
                EndWriteAttribute();
                BeginContext(2947, 230, true);
                WriteLiteral(" style=\'height: 24px; width: 24px; min-width: 24px;\' />\r\n                                        </div>\r\n                                        <div style=\"display: inline-block\">\r\n                                            <p> ");
                EndContext();
                BeginContext(3178, 13, false);
#line 51 "/Views/Shared/_SFTPTreeView.cshtml"
                                       Write(this.Model[i].Name);

#line default
#line hidden
                EndContext();
                BeginContext(3191, 314, true);
                // The empty cell keeps directory rows aligned with the Size column, since no size
                // is shown for folders.
                WriteLiteral("</p>\r\n                                        </div>\r\n                                    </div>\r\n                                </a>\r\n                            </td>\r\n                            <td></td>\r\n                            <td style='text-align: right; font-family: monospace; white-space: nowrap;'>");
                EndContext();
                BeginContext(3506, 68, false);
#line 56 "/Views/Shared/_SFTPTreeView.cshtml"
                                                                                            // Converts the write time to the server's local time
                                                                                            // zone, not the browser's. It is then printed
                                                                                            // day-first with a 24-hour clock and seconds, in a
                                                                                            // fixed format that does not follow the UI language.
                                                                                            Write(this.Model[i].LastWriteTime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss"));

#line default
#line hidden
                EndContext();
                BeginContext(3574, 92, true);
                WriteLiteral("</td>\r\n                            <td style='font-family: monospace; white-space: nowrap;'>");
                EndContext();
                BeginContext(3667, 25, false);
#line 57 "/Views/Shared/_SFTPTreeView.cshtml"
                                                                                                                                // Fills the Rights column with the nine-character
                                                                                                                                // permission string for this entry.
                                                                                                                                Write(GetRightsString(this.Model[i]));

#line default
#line hidden
                EndContext();
                BeginContext(3692, 58, true);
                WriteLiteral("</td>\r\n                        </tr>\r\n                    ");
                EndContext();
#line 59 "/Views/Shared/_SFTPTreeView.cshtml"
                }
                else
                {
                
#line default
#line hidden
                BeginContext(3845, 66, true);
                WriteLiteral("\r\n                        <tr>\r\n                            <td>\r\n");
                EndContext();
#line 65 "/Views/Shared/_SFTPTreeView.cshtml"
                    // The test runs on Name, not FullName, so only the file's own extension
                    // decides it. Matching files become clickable links with class targetfile and
                    // a distinct icon.
                    if (HasTxtOrCsvExtension(this.Model[i].Name))
                    {
                    
#line default
#line hidden
                BeginContext(4021, 50, true);
                WriteLiteral("                                    <a data-name='");
                EndContext();
                BeginContext(4072, 17, false);
#line 67 "/Views/Shared/_SFTPTreeView.cshtml"
                                   // This attribute is single-quoted. The encoded full path goes
                                   // into data-name in the same way as for directories.
                                   Write(this.Model[i].FullName);

#line default
#line hidden
                EndContext();
                BeginContext(4089, 508, true);
                WriteLiteral("' class='targetfile'>\r\n                                        <div style=\"white-space: nowrap\">\r\n                                            <div style=\"display: inline-block\">\r\n                                                <img src='../../images/file_target.png' style='height: 24px; width: 24px; min-width: 24px;' />\r\n                                            </div>\r\n                                            <div style=\"display: inline-block\">\r\n                                                <p> ");
                EndContext();
                BeginContext(4598, 13, false);
#line 73 "/Views/Shared/_SFTPTreeView.cshtml"
                                       Write(this.Model[i].Name);

#line default
#line hidden
                EndContext();
                BeginContext(4611, 148, true);
                WriteLiteral("</p>\r\n                                            </div>\r\n                                        </div>\r\n                                    </a>\r\n");
                EndContext();
#line 77 "/Views/Shared/_SFTPTreeView.cshtml"
                    }
                    else
                    {
                    
#line default
#line hidden
                BeginContext(4867, 50, true);
                WriteLiteral("                                    <p data-name='");
                EndContext();
                BeginContext(4918, 17, false);
#line 80 "/Views/Shared/_SFTPTreeView.cshtml"
                                   // Files that are neither .txt nor .csv are shown as a paragraph
                                   // with class "file" and no link. They still carry their full
                                   // path in data-name.
                                   Write(this.Model[i].FullName);

#line default
#line hidden
                EndContext();
                BeginContext(4935, 145, true);
                WriteLiteral("' class='file'>\r\n                                        <img src='../../images/file.png' style='height: 24px; width: 24px; min-width: 24px;' /> ");
                EndContext();
                BeginContext(5081, 13, false);
#line 81 "/Views/Shared/_SFTPTreeView.cshtml"
                                       Write(this.Model[i].Name);

#line default
#line hidden
                EndContext();
                BeginContext(5094, 44, true);
                WriteLiteral("\r\n                                    </p>\r\n");
                EndContext();
#line 83 "/Views/Shared/_SFTPTreeView.cshtml"
                    }

#line default
#line hidden
                BeginContext(5173, 95, true);
                WriteLiteral("                            </td>\r\n                            <td style='text-align: right;'> ");
                EndContext();
                BeginContext(5270, 40, false);
#line 85 "/Views/Shared/_SFTPTreeView.cshtml"
                                                  // Rounds the byte size up to whole kilobytes by
                                                  // adding 1023 before the integer division. For
                                                  // example, 0 bytes gives 0, 1 byte gives 1, 1024
                                                  // gives 1, and 1025 gives 2.
                                                  Write((this.Model[i].Attributes.Size + 1023) / 1024);

#line default
#line hidden
                EndContext();
                BeginContext(5311, 114, true);
                WriteLiteral(" KB</td>\r\n                            <td style='text-align: right; font-family: monospace; white-space: nowrap;'>");
                EndContext();
                BeginContext(5426, 68, false);
#line 86 "/Views/Shared/_SFTPTreeView.cshtml"
                           // Uses the same local-time conversion and fixed format as directory
                           // rows, so both kinds of row sort and read alike.
                           Write(this.Model[i].LastWriteTime.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss"));

#line default
#line hidden
                EndContext();
                BeginContext(5494, 92, true);
                WriteLiteral("</td>\r\n                            <td style='font-family: monospace; white-space: nowrap;'>");
                EndContext();
                BeginContext(5587, 25, false);
#line 87 "/Views/Shared/_SFTPTreeView.cshtml"
                       Write(GetRightsString(this.Model[i]));

#line default
#line hidden
                EndContext();
                BeginContext(5612, 58, true);
                WriteLiteral("</td>\r\n                        </tr>\r\n                    ");
                EndContext();
#line 89 "/Views/Shared/_SFTPTreeView.cshtml"
                }
            }

#line default
#line hidden
            BeginContext(5713, 657, true);
            // The script binds the toolbar buttons with jQuery and calls requestSFTPFolder. Home
            // passes an empty string, and refresh passes the data-path stored on the heading. The
            // styles let the table fill the width and scroll inside its wrapper.
            WriteLiteral(@"        </table>
    </div>
</div>

<script>
    $(""#homeButton"").on(""click"", function () {
        requestSFTPFolder("""");
    });

    $(""#refreshButton"").on(""click"", function () {
        requestSFTPFolder($(""#currentPath"").data(""path""));
    });
</script>

<style>
    #table-wrapper {
        position: relative;
    }

    #table-scroll {
        overflow: auto;
        margin-top: 20px;
    }

    #table-wrapper table {
        width: 100%;
    }

    #table-wrapper table thead th .text {
        position: absolute;
        top: -20px;
        z-index: 2;
        height: 20px;
        width: 35%;
    }
</style>");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Builds a string in the familiar ls layout: read, write and execute for owner, then
        /// group, then others, with '-' for each permission that is missing. For example, owner
        /// read and write with read-only group and others gives "rw-r--r--". The result is always
        /// nine characters long.
        /// </summary>
        public string GetRightsString(Renci.SshNet.Sftp.ISftpFile file)
        {
            var sb = new StringBuilder();
            sb.Append(file.Attributes.OwnerCanRead ? "r" : "-");
            sb.Append(file.Attributes.OwnerCanWrite ? "w" : "-");
            sb.Append(file.Attributes.OwnerCanExecute ? "x" : "-");
            sb.Append(file.Attributes.GroupCanRead ? "r" : "-");
            sb.Append(file.Attributes.GroupCanWrite ? "w" : "-");
            sb.Append(file.Attributes.GroupCanExecute ? "x" : "-");
            sb.Append(file.Attributes.OthersCanRead ? "r" : "-");
            sb.Append(file.Attributes.OthersCanWrite ? "w" : "-");
            sb.Append(file.Attributes.OthersCanExecute ? "x" : "-");
            return sb.ToString();
        }

        /// <summary>
        /// Decides which files render as targetfile links. The check ignores case, so "DATA.CSV"
        /// matches. Only the last extension counts, so "a.csv.gz" does not match, and a name with
        /// no extension does not match either.
        /// </summary>
        public bool HasTxtOrCsvExtension(string filename)
        {
            var extension = System.IO.Path.GetExtension(filename);
            // Path.GetExtension includes the leading dot, which is why the comparisons do too. The
            // null-conditional makes a null extension compare unequal instead of throwing, so the
            // method returns false.
            return extension?.ToLower() == ".csv" || extension?.ToLower() == ".txt";
        }

        #line default
        #line hidden
        /// <summary>
        /// The properties below are marked for injection, so they are set on the page when it is
        /// activated and are not meant to be assigned by other code.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<List<Renci.SshNet.Sftp.ISftpFile>> Html { get; private set; }
    }
}
#pragma warning restore 1591
