namespace EslCoreWebApplication.Security.ApiKey
{
    /// <summary>
    /// The request header that carries a user's API key.
    /// </summary>
    public static class ApiKeyHeader
    {
        public const string Name = "x-api-key";
    }
}
