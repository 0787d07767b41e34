/*
 * Sends binary posts to a remote service through one shared HttpClient. Every call goes through
 * PostAsync, which joins three byte arrays into one body with ArrayExtensions.EncodeRestParameters
 * and posts it to a path resolved against the base address. PostForStringAsync and the two byte
 * methods await the answer and read its body, while SendLogEntry, SendAlert and SendHeartbeat wait
 * only briefly and drop the outcome. SetBaseAddress must come before any post, since a null base
 * makes the request Uri constructor throw.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Warehouse.Data;

internal sealed class RestClient : IDisposable
{
    private readonly HttpClient client;
    private Uri baseAddress;

    public RestClient()
    {
        // The handler decompresses gzip and deflate answers itself and allows at most 10 open
        // connections to one server.
        HttpClientHandler handler = new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            UseDefaultCredentials = false,
            MaxConnectionsPerServer = 10
        };
        client = new HttpClient(handler);
        // Turning off Expect: 100-continue makes each post send its body at once instead of first
        // waiting for a 100 reply.
        client.DefaultRequestHeaders.ExpectContinue = false;
        // Adds a header sent with every request, its value built from the product name.
        client.DefaultRequestHeaders.Add(StringResources.GetString(-1678067673), DataHelper.ProductName + StringResources.GetString(-1678067690));
    }

    public Uri GetBaseAddress()
    {
        return baseAddress;
    }

    public void SetBaseAddress(Uri value)
    {
        baseAddress = value;
    }

    /// <summary>
    /// relativePath is resolved by Uri rules, so a path starting with a slash replaces the base
    /// address's own path.
    /// </summary>
    private async Task<HttpResponseMessage> PostAsync(string relativePath, CancellationToken cancellationToken, byte[][] payloads)
    {
        byte[] content = ArrayExtensions.EncodeRestParameters(payloads);
        HttpRequestMessage request = new HttpRequestMessage
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(GetBaseAddress(), relativePath),
            Content = new ByteArrayContent(content)
        };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue(StringResources.GetString(-1678067486));
        return await client.SendAsync(request, cancellationToken).ConfigureAwait(true);
    }

    public async Task<string> PostForStringAsync(byte[] firstPayload, byte[] secondPayload, byte[] thirdPayload, CancellationToken cancellationToken)
    {
        HttpResponseMessage response = await PostAsync(StringResources.GetString(-1678087321), cancellationToken, new[] { firstPayload, secondPayload, thirdPayload });
        // An error status throws, so the call fails instead of giving the error body as a result.
        response.EnsureSuccessStatusCode();
        string result = await response.Content.ReadAsStringAsync();
        // Trim removes every leading and trailing quote mark, so a JSON string answer such as
        // "abc" comes back as abc.
        return result.Trim('"');
    }

    public async Task<byte[]> PostForBytesAsync(byte[] firstPayload, byte[] secondPayload, byte[] thirdPayload, CancellationToken cancellationToken)
    {
        HttpResponseMessage response = await PostAsync(StringResources.GetString(-1678087026), cancellationToken, new[] { firstPayload, secondPayload, thirdPayload });
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>Posts to the other exchange path (the one PostForStringAsync posts to) and
    /// gives the answer's bytes, as the company lookups read them.</summary>
    public async Task<byte[]> PostBytesAltAsync(byte[] firstPayload, byte[] secondPayload, byte[] thirdPayload, CancellationToken cancellationToken)
    {
        HttpResponseMessage response = await PostAsync(StringResources.GetString(-1678087321), cancellationToken, new[] { firstPayload, secondPayload, thirdPayload });
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsByteArrayAsync();
    }

    public void SendLogEntry(byte[] firstPayload, byte[] secondPayload, byte[] thirdPayload)
    {
        // Waits at most 100 ms and ignores the outcome (the continuation takes a failed post's
        // exception), so a slow or failed post never blocks or throws into the caller and nothing
        // reports a lost entry.
        PostAsync(StringResources.GetString(-1678087329), default(CancellationToken), new[] { firstPayload, secondPayload, thirdPayload }).ContinueWith(post => post.Exception).Wait(100);
    }

    public void SendAlert(byte[] firstPayload, byte[] secondPayload, byte[] thirdPayload)
    {
        // Same brief wait with the outcome dropped as SendLogEntry, on the alert path.
        PostAsync(StringResources.GetString(-1678087371), default(CancellationToken), new[] { firstPayload, secondPayload, thirdPayload }).ContinueWith(post => post.Exception).Wait(100);
    }

    public void SendHeartbeat(byte[] firstPayload, byte[] secondPayload, byte[] thirdPayload)
    {
        // Same pattern again, on the heartbeat path.
        PostAsync(StringResources.GetString(-1678087389), default(CancellationToken), new[] { firstPayload, secondPayload, thirdPayload }).ContinueWith(post => post.Exception).Wait(100);
    }

    public void Dispose()
    {
        client?.Dispose();
    }
}
