/*
 * Sends three byte arrays in one HTTP POST to a path under a fixed base address, blocking the
 * caller for at most the configured number of seconds. UploadAll packs the arrays and hands them
 * to PostAsync, which encodes them into one body with ArrayExtensions.EncodeRestParameters, sets
 * the content type and sends through the single HttpClient the instance owns until Dispose.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Warehouse.Data;

namespace Feedback
{
    internal sealed class BinaryUploader : IDisposable
    {
        /// <summary>
        /// Kept in seconds; UploadAll multiplies by 1000 for Wait, so 30 gives 30000 milliseconds.
        /// </summary>
        private readonly int timeoutSeconds;
        private readonly HttpClient client;
        private readonly Uri baseUri = new Uri(ResourceStrings.GetString(-484462911));
        public BinaryUploader(int timeout)
        {
            timeoutSeconds = timeout;
            client = new HttpClient();
        }
        private async Task<HttpResponseMessage> PostAsync(string relativePath, byte[][] payloads)
        {
            byte[] body = ArrayExtensions.EncodeRestParameters(payloads);
            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(baseUri, relativePath),
                Content = new ByteArrayContent(body)
            };
            request.Content.Headers.ContentType
                = new System.Net.Http.Headers.MediaTypeHeaderValue(ResourceStrings.GetString(-484463072));
            return await client.SendAsync(request).ConfigureAwait(true);
        }
        public void UploadAll(byte[] first, byte[] second, byte[] third)
        {
            // If the send fails before the timeout, Wait throws an AggregateException; if the
            // timeout passes first, the call returns while the request keeps running.
            this.PostAsync(
                ResourceStrings.GetString(-484462871),
                new byte[][] { first, second, third }).Wait(timeoutSeconds * 1000);
        }
        public void Dispose()
        {
            client?.Dispose();
        }
    }
}
