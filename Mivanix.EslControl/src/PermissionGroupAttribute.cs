namespace Mivanix.EslControl
{
    /// <summary>
    /// Places a permission in a group (and sub-group) of the permissions editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PermissionGroupAttribute(string group, string subGroup = null) : Attribute
    {
        public string Group { get; } = group;
        public string SubGroup { get; } = subGroup;
    }
}
