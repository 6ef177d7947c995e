/*
 * Exposes the license fingerprint and serial, read from LicenseController on each access.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;

    public class LicenseViewModel
    {
        public string? Fingerprint => LicenseController.Fingerprint;
        public string? Serial => LicenseController.Serial;
    }
}
