/*
 * Renders one editable HTML table row for an EditorModel: one cell per entry in
 * Model.EditorConstraints, each holding an input picked by the constraint's DataType, then a
 * sticky cell with save and cancel actions. ExecuteAsync first normalizes Model.KeyValue into a
 * key array and turns it into an id with StaticIDHelper.StringToWebsafeID. That one id is reused
 * in the row id, every cell id and both onclick calls, so all of them name the same row. Output is
 * written strictly in document order, and each BeginWriteAttribute must be closed by
 * EndWriteAttribute before the next literal, or the closing quote is missing. A trailing script
 * block sets up popovers, checkbox labels and date-time pickers, and it has to follow the row
 * because two of its three statements run at once rather than on document ready.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Shared_Pagination__EditRowPartial), @"mvc.1.0.view", @"/Views/Shared/Pagination/_EditRowPartial.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    #line 2 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
    using EslCoreWebApplication.Models;
    using Mivanix.EslControl.Languages;
    
    #line default
    #line hidden
    #line 1 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
    
    #line default
    #line hidden
    /// <summary>
    /// These attributes hold a SHA1 checksum of the view source and of _ViewImports.cshtml, so the
    /// Razor hosting layer can compare this class against the current .cshtml files.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"51ed9cb9597480d69934a1909221f6f14dedce21", @"/Views/Shared/Pagination/_EditRowPartial.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Shared_Pagination__EditRowPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<EditorModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole row in one pass. The method is async but contains no await, which is
        /// why warning 1998 is turned off around it. It therefore runs synchronously and returns a
        /// task that is already complete, or already faulted if a model access or write throws.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // BeginContext and EndContext record the offset and length of each chunk in the
            // .cshtml source and whether it is literal text. The HTML itself comes only from the
            // Write and WriteLiteral calls between them, so move each pair together with the write
            // it encloses.
            BeginContext(256, 2, true);
            // WriteLiteral emits the text as is, without HTML encoding, so it is used only for
            // fixed markup from the view.
            WriteLiteral("\r\n");
            EndContext();
#line hidden
#line 1 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
 

    // ensure keyvalue is valid
    var keyv = Model.KeyValue ?? new string[] { "" };
    // A null KeyValue becomes a one-element array holding an empty string, which the blank check
    // below turns into "Add". When KeyValue is not null, ?? returns the model's own array, so the
    // rewrites below change Model.KeyValue itself and not a copy. Arrays with zero or several keys
    // skip this normalization and go to the id helper unchanged.
    if (keyv.Length == 1)
    {
        // The order of the two checks matters. An incoming "Add" becomes "productAdd", but a blank
        // key is replaced by "Add" only after that test has run, so it stays "Add". Examples:
        // ["Add"] gives ["productAdd"], [" "] gives ["Add"], and ["17"] is left alone. Equals is
        // called on the element, so a one-element array must not hold null.
        if (keyv[0].Equals("Add"))
        {
            keyv[0] = "productAdd";
        }
        if (string.IsNullOrWhiteSpace(keyv[0]))
        {
            keyv[0] = "Add";
        }
    }

    // All key elements pass through StaticIDHelper.StringToWebsafeID. The resulting id is the
    // single value shared by the row id, the cell ids and the saveRow and cancelEdit arguments, so
    // changing it here changes all of them together.
    string id = StaticIDHelper.StringToWebsafeID(keyv);
    // With an id of "42" the row id is "edit42", and the cell for a constraint named Price becomes
    // "edit42_Price".
    string rowHtmlId = "edit" + id;


#line default
#line hidden
            BeginContext(826, 5, true);
            WriteLiteral("\r\n<tr");
            EndContext();
            // BeginWriteAttribute writes the prefix ' id="' and expects the stated count of
            // values, one here, before EndWriteAttribute writes the closing quote.
            BeginWriteAttribute("id", " id=\"", 831, "\"", 844, 1);
#line 33 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
// The final false marks rowHtmlId as a code value rather than literal text, so it is HTML-encoded
// on output.
WriteAttributeValue("", 836, rowHtmlId, 836, 8, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(845, 3, true);
            WriteLiteral(">\r\n");
            EndContext();
#line 34 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
     // One td is written per entry of EditorConstraints, in enumeration order. An empty collection
     // gives a row that holds only the action cell.
     foreach (var con in Model.EditorConstraints)
    {

#line default
#line hidden
            BeginContext(919, 11, true);
            WriteLiteral("        <td");
            EndContext();
            // The cell id joins three values: rowHtmlId, a literal underscore and con.Name, giving
            // for example edit42_Price. Two constraints with the same Name would give two cells
            // the same id.
            BeginWriteAttribute("id", " id=\"", 930, "\"", 968, 3);
#line 39 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 935, rowHtmlId, 935, 8, false);

#line default
#line hidden
            WriteAttributeValue("", 943, "_", 943, 1, true);
#line 39 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 944, con.Name, 944, 24, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(969, 3, true);
            WriteLiteral(">\r\n");
            EndContext();
            BeginContext(1027, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 40 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
         // Each case guard compares DataType by exact Type equality. A nullable type such as int?
         // is not equal to typeof(int), so it matches no case and falls to default. A null
         // DataType fails every Type pattern as well and also reaches default.
         switch (con.DataType)
        {

#line default
#line hidden
#line 42 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // Strings get a plain text box. Its size attribute is min(MaxChars, 20): a MaxChars
             // of 8 gives size 8, and 255 gives 20. Size sets only the visible width, and no
             // length limit is written here.
             case Type _ when con.DataType == typeof(string):

#line default
#line hidden
            BeginContext(1128, 38, true);
            WriteLiteral("                    <input type=\"text\"");
            EndContext();
            // CurrentValue is the only value of this attribute. When it is null, the Razor
            // attribute writer leaves out the whole value attribute instead of writing value="".
            BeginWriteAttribute("value", " value=\"", 1166, "\"", 1204, 1);
#line 43 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1174, con.CurrentValue, 1174, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("size", " size=\"", 1205, "\"", 1280, 1);
#line 43 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
// Only the upper end is capped. A MaxChars of zero or less is passed through unchanged as the
// size.
WriteAttributeValue("", 1212, con.MaxChars < 20 ? con.MaxChars : 20, 1212, 68, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(1281, 4, true);
            WriteLiteral(" /> ");
            EndContext();
#line 43 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                                  
                    {
                        break;
                    }

#line default
#line hidden
            BeginContext(1389, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 45 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // Each integer case writes a number input whose min and max are the tested type's own
             // range. The cases differ only in the type and bounds. For sbyte the bounds are -128
             // and 127.
             case Type _ when con.DataType == typeof(sbyte):

#line default
#line hidden
            BeginContext(1467, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 1507, "\"", 1545, 1);
#line 46 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1515, con.CurrentValue, 1515, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 1546, "\"", 1567, 1);
#line 46 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
// Bounds go through the same encoded value path as CurrentValue, written as the constant's string
// form.
WriteAttributeValue("", 1552, sbyte.MinValue, 1552, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 1568, "\"", 1589, 1);
#line 46 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1574, sbyte.MaxValue, 1574, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(1590, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 47 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(1625, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 48 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // byte bounds are 0 and 255.
             case Type _ when con.DataType == typeof(byte):

#line default
#line hidden
            BeginContext(1679, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 1719, "\"", 1757, 1);
#line 49 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1727, con.CurrentValue, 1727, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 1758, "\"", 1778, 1);
#line 49 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1764, byte.MinValue, 1764, 14, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 1779, "\"", 1799, 1);
#line 49 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1785, byte.MaxValue, 1785, 14, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(1800, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 50 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(1835, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 51 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // short bounds are -32768 and 32767.
             case Type _ when con.DataType == typeof(short):

#line default
#line hidden
            BeginContext(1890, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 1930, "\"", 1968, 1);
#line 52 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1938, con.CurrentValue, 1938, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 1969, "\"", 1990, 1);
#line 52 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1975, short.MinValue, 1975, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 1991, "\"", 2012, 1);
#line 52 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 1997, short.MaxValue, 1997, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(2013, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 53 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(2048, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 54 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // ushort bounds are 0 and 65535.
             case Type _ when con.DataType == typeof(ushort):

#line default
#line hidden
            BeginContext(2104, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 2144, "\"", 2182, 1);
#line 55 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2152, con.CurrentValue, 2152, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 2183, "\"", 2205, 1);
#line 55 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2189, ushort.MinValue, 2189, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 2206, "\"", 2228, 1);
#line 55 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2212, ushort.MaxValue, 2212, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(2229, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 56 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(2264, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 57 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // int bounds are int.MinValue and int.MaxValue, -2147483648 to 2147483647.
             case Type _ when con.DataType == typeof(int):

#line default
#line hidden
            BeginContext(2319, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 2359, "\"", 2397, 1);
#line 58 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2367, con.CurrentValue, 2367, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 2398, "\"", 2419, 1);
#line 58 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2404, int.MinValue, 2404, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 2420, "\"", 2441, 1);
#line 58 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2426, int.MaxValue, 2426, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(2442, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 59 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(2477, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 60 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // uint starts at 0 and ends at uint.MaxValue, 4294967295.
             case Type _ when con.DataType == typeof(uint):

#line default
#line hidden
            BeginContext(2533, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 2573, "\"", 2611, 1);
#line 61 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2581, con.CurrentValue, 2581, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 2612, "\"", 2634, 1);
#line 61 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2618, uint.MinValue, 2618, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 2635, "\"", 2657, 1);
#line 61 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2641, uint.MaxValue, 2641, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(2658, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 62 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(2693, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 63 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // long uses the full 64-bit signed range as its bounds.
             case Type _ when con.DataType == typeof(long):

#line default
#line hidden
            BeginContext(2748, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 2788, "\"", 2826, 1);
#line 64 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2796, con.CurrentValue, 2796, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 2827, "\"", 2848, 1);
#line 64 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2833, long.MinValue, 2833, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 2849, "\"", 2870, 1);
#line 64 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 2855, long.MaxValue, 2855, 15, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(2871, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 65 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(2906, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 66 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // ulong starts at 0 and ends at ulong.MaxValue, 18446744073709551615.
             case Type _ when con.DataType == typeof(ulong):

#line default
#line hidden
            BeginContext(2962, 40, true);
            WriteLiteral("                    <input type=\"number\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 3002, "\"", 3040, 1);
#line 67 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 3010, con.CurrentValue, 3010, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 3041, "\"", 3063, 1);
#line 67 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 3047, ulong.MinValue, 3047, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("max", " max=\"", 3064, "\"", 3086, 1);
#line 67 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 3070, ulong.MaxValue, 3070, 16, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(3087, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 68 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(3122, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 69 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // decimal, float and double share one section and one text input. Adding another
             // floating type means adding another guarded label here, not another body.
             case Type _ when con.DataType == typeof(decimal):
                case Type __ when con.DataType == typeof(float):
                case Type ___ when con.DataType == typeof(double):

#line default
#line hidden
            BeginContext(3751, 42, true);
            WriteLiteral("                        <input type=\"text\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 3793, "\"", 3831, 1);
#line 71 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 3801, con.CurrentValue, 3801, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(3832, 70, true);
            // data-val and data-val-number follow the jQuery unobtrusive validation convention,
            // which flags a non-numeric entry on pages that load that library. The message is
            // fixed English text, unlike the other labels, which come from Strings.
            WriteLiteral(" data-val=\"true\" data-val-number=\"Input must be a decimal number\" />\r\n");
            EndContext();
#line 72 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(3938, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 73 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // DateTime values go into a text box with the class editrow_datetime. The closing
             // script calls datetimepicker on that class, so the class name and the selector must
             // change together.
             case Type _ when con.DataType == typeof(System.DateTime):

#line default
#line hidden
            BeginContext(4198, 42, true);
            WriteLiteral("                        <input type=\"text\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 4240, "\"", 4278, 1);
#line 74 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 4248, con.CurrentValue, 4248, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(4279, 29, true);
            // The input ends with ' /> ' and no newline, so the next case's indentation follows on
            // the same line of markup.
            WriteLiteral(" class=\"editrow_datetime\" /> ");
            EndContext();
#line 74 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                                                    
                        break;

#line default
#line hidden
            BeginContext(4477, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 75 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // TimeSpan uses a browser time input. Its min is TimeSpan.MinValue written as a
             // string, and no max is written.
             case Type _ when con.DataType == typeof(System.TimeSpan):

#line default
#line hidden
            BeginContext(4572, 42, true);
            WriteLiteral("                        <input type=\"time\"");
            EndContext();
            BeginWriteAttribute("value", " value=\"", 4614, "\"", 4652, 1);
#line 76 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 4622, con.CurrentValue, 4622, 30, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginWriteAttribute("min", " min=\"", 4653, "\"", 4677, 1);
#line 76 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 4659, TimeSpan.MinValue, 4659, 18, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(4678, 5, true);
            WriteLiteral(" />\r\n");
            EndContext();
#line 77 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(4713, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 78 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // bool.TryParse ignores case and surrounding spaces and leaves b false on failure. A
             // null, empty or unrecognized CurrentValue therefore renders an unchecked box.
             // Example: "TRUE" gives a checked box with LabelTrue, while "1" or null gives an
             // unchecked box with LabelFalse.
             case Type _ when con.DataType == typeof(bool):
                bool b;
                bool.TryParse(con.CurrentValue, out b);

#line default
#line hidden
            BeginContext(4975, 108, true);
            WriteLiteral("                        <label class=\"editrow_boolean\">\r\n                            <input type=\"checkbox\" ");
            EndContext();
            BeginContext(5085, 25, false);
#line 81 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                                               // The bare word checked is written inside the input
                                               // tag. When b is false, Write("") adds nothing, so
                                               // only the literal space remains.
                                               Write(b ? "checked" : "");

#line default
#line hidden
            EndContext();
            BeginContext(5111, 10, true);
            WriteLiteral(" /> <span>");
            EndContext();
            BeginContext(5123, 49, false);
#line 81 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                                                                          // The starting label comes from Strings. After a
                                                                          // click, the closing script replaces it with the
                                                                          // literal words True or False.
                                                                          Write(b ? Strings.LabelTrue : Strings.LabelFalse);

#line default
#line hidden
            EndContext();
            BeginContext(5173, 43, true);
            WriteLiteral("</span>\r\n                        </label>\r\n");
            EndContext();
#line 83 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(5266, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 84 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // Binary columns get a read-only message and no input, so this cell carries no
             // editable value.
             case Type _ when con.DataType == typeof(byte[]):

#line default
#line hidden
            BeginContext(5312, 30, true);
            WriteLiteral("                        <span>");
            EndContext();
            BeginContext(5343, 35, false);
#line 85 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        Write(Strings.LabelCannotModifyBinaryData);

#line default
#line hidden
            EndContext();
            BeginContext(5378, 9, true);
            WriteLiteral("</span>\r\n");
            EndContext();
#line 86 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;

#line default
#line hidden
            BeginContext(5417, 12, true);
            WriteLiteral("            ");
            EndContext();
#line 87 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
             // Any other type lands here, including nullable types. Its short Name fills the
             // format placeholder, for example Guid for System.Guid. DataType must not be null
             // here, because Name is read from it.
             default:

#line default
#line hidden
            BeginContext(5451, 30, true);
            WriteLiteral("                        <span>");
            EndContext();
            BeginContext(5482, 62, false);
#line 88 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        Write(string.Format(Strings.LabelCannotModifyUnknownType, con.DataType.Name));

#line default
#line hidden
            EndContext();
            BeginContext(5544, 9, true);
            WriteLiteral("</span>\r\n");
            EndContext();
#line 89 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                        break;
            }

#line default
#line hidden
            BeginContext(5866, 15, true);
            // Every switch branch ends in break and arrives here, so each constraint cell is
            // closed exactly once whatever type it holds.
            WriteLiteral("        </td>\r\n");
            EndContext();
#line 114 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
    }

#line default
#line hidden
            BeginContext(5888, 208, true);
            // After the constraint cells comes the action cell, classed sticky_column. Its popover
            // text is filled from Strings.LabelSaveEditRow, and Write HTML-encodes it.
            WriteLiteral(@"    <td class=""sticky_column"">
        <div>
            <div class=""clickable tableAction"" style=""display:inline-block;"" data-toggle=""popover"" data-placement=""top"" data-trigger=""hover focus"" data-content=""");
            EndContext();
            BeginContext(6097, 24, false);
#line 117 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                                                                                                                       Write(Strings.LabelSaveEditRow);

#line default
#line hidden
            EndContext();
            BeginContext(6121, 1, true);
            WriteLiteral("\"");
            EndContext();
            // The six values build onclick="saveRow('<id>', '<TableId>')". Literal pieces surround
            // the two encoded code values, and the fourth piece carries a leading space as its
            // prefix. With an id of 42 and a TableId of products, it reads saveRow('42',
            // 'products').
            BeginWriteAttribute("onclick", " onclick=\"", 6122, "\"", 6167, 6);
            WriteAttributeValue("", 6132, "saveRow(\'", 6132, 9, true);
#line 117 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 6141, id, 6141, 6, false);

#line default
#line hidden
            WriteAttributeValue("", 6147, "\',", 6147, 2, true);
            WriteAttributeValue(" ", 6149, "\'", 6150, 2, true);
#line 117 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 6151, Model.TableId, 6151, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 6165, "\')", 6165, 2, true);
            EndWriteAttribute();
            BeginContext(6168, 260, true);
            WriteLiteral(@">
                <i class=""fas fa-save"" aria-hidden=""true"" />
            </div>
            |
            <div class=""clickable tableAction"" style=""display:inline-block"" data-toggle=""popover"" data-placement=""top"" data-trigger=""hover focus"" data-content=""");
            EndContext();
            BeginContext(6429, 26, false);
#line 120 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
                                                                                                                       Write(Strings.LabelCancelEditRow);

#line default
#line hidden
            EndContext();
            BeginContext(6455, 1, true);
            WriteLiteral("\"");
            EndContext();
            // cancelEdit is built the same way with the same id and TableId, so save and cancel
            // always address the same row of the same table.
            BeginWriteAttribute("onclick", " onclick=\"", 6456, "\"", 6504, 6);
            WriteAttributeValue("", 6466, "cancelEdit(\'", 6466, 12, true);
#line 120 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 6478, id, 6478, 6, false);

#line default
#line hidden
            WriteAttributeValue("", 6484, "\',", 6484, 2, true);
            WriteAttributeValue(" ", 6486, "\'", 6487, 2, true);
#line 120 "G:\Projects\Calnovan\EslCore\Web\Views\Shared\Pagination\_EditRowPartial.cshtml"
WriteAttributeValue("", 6488, Model.TableId, 6488, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 6502, "\')", 6502, 2, true);
            EndWriteAttribute();
            BeginContext(6505, 446, true);
            // The popover call waits for document ready and then applies to every
            // data-toggle="popover" element on the page, not only this row. The click handler and
            // datetimepicker run as soon as the script is parsed, so they bind only to elements
            // already present, which includes this row because the script follows it. If the row
            // is rendered again, earlier labels gain another handler. Each handler sets the text
            // from the current checkbox state, so repeats write the same text.
            WriteLiteral(@">
                <i class=""fas fa-undo-alt"" aria-hidden=""true"" />
            </div>
        </div>
    </td>
</tr>

<script>
    $(function () {
        $('[data-toggle=""popover""]').popover();
    });

    $('.editrow_boolean').click(function () {
        var checked = $('input', this).is(':checked');
        $('span', this).text(checked ? 'True' : 'False');
    });

    $('.editrow_datetime').datetimepicker();
</script>
");
            EndContext();
        }
        #pragma warning restore 1998
        /// <summary>
        /// The RazorInject properties are assigned by the Razor page activator before ExecuteAsync
        /// runs. Until then they keep their default null.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to EditorModel to match this page's model type, so model expressions
        /// resolve against EditorModel.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<EditorModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
