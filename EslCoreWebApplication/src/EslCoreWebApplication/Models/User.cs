namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// A user account as the pages see it; also the sign-in form (Username, Password).
    /// </summary>
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Role { get; set; }
        public byte[] Image { get; set; }
        public string ApiKeyHash { get; set; }
        public bool NoUserExists { get; set; }
        /// <summary>The user's own choices; null where the user never chose.</summary>
        public string Language { get; set; }
        public bool? AutoUpdate { get; set; }
        public bool? Colorblind { get; set; }
        public List<NotificationModel> Notifications { get; set; }
    }
}
