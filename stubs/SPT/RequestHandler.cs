// Stand-in for SPT's backend request client (SPT.Common.Http): requests go to SPT_BACKEND_URL
// (default http://127.0.0.1:6969) with the session cookie.
using System;
using System.Net.Http;

namespace SPT.Common.Http
{
    public class Client
    {
        public HttpClient HttpClient { get; } = new HttpClient(new HttpClientHandler { UseCookies = false });

        public string SessionId { get; set; } = Environment.GetEnvironmentVariable("SPT_SESSION_ID") ?? "pmc-session";

        /// <summary>
        /// This stub reads the address from an environment variable; SPT takes it from the
        /// launcher's command line.
        /// </summary>
        public static string BackendUrl => (Environment.GetEnvironmentVariable("SPT_BACKEND_URL") ?? "http://127.0.0.1:6969").TrimEnd('/');

        public HttpRequestMessage CreateNewHttpRequest(HttpMethod method, string path)
        {
            var req = new HttpRequestMessage(method, BackendUrl + path);
            req.Headers.Add("Cookie", "PHPSESSID=" + SessionId);
            return req;
        }
    }

    public static class RequestHandler
    {
        public static Client HttpClient { get; } = new Client();
    }
}
