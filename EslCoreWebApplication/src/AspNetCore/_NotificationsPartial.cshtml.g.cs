#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCore.Views_Shared__NotificationsPartial), @"mvc.1.0.view", @"/Views/Shared/_NotificationsPartial.cshtml")]

namespace AspNetCore
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Http;
    #line 1 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Identity;
    
    #line default
    #line hidden
    #line 2 "/Views/_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line 3 "/Views/_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line 4 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Localization;
    
    #line default
    #line hidden
    #line 5 "/Views/_ViewImports.cshtml"
    using Mivanix.EslControl;
    
    #line default
    #line hidden
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"c096355421d474bf22dcb5902c7be8661cb271e6", @"/Views/Shared/_NotificationsPartial.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"55095f75937a7081921786e6a047c17e20e38be1", @"/Views/_ViewImports.cshtml")]
    public class Views_Shared__NotificationsPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            BeginContext(28, 356, true);
            WriteLiteral(@"
<script>
    function setAlarmBadgeColour() {
        var totGreen = 0; //low priority notifications
        var totOrange = 0; //medium priority notifications
        var totRed = 0; //high priority notifications
        $("".notifi__item"").each(function () {
            var importance = $(this).data(""importance"");
            if (importance == ");
            EndContext();
            BeginContext(385, 68, false);
#line 14 "/Views/Shared/_NotificationsPartial.cshtml"
          Write(Convert.ChangeType(NotificationsHandler.Importance.ESL_STATUS, typeof(int)));

#line default
#line hidden
            EndContext();
            BeginContext(453, 67, true);
            WriteLiteral(")\r\n                totGreen++;\r\n            else if (importance == ");
            EndContext();
            BeginContext(521, 71, false);
#line 16 "/Views/Shared/_NotificationsPartial.cshtml"
               Write(Convert.ChangeType(NotificationsHandler.Importance.WARNINGS, typeof(int)));

#line default
#line hidden
            EndContext();
            BeginContext(592, 736, true);
            WriteLiteral(@")
                totOrange++;
            else
                totRed++;
        });
        $("".notificationsBadge"").removeClass(""critical"");
        $("".notificationsBadge"").removeClass(""major"");
        $("".notificationsBadge"").removeClass(""normal"");

        if (totRed > 0) {
            $("".notificationsBadge"").addClass(""critical"");
        }
        else if (totOrange > 0) {
            $("".notificationsBadge"").addClass(""major"");
        }
        else if (totGreen > 0) {
            $("".notificationsBadge"").addClass(""normal"");
        }
    }

    $("".notificationList"").on(""click"", "".markNotificationIcon"", function () {
        var id = $(this).attr(""data-id"");
        $.ajax({
            url: '");
            EndContext();
            BeginContext(1329, 43, false);
#line 37 "/Views/Shared/_NotificationsPartial.cshtml"
             Write(Url.Action("RemoveNotification", "Account"));

#line default
#line hidden
            EndContext();
            BeginContext(1372, 1700, true);
            WriteLiteral(@"',
            type: 'POST',
            data: {
                ""notificationId"": id
            },
            success: function () {
                removeNotification(id);
            }
        })
    });

    function removeNotification(id) {
        $("".notification_"" + id.toString()).remove();
        $("".notificationsBadge"").attr(""data-badge"", parseInt($("".notifi__item"").length / 2)); //For each notification there is a desktop entry and mobile entry, so we take length / 2
        if ($("".notificationsBadge"").attr(""data-badge"") == 0) {
            $("".notificationsBadge"").removeClass(""alarm-badge"");
        }
        setAlarmBadgeColour();
    }

    function addNotification(notification) {
        if ($("".notificationsBadge"").attr(""data-badge"") == 0) {
            $("".notificationsBadge"").addClass(""alarm-badge"");
        }
        $("".notificationsBadge"").attr(""data-badge"", parseInt($("".notificationsBadge"").attr(""data-badge"")) + 1);
        var notificationElement = document.c");
            WriteLiteral(@"reateElement(""div"");
        notificationElement.className += ""notifi__item notification_"" + notification.id;
        notificationElement.style = ""cursor: default;"";
        notificationElement.id = ""notification_"" + notification.id;
        notificationElement.setAttribute(""data-importance"", notification.importance);
        notificationElement.setAttribute(""data-id"", notification.id);
        var notificationImages = document.createElement(""div"");
        notificationImages.style = ""text-align: center; margin-right: 20px;"";
        var notificationCircleImage = document.createElement(""div"");

        var circleType;
        if (notification.importance == ");
            EndContext();
            BeginContext(3073, 68, false);
#line 65 "/Views/Shared/_NotificationsPartial.cshtml"
                                         Write(Convert.ChangeType(NotificationsHandler.Importance.ESL_STATUS, typeof(int)));

#line default
#line hidden
            EndContext();
            BeginContext(3141, 83, true);
            WriteLiteral(")\r\n            circleType = \"bg-c1 \";\r\n        else if (notification.importance == ");
            EndContext();
            BeginContext(3225, 71, false);
#line 67 "/Views/Shared/_NotificationsPartial.cshtml"
                                         Write(Convert.ChangeType(NotificationsHandler.Importance.WARNINGS, typeof(int)));

#line default
#line hidden
            EndContext();
            BeginContext(3296, 2274, true);
            WriteLiteral(@")
            circleType = ""bg-c3 "";
        else
            circleType = ""bg-c2 "";

        notificationCircleImage.className += circleType;
        notificationCircleImage.className += ""img-cir "";
        notificationCircleImage.className += ""img-40"";
        notificationCircleImage.style = ""margin: 0 auto;"";

        var image = document.createElement(""i"");
        image.className += ""zmdi "";
        image.className += notification.image;

        notificationCircleImage.appendChild(image);
        notificationImages.appendChild(notificationCircleImage);

        var notificationMarkImage = document.createElement(""div"");
        notificationMarkImage.style = ""margin-top: 10px;"";
        var markImage = document.createElement(""i"");
        markImage.className += ""fa "";
        markImage.className += ""fa-eye-slash "";
        markImage.className += ""markNotificationIcon"";
        markImage.style = ""cursor: pointer; font-size: 20px; color: lightgrey;"";
        markImage.setAttribute(""d");
            WriteLiteral(@"ata-id"", notification.id);

        notificationMarkImage.appendChild(markImage);
        notificationImages.appendChild(notificationMarkImage);
        notificationElement.appendChild(notificationImages);

        var content = document.createElement(""div"");
        content.className += ""content"";
        var title = document.createElement(""h5"");
        title.appendChild(document.createTextNode(notification.title));
        content.appendChild(title);

        var message = document.createElement(""p"");
        var lines = notification.message.split(""\n"");
        lines.forEach(function (line) {
            message.appendChild(document.createTextNode(line));
            message.appendChild(document.createElement(""br""));
        });

        content.appendChild(message);

        var date = document.createElement(""span"");
        date.className += ""date"";
        date.appendChild(document.createTextNode(notification.timeAdded));
        content.appendChild(date);

        notificatio");
            WriteLiteral(@"nElement.appendChild(content);

        $("".notificationList"").prepend(notificationElement);

        setAlarmBadgeColour();
    }

    $(document).ready(function () {
        setAlarmBadgeColour();
    });
</script>");
            EndContext();
        }
        #pragma warning restore 1998
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
