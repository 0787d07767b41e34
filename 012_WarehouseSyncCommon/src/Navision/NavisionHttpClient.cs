using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Warehouse.Sync.Common.Navision
{
    /// <summary>
    /// Posts JSON to the Navision web services as a Windows domain user (the server asks for NTLM
    /// or Negotiate) and hands back the status code and body of the answer.
    /// </summary>
    public class NavisionHttpClient
    {
        private readonly HttpClient _client;

        public NavisionHttpClient(string user, string domain, string password)
        {
            var handler = new HttpClientHandler { Credentials = new NetworkCredential(user, password, domain ?? string.Empty), PreAuthenticate = true };
            _client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) };
        }

        public Response Post(string url, string json)
        {
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var reply = _client.PostAsync(url, content).GetAwaiter().GetResult();
            return new Response((int) reply.StatusCode, reply.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        public class Response
        {
            private readonly int _statusCode;
            private readonly string _body;

            public Response(int statusCode, string body)
            {
                _statusCode = statusCode;
                _body = body;
            }

            public int GetStatusCode() => _statusCode;

            public string GetBody() => _body;
        }
    }
}
