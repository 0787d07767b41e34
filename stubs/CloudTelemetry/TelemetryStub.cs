// Stand-in for the cloud's telemetry service (not the real server): a small HTTP server on
// 127.0.0.1 that the sync settings' ICServer points the program at (TelemetryClient posts to
// ICServer + "/api/telemetry/..."). It keeps each report posted to /api/telemetry/report and
// answers success, with commandsPending while commands wait for the report's client; it hands the
// commands given to it for a device out once at GET /api/telemetry/commands/{device}, and keeps the
// acknowledgements posted to /api/telemetry/commands/{device}/ack. A post that is no JSON gets 400,
// an unknown path 404. It answers through the common LoopbackHttpServer; the tests compile both in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class TelemetryStub : LoopbackHttpServer
{
    private const string Base = "/api/telemetry/";
    private readonly ConcurrentDictionary<string, ConcurrentQueue<JObject>> commands = new ConcurrentDictionary<string, ConcurrentQueue<JObject>>();

    public ConcurrentQueue<JObject> Reports { get; } = new ConcurrentQueue<JObject>();

    public ConcurrentQueue<(string device, JObject ack)> Acks { get; } = new ConcurrentQueue<(string, JObject)>();

    public string Url { get; }

    public TelemetryStub()
    {
        Url = Root.TrimEnd('/');
    }

    /// <summary>Queues a command for the device (the report's client id).</summary>
    public void AddCommand(string device, string id, string command, Dictionary<string, string> parameters)
    {
        commands.GetOrAdd(device, _ => new ConcurrentQueue<JObject>()).Enqueue(JObject.FromObject(new {
            id, command, parameters, createdAt = DateTime.UtcNow, expiresAt = DateTime.UtcNow.AddHours(1)
        }));
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        try {
            (int status, string answer) = Reply(context.Request, body);
            return (status, ContentType, answer);
        } catch (JsonException) {
            return (400, ContentType, "{\"error\":\"not JSON\"}");
        }
    }

    private (int, string) Reply(HttpListenerRequest request, string body)
    {
        string path = request.Url.AbsolutePath;
        if (!path.StartsWith(Base))
            return (404, "{}");

        string[] parts = path.Substring(Base.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (request.HttpMethod == "POST" && parts.Length == 1 && parts[0] == "report") {
            JObject report = JObject.Parse(body);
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
            Acks.Enqueue((parts[1], JObject.Parse(body)));
            return (200, "{}");
        }
        return (404, "{}");
    }
}
