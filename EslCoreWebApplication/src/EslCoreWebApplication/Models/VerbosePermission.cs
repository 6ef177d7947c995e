namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// One permission of the role editor's form: the Permission name and whether it is granted.
    /// </summary>
    public class VerbosePermission
    {
        public string Name { get; set; }
        public bool On { get; set; }
    }
}
