/*
 * Checks internet reachability by sending one blocking GET to Google's generate_204 endpoint
 * through a shared HttpClient, and reports true only for a 204 No Content reply.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace Mivanix.EslControl
{
    public static class InternetConnectionTest
    {
        private static HttpClient GStaticTestClient { get; set; } = new HttpClient
        { BaseAddress = new Uri("http://www.gstatic.com"), Timeout = TimeSpan.FromSeconds(10) };
        public static bool CheckInternetConnection()
        {
            try
            {
                HttpResponseMessage response = GStaticTestClient.GetAsync("/generate_204").GetAwaiter().GetResult();
                if (response != null && response.StatusCode == HttpStatusCode.NoContent)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                // Timeouts after ten seconds and network failures are logged and reported as
                // offline.
                Trace.WriteLine(ex.Message);
                return false;
            }
        }
    }
}
