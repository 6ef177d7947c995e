namespace Mivanix.EslControl
{
    /// <summary>
    /// What the current user may do on the system and software pages; all false until
    /// SystemHelper fills them from the user's role.
    /// </summary>
    public class SystemPermissions
    {
        public bool ViewGlobalSettingsPermission { get; set; }
        public bool ChangeGlobalSettingsPermission { get; set; }
        public bool SystemSettingsPermission { get; set; }
        public bool FirmwareUpdatePermission { get; set; }
    }
}
