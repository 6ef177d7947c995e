namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// One row of the user list with what the current user may do to that account.
    /// </summary>
    public class UserManagerViewModel
    {
        public string Username { get; set; }
        public bool IsCurrentUser { get; set; }
        public string RoleName { get; set; }
        public bool RoleExists { get; set; }
        public bool HasApiKey { get; set; }
        public bool CurrentUserCanDeleteAccount { get; set; }
        public bool CurrentUserCanEditRole { get; set; }
        public bool CurrentUserCanEditPassword { get; set; }
        public byte[] Image { get; set; }
    }
}
