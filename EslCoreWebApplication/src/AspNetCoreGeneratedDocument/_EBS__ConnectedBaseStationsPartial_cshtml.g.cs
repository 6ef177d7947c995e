[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_EBS__ConnectedBaseStationsPartial), @"mvc.1.0.view", @"/Views/EBS/_ConnectedBaseStationsPartial.cshtml")]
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"f7e92bb50aea3d4472495281fbcba0c3814d6a33d48bf817e2a8cab1193e3041", @"/Views/EBS/_ConnectedBaseStationsPartial.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d50314475db0cfc1f8d26e2d72c6dca9dcc27a2442f5a9723de9d3553257c4c9", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/EBS/_ConnectedBaseStationsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_EBS__ConnectedBaseStationsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<List<Mivanix.EslControl.EslBaseStation>>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
            bool baseStationAdded = false;
            WriteLiteral("\n");
            if (Model != null && Model.Count > 0) {
                foreach (Mivanix.EslControl.EslBaseStation Ebs in Model) {
                    if (Ebs != null) {
                        baseStationAdded = true;
                        WriteLiteral("        <tr>\n            <th scope=\"row\">");
                        Write(Ebs?.MAC?.ToHex48String() ?? (Ebs.Connected ? @Mivanix.EslControl.Languages.Strings.DeviceNotFound : @Mivanix.EslControl.Languages.Strings.Unknown));
                        WriteLiteral("</th> ");
                        WriteLiteral("\n            <td>");
                        Write(Ebs.Variant);
                        WriteLiteral("</td>\n");
                        if (Mivanix.EslControl.EslNetworkController.IsLocalEbs50(Ebs)) {
                            WriteLiteral("                <td>");
                            Write(Ebs.IpAddress);
                            WriteLiteral("</td>\n");
                        }
                        else if (Ebs.Variant == Mivanix.EslControl.EslNetworkController.EbsModel.EslConnect) {
                            WriteLiteral("                <td>localhost</td>\n");
                        }
                        else if (Mivanix.EslControl.MqttGatewayModel.IsMqttGateway(Ebs.Variant)) {
                            WriteLiteral("                <td>/gw/");
                            Write(Ebs.Name);
                            WriteLiteral("</td>\n");
                        }
                        else if (Ebs.IpAddress != null)
                        {
                            WriteLiteral("                <td><a");
                            BeginWriteAttribute("href", " href=\"", 1038, "\"", 1066, 2);
                            WriteAttributeValue("", 1045, "http://", 1045, 7, true);
                            WriteAttributeValue("", 1052, Ebs.IpAddress, 1052, 14, false);
                            EndWriteAttribute();
                            WriteLiteral(" target=\"_blank\" rel=\"noopener noreferrer\">");
                            Write(Ebs.IpAddress);
                            WriteLiteral("</a></td>\n");
                        }
                        else
                        {
                            WriteLiteral("                <td>-</td>\n");
                        }
                        WriteLiteral("            \n            <td>");
                        Write(Ebs?.Name ?? @Mivanix.EslControl.Languages.Strings.Unknown);
                        WriteLiteral("</td>\n            <td>");
                        Write(Ebs?.Channel?.ToString() ?? "-");
                        WriteLiteral("</td>\n            <td>");
                        Write(Ebs?.LanId != null ? String.Format("{0:X04}", Ebs.LanId) : "-");
                        WriteLiteral("</td>\n            \n");
                        if (Ebs.MAC != null && Ebs.Variant == Mivanix.EslControl.EslNetworkController.EbsModel.EslConnect)
                        {
                            Write(await Html.PartialAsync("~/Views/EBS/_EslConnectConnectionStatus.cshtml", Mivanix.EslControl.AccountTableHelper.HasUsersWithApiKey));
                            WriteLiteral("                <td>");
                            Write(String.Format(Mivanix.EslControl.Languages.Strings.LabelCountTotal, Ebs.Count.ToString(), Mivanix.EslControl.EslNetworkController.EslList.Where<KeyValuePair<ulong, Mivanix.EslControl.EslLabel>>(b => b.Value.MAC.IsBle).Count()));
                            WriteLiteral("</td>\n                <td><a href=\"EslConnect\">");
                            Write(Mivanix.EslControl.Languages.Strings.ButtonConfigure);
                            WriteLiteral("</a></td>\n");
                        } else if (Ebs.MAC != null && Mivanix.EslControl.MqttGatewayModel.IsMqttGateway(Ebs.Variant)) {
                            WriteLiteral("                <td");
                            BeginWriteAttribute("class", " class='", 2042, "'", 2083, 1);
                            WriteAttributeValue("", 2050, Ebs.Connected ? "good" : "bad", 2050, 33, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Ebs.Connected ? @Mivanix.EslControl.Languages.Strings.Connected : @Mivanix.EslControl.Languages.Strings.NotConnected);
                            WriteLiteral("</td>\n                <td>");
                            Write(String.Format(Mivanix.EslControl.Languages.Strings.LabelCountTotal, Ebs.Count.ToString(), Mivanix.EslControl.EslNetworkController.EslList.Where<KeyValuePair<ulong, Mivanix.EslControl.EslLabel>>(b => b.Value.MAC.IsBle).Count()));
                            WriteLiteral("</td>\n                <td><a href=\"Mqtt\">MQTT</a> / <a href=\"EslConnect\">EslConnect</a> </td>\n");
                        } else if (Ebs.Connected) {
                            WriteLiteral("                <td");
                            BeginWriteAttribute("class", " class='", 2476, "'", 2556, 1);
                            WriteAttributeValue("", 2484, Ebs.Connected ? (Ebs.ExternallyConnected ? "medium" : "good") : "bad", 2484, 72, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Ebs.Connected ? (Ebs.Reactivating ? @Mivanix.EslControl.Languages.Strings.Reactivating : (Ebs.EnergyScanning ? @Mivanix.EslControl.Languages.Strings.EnergyScanning : (Ebs.ExternallyConnected ? @Mivanix.EslControl.Languages.Strings.RemoteConnection : @Mivanix.EslControl.Languages.Strings.Connected))) : @Mivanix.EslControl.Languages.Strings.NotConnected);
                            WriteLiteral("</td>\n                <td>");
                            Write(Ebs.Count);
                            WriteLiteral("</td>\n                <td><a");
                            BeginWriteAttribute("href", " href=\"", 2824, "\"", 2896, 1);
                            WriteAttributeValue("", 2831, Ebs.MAC != null ? "EBS/Edit/" + Ebs.MAC.ToHex48String() : "", 2831, 65, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Mivanix.EslControl.Languages.Strings.ButtonConfigure);
                            WriteLiteral("</a></td>\n");
                        }
                        else if (Ebs.MAC != null) {
                            WriteLiteral("                <td");
                            BeginWriteAttribute("class", " class='", 3035, "'", 3115, 1);
                            WriteAttributeValue("", 3043, Ebs.Connected ? (Ebs.ExternallyConnected ? "medium" : "good") : "bad", 3043, 72, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Ebs.Connected ? (Ebs.Reactivating ? @Mivanix.EslControl.Languages.Strings.Reactivating : (Ebs.EnergyScanning ? @Mivanix.EslControl.Languages.Strings.EnergyScanning : (Ebs.ExternallyConnected ? @Mivanix.EslControl.Languages.Strings.RemoteConnection : @Mivanix.EslControl.Languages.Strings.Connected))) : @Mivanix.EslControl.Languages.Strings.NotConnected);
                            WriteLiteral("</td>\n                <td>");
                            Write(Ebs.Count);
                            WriteLiteral("</td>\n                <td><a");
                            BeginWriteAttribute("href", " href=\"", 3383, "\"", 3455, 1);
                            WriteAttributeValue("", 3390, Ebs.MAC != null ? "EBS/Edit/" + Ebs.MAC.ToHex48String() : "", 3390, 65, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Mivanix.EslControl.Languages.Strings.View);
                            WriteLiteral("</a></td>\n");
                        }
                        WriteLiteral("            \n\n");
                        if(!Mivanix.EslControl.EslNetworkController.IsLocalEbs50(Ebs) && !Mivanix.EslControl.EslNetworkController.IsEslConnect(Ebs) && !Mivanix.EslControl.MqttGatewayModel.IsMqttGateway(Ebs.Variant)) {
                            WriteLiteral("                <td>\n                    <button data-mac=\"");
                            Write(Ebs.MAC != null ? Ebs.MAC.ToHex48String() : "");
                            WriteLiteral("\"\n                            data-ip=\"");
                            Write(Ebs.IpAddress != null ? Ebs.IpAddress.ToString() : "");
                            WriteLiteral("\" class=\"btn btn-outline-danger baseStationRemoveButton\"\n                            style=\"transition-duration: 0s; text-align: center; margin-top: -6px;\">\n                        ");
                            Write(Ebs.Connected ? Mivanix.EslControl.Languages.Strings.ButtonDisconnect : Mivanix.EslControl.Languages.Strings.ButtonRemove);
                            WriteLiteral("\n                    </button>");
                            WriteLiteral("                </td>\n");
                        }
                        WriteLiteral("        </tr>\n");
                    }
                }
            }
            if(!baseStationAdded) {
                WriteLiteral("    <tr class=\"table-warning\"><td colspan=\"10\">");
                Write(Mivanix.EslControl.Languages.Strings.NoEBSConnected);
                WriteLiteral("</td></tr> ");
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
