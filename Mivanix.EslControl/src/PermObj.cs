namespace Mivanix.EslControl
{
    /// <summary>
    /// One permission of a role as the permissions editor shows it: its display name, help text,
    /// the group and sub-group it is listed under, and whether the role holds it.
    /// </summary>
    public class PermObj
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string SubGroup { get; set; }
        public bool On { get; set; }

        public PermObj()
        {
        }

        public PermObj(Permission permission, bool on)
        {
            var info = (PermissionGroupAttribute)Attribute.GetCustomAttribute(
                typeof(Permission).GetField(permission.ToString()), typeof(PermissionGroupAttribute));
            Name = permission.ToString().Replace('_', ' ');
            Group = info?.Group;
            SubGroup = info?.SubGroup;
            Description = permission == Permission.Admin ? "Holds every permission, also those added later." : null;
            On = on;
        }
    }
}
