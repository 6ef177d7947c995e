namespace Mivanix.EslControl
{
    /// <summary>
    /// Flags kept in a user's own PERMISSIONS field; only administrators carry Admin.
    /// </summary>
    [Flags]
    public enum PermissionFlags : ushort
    {
        None = 0,
        Admin = 1,
    }
}
