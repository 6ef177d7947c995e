using System.Collections.Concurrent;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// One shared HttpClient per use, kept for the life of the program.
    /// </summary>
    public static class HttpClientHelper
    {
        public enum ClientName
        {
            Default,
        }

        private static readonly ConcurrentDictionary<ClientName, HttpClient> Clients = new ConcurrentDictionary<ClientName, HttpClient>();

        public static HttpClient GetHttpClient(ClientName name)
        {
            // Connections are renewed now and then, so a changed DNS entry is followed.
            return Clients.GetOrAdd(name, _ => new HttpClient(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(5) }));
        }
    }
}
