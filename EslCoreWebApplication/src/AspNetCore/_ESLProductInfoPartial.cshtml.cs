/*
 * Renders a two-column table describing one ProductInfoModalDataModel, with rows for PrimaryKey,
 * Uid, Desc and ESLMacs. Each row has a header cell with the property's display name and a data
 * cell with its value. PrimaryKey is a keyed collection: its key names are listed under the header
 * label and its values in the data cell, one per line, so each row lines up with its name. ESLMacs
 * is joined into one comma-separated line, or shown as the localized "none" label when it is null
 * or empty. All dynamic text goes through Write, which HTML-encodes it.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_ESL__ESLProductInfoPartial), @"mvc.1.0.view", @"/Views/ESL/_ESLProductInfoPartial.cshtml")]
#pragma warning disable 1591

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
#line 1 "/Views/ESL/_ESLProductInfoPartial.cshtml"
using System.Linq;

#line default
#line hidden
#line 1 "/Views/ESL/_ESLProductInfoPartial.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#line 1 "/Views/ESL/_ESLProductInfoPartial.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#line 1 "/Views/ESL/_ESLProductInfoPartial.cshtml"
using EslCoreWebApplication;

#line default
#line hidden
#line 1 "/Views/ESL/_ESLProductInfoPartial.cshtml"
using EslCoreWebApplication.Controllers;

#line default
#line hidden
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"64e6f094b0bcd12c32bc672ef0cfb2a94856cc66", @"/Views/ESL/_ESLProductInfoPartial.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_ESL__ESLProductInfoPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<EslCoreWebApplication.Controllers.ProductInfoModalDataModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the markup in one fixed top-to-bottom order and awaits nothing, which is why the
        /// async-without-await warning is turned off around it.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Each BeginContext/EndContext pair brackets a single write with an offset and length
            // into the .cshtml view and a flag telling whether the text is literal markup or
            // model-derived output.
            BeginContext(68, 61, true);
            WriteLiteral("\r\n<table class=\"table table-striped\">\r\n    <tr>\r\n        <th>");
            EndContext();
            BeginContext(130, 38, false);
            // DisplayNameFor takes the label from the property's display metadata, or from its
            // name, without reading the value, so it works even when PrimaryKey is null.
            Write(Html.DisplayNameFor(m => m.PrimaryKey));

            EndContext();
            BeginContext(168, 64, true);
            WriteLiteral("\r\n            <div style=\"font-weight:normal; white-space: pre\">");
            EndContext();
#line 7 "/Views/ESL/_ESLProductInfoPartial.cshtml"
             // When PrimaryKey is null or has no entries, the div stays empty rather than throwing
             // on .Keys.
             if (Model.PrimaryKey != null && Model.PrimaryKey.Count > 0)
            {

#line default
#line hidden
            BeginContext(334, 62, false);
#line 8 "/Views/ESL/_ESLProductInfoPartial.cshtml"
                    // Key names are joined with Environment.NewLine, and the div's white-space:
                    // pre keeps those breaks visible. For keys "Store" and "Sku", the header shows
                    // the label, then "Store" and "Sku" on separate lines.
                    Write(string.Join(System.Environment.NewLine, Model.PrimaryKey.Keys));

#line default
#line hidden
            EndContext();
#line 8 "/Views/ESL/_ESLProductInfoPartial.cshtml"
                                                                                           
            }

#line default
#line hidden
            BeginContext(418, 74, true);
            WriteLiteral("            </div>\r\n        </th>\r\n        <td style=\"white-space: pre\">\r\n");
            EndContext();
#line 12 "/Views/ESL/_ESLProductInfoPartial.cshtml"
             // Uses the same guard as the header cell, so the name list and the value list are
             // either both present or both absent.
             if (Model.PrimaryKey != null && Model.PrimaryKey.Count > 0)
            {

#line default
#line hidden
            BeginContext(598, 64, false);
#line 13 "/Views/ESL/_ESLProductInfoPartial.cshtml"
                    // Values are joined separately from the keys. They line up line-for-line with
                    // the names only as far as Keys and Values enumerate in the same order.
                    Write(string.Join(System.Environment.NewLine, Model.PrimaryKey.Values));

#line default
#line hidden
            EndContext();
#line 13 "/Views/ESL/_ESLProductInfoPartial.cshtml"
                                                                                          
            }

#line default
#line hidden
            BeginContext(680, 52, true);
            WriteLiteral("            </td>\r\n    </tr>\r\n    <tr>\r\n        <th>");
            EndContext();
            BeginContext(733, 31, false);
            Write(Html.DisplayNameFor(m => m.Uid));

            EndContext();
            BeginContext(764, 19, true);
            WriteLiteral("</th>\r\n        <td>");
            EndContext();
            BeginContext(784, 27, false);
            // DisplayFor renders Uid through its display template, so formatting comes from
            // metadata and not from a plain ToString here.
            Write(Html.DisplayFor(m => m.Uid));

            EndContext();
            BeginContext(811, 40, true);
            WriteLiteral("</td>\r\n    </tr>\r\n    <tr>\r\n        <th>");
            EndContext();
            BeginContext(852, 32, false);
            Write(Html.DisplayNameFor(m => m.Desc));

            EndContext();
            BeginContext(884, 19, true);
            WriteLiteral("</th>\r\n        <td>");
            EndContext();
            BeginContext(904, 28, false);
            Write(Html.DisplayFor(m => m.Desc));

            EndContext();
            BeginContext(932, 40, true);
            WriteLiteral("</td>\r\n    </tr>\r\n    <tr>\r\n        <th>");
            EndContext();
            BeginContext(973, 35, false);
            Write(Html.DisplayNameFor(m => m.ESLMacs));

            EndContext();
            BeginContext(1008, 19, true);
            WriteLiteral("</th>\r\n        <td>");
            EndContext();
#line 24 "/Views/ESL/_ESLProductInfoPartial.cshtml"
       // Both null and a zero-length array fall through to the "none" label, so the cell is never
       // left blank.
       if (Model.ESLMacs != null && Model.ESLMacs.Length > 0)
        { 

#line default
#line hidden
            BeginContext(1108, 32, false);
#line 24 "/Views/ESL/_ESLProductInfoPartial.cshtml"
                                                // Items are joined on ", ", so an array holding "A1"
                                                // and "B2" renders as "A1, B2" on one line.
                                                Write(string.Join(", ", Model.ESLMacs));

#line default
#line hidden
            EndContext();
#line 24 "/Views/ESL/_ESLProductInfoPartial.cshtml"
                                                                                      
        }
        else
        {

#line default
#line hidden
            BeginContext(1183, 46, false);
#line 27 "/Views/ESL/_ESLProductInfoPartial.cshtml"
       // Localized text shown when the product has no ESLMacs entries.
       Write(Mivanix.EslControl.Languages.Strings.LabelNone);

#line default
#line hidden
            EndContext();
#line 27 "/Views/ESL/_ESLProductInfoPartial.cshtml"
                                                           
        }

#line default
#line hidden
            BeginContext(1243, 36, true);
            WriteLiteral("        </td>\r\n    </tr>\r\n</table>\r\n");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled in by the MVC view activator before ExecuteAsync runs. Html
        /// is the one this view uses for the display helpers.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<EslCoreWebApplication.Controllers.ProductInfoModalDataModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
