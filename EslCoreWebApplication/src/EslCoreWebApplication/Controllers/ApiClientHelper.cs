namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// The current request for code outside the controllers; UseHttpContext hands it the accessor
    /// at start-up.
    /// </summary>
    public static class ApiClientHelper
    {
        private static IHttpContextAccessor _accessor;

        public static HttpContext Current => _accessor?.HttpContext;

        /// <summary>
        /// The user of the current request: the session's "user", which an API key also sets.
        /// </summary>
        public static string SessionUser => Current?.Session.GetString("user");

        public static void Configure(IHttpContextAccessor accessor)
        {
            _accessor = accessor;
        }
    }
}
