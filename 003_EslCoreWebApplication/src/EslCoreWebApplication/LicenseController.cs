using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// The licence limits. A licence can only come from the activation service or the registration
    /// tool; without one the system is unlicensed, and an unlicensed system has no base stations to
    /// spare.
    /// </summary>
    public static class LicenseController
    {
        /// <summary>
        /// Base stations an unlicensed system may run.
        /// </summary>
        private const int UnlicensedEbsCount = 0;

        /// <summary>
        /// True when no further base station may be connected.
        /// </summary>
        public static bool LicenseEBSLimitReached()
        {
            return EslNetworkController.BaseStations.Count >= UnlicensedEbsCount;
        }
    }
}
