[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_EBS__ConnectedBaseStationTables), @"mvc.1.0.view", @"/Views/EBS/_ConnectedBaseStationTables.cshtml")]
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Localization;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"c4570fc17b0f87ca1cbd55bc5195c1304b652412e6b589208881e38b1a1d920e", @"/Views/EBS/_ConnectedBaseStationTables.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/EBS/_ConnectedBaseStationTables.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_EBS__ConnectedBaseStationTables : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<List<Mivanix.EslControl.EslBaseStation>>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
            var models = (Model ?? new List<Mivanix.EslControl.EslBaseStation>());
            var ble_TestTool_GWs = models.Where(e => e != null && (e.Variant & Mivanix.EslControl.EslNetworkController.EbsModel.BleTestTool) != 0).ToList();
            var zigbeeGateways = models.Where(e => e != null && (e.Variant & Mivanix.EslControl.EslNetworkController.EbsModel.BleTestTool) == 0).ToList();
	        bool showBle = Mivanix.EslControl.SystemHelper.IsBleOnly || ble_TestTool_GWs.Count > 0;
            bool showZigbee = !Mivanix.EslControl.SystemHelper.IsBleOnly || zigbeeGateways.Count > 0;
            bool showBoth = showBle && showZigbee;
            WriteLiteral("\n");
            if (showBle) {
                if (showBoth) {
                    WriteLiteral("        <h2 class=\"mt-3\">BLE gateways</h2>\n");
                }
                WriteLiteral("    <table class=\"table compact\" style=\"display:block; overflow-x:auto\">\n        <thead>\n            <tr>\n                <th class=\"col-2\">");
                Write(@Mivanix.EslControl.Languages.Strings.ColumnHeaderMacAddress);
                WriteLiteral("</th>\n                <th class=\"col-1\">Type</th>\n                <th class=\"col-2\">Gateway ID</th>\n                <th class=\"col-3\">MQTT status topic</th>\n                <th class=\"col-2\">");
                Write(@Mivanix.EslControl.Languages.Strings.ColumnHeaderStatus);
                WriteLiteral("</th>\n                <th class=\"col-2\">\n                    ");
                Write(@Mivanix.EslControl.Languages.Strings.ColumnHeaderEsls);
                WriteLiteral("\n                    <i class=\"fas fa-question-circle text-info\" data-bs-toggle=\"popover\" data-bs-placement=\"left\" data-bs-trigger=\"hover focus\"\n                       data-bs-content=\"ESLs this gateway currently has in sight, out of all ESLs in the system. An ESL that several gateways can see is counted for each of them, so these numbers overlap and do not add up to the total.\"\n                       data-bs-custom-class=\"popover-ose\" style=\"outline:none\" aria-hidden=\"true\"></i>\n                </th>\n                <th class=\"col-1\">Connection</th>\n            </tr>\n        </thead>\n        <tbody>\n            ");
                Write(await Html.PartialAsync("~/Views/EBS/_ConnectedBleGatewaysPartial.cshtml", ble_TestTool_GWs));
                WriteLiteral("\n        </tbody>\n    </table>\n");
            }
            WriteLiteral("\n");
            if (showZigbee) {
                if (showBoth) {
                    WriteLiteral("        <h2 class=\"mt-3\">Zigbee gateways</h2>\n");
                }
                WriteLiteral("    <table class=\"table compact\" style=\"display:block; overflow-x:auto\">\n        <thead>\n            <tr>\n                <th class=\"col-3\">");
                Write(@Mivanix.EslControl.Languages.Strings.ColumnHeaderMacAddress);
                WriteLiteral("</th>\n                <th class=\"col-1\">");
                Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderModel);
                WriteLiteral("</th>\n                <th class=\"col-2\">");
                Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderIpAddress);
                WriteLiteral("</th>\n                <th class=\"col-1\">");
                Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderName);
                WriteLiteral("</th>\n                <th class=\"col-1\">");
                Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderChannel);
                WriteLiteral("</th>\n                <th class=\"col-1\">");
                Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderLanId);
                WriteLiteral("</th>\n                <th class=\"col-1\">");
                Write(Mivanix.EslControl.Languages.Strings.ColumnHeaderStatus);
                WriteLiteral("</th>\n                <th class=\"col-1\">");
                Write(@Mivanix.EslControl.Languages.Strings.ColumnHeaderEsls);
                WriteLiteral("</th>\n                <th class=\"col-1\"></th>\n                <th class=\"col-1\"></th>\n            </tr>\n        </thead>\n        <tbody>\n            ");
                Write(await Html.PartialAsync("~/Views/EBS/_ConnectedBaseStationsPartial.cshtml", zigbeeGateways));
                WriteLiteral("\n        </tbody>\n    </table>\n");
            }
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<List<Mivanix.EslControl.EslBaseStation>> Html { get; private set; }
    }
}
#pragma warning restore 1591
