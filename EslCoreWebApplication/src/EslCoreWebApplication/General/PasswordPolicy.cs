namespace EslCoreWebApplication.General
{
    /// <summary>
    /// The rules a new password must meet.
    /// </summary>
    public static class PasswordPolicy
    {
        public const int MinimumLength = 8;

        /// <summary>
        /// Why the password is refused, or null when it is acceptable.
        /// </summary>
        public static string Describe(string username, string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < MinimumLength)
            {
                return "The password must be at least " + MinimumLength + " characters long.";
            }
            if (!string.IsNullOrWhiteSpace(username) && password.Contains(username.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return "The password must not contain the username.";
            }
            return null;
        }
    }
}
