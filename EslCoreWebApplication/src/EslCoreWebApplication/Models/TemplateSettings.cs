namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The model of the template page: the template settings and whether the user may edit them.
    /// </summary>
    public class TemplateSettings
    {
        public bool HasTemplateSettingsEditPermissions { get; set; }
        public string CurrencySymbol { get; set; }
        public string UnlinkedId { get; set; }
        public bool ShowDefaultImageAfterUnlink { get; set; }
    }
}
