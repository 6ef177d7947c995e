/*
 * Decides whether a base station of a given variant may be added; both EBS controllers call it
 * before adding one.
 */
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;

namespace EslCoreWebApplication.Controllers;

internal static class EbsApiHelper
{
    public static bool CanAddEbs(string variant, out string error)
    {
        // An unknown variant name fails here, before the license is checked.
        if (!Enum.TryParse(typeof(EslBaseStationVariant), variant, out object var))
        {
            error = "ERROR: Unknown Base Station variant";
            return false;
        }

        return CanAddEbs((EslBaseStationVariant)var, out error);
    }

    public static bool CanAddEbs(EslBaseStationVariant variant, out string error)
    {
        // IR_BLE stations bypass the license limit; every other variant is refused once the EBS
        // limit is reached.
        if (variant != EslBaseStationVariant.IR_BLE && LicenseController.LicenseEBSLimitReached())
        {
            error = "ERROR: " + Strings.CantConnectEBSLicense;
            return false;
        }

        error = string.Empty;
        return true;
    }
}
