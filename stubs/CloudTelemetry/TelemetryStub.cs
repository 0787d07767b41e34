// Stand-in for the cloud's telemetry service (not the real server): a small HTTP server on
// 127.0.0.1 that the sync settings' ICServer points the program at (TelemetryClient posts to
// ICServer + "/api/telemetry/..."). It keeps each report posted to /api/telemetry/report and
// answers success, with commandsPending while commands wait for the report's client; it hands the
// commands given to it for a device out once at GET /api/telemetry/commands/{device}, and keeps the
// acknowledgements posted to /api/telemetry/commands/{device}/ack. A post that is no JSON gets 400,
// an unknown path 404. The tests compile it in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class TelemetryStub : IDisposable
{
    private const string Base = "/api/telemetry/";
    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentDictionary<string, ConcurrentQueue<JObject>> commands = new ConcurrentDictionary<string, ConcurrentQueue<JObject>>();

    public ConcurrentQueue<JObject> Reports { get; } = new ConcurrentQueue<JObject>();

    public ConcurrentQueue<(string device, JObject ack)> Acks { get; } = new ConcurrentQueue<(string, JObject)>();

    public string Url { get; }

    public TelemetryStub()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>Queues a command for the device (the report's client id).</summary>
    public void AddCommand(string device, string id, string command, Dictionary<string, string> parameters)
    {
        commands.GetOrAdd(device, _ => new ConcurrentQueue<JObject>()).Enqueue(JObject.FromObject(new {
            id, command, parameters, createdAt = DateTime.UtcNow, expiresAt = DateTime.UtcNow.AddHours(1)
        }));
    }

    private void Serve()
    {
        while (listener.IsListening) {
            HttpListenerContext context;
            try {
                context = listener.GetContext();
            } catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) {
                return;
            }

            int status;
            string answer;
            try {
                (status, answer) = Answer(context.Request);
            } catch (JsonException) {
                (status, answer) = (400, "{\"error\":\"not JSON\"}");
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    private (int, string) Answer(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath;
        if (!path.StartsWith(Base))
            return (404, "{}");

        string[] parts = path.Substring(Base.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (request.HttpMethod == "POST" && parts.Length == 1 && parts[0] == "report") {
            JObject report = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
            Reports.Enqueue(report);
            bool waiting = commands.TryGetValue((string) report["clientId"] ?? string.Empty, out var queue) && !queue.IsEmpty;
            return (200, JsonConvert.SerializeObject(new { success = true, commandsPending = waiting }));
        }
        if (request.HttpMethod == "GET" && parts.Length == 2 && parts[0] == "commands") {
            var handed = new List<JObject>();
            if (commands.TryGetValue(parts[1], out var queue))
                while (queue.TryDequeue(out JObject command))
                    handed.Add(command);
            return (200, JsonConvert.SerializeObject(new { commands = handed }));
        }
        if (request.HttpMethod == "POST" && parts.Length == 3 && parts[0] == "commands" && parts[2] == "ack") {
            Acks.Enqueue((parts[1], JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd())));
            return (200, "{}");
        }
        return (404, "{}");
    }

    public void Dispose()
    {
        listener.Close();
    }
}
