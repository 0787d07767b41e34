// Stand-in for the loyalty web service that 020's LoyaltyDiscountProvider talks to (not the real
// service): a small HTTP server on 127.0.0.1 that the setting LoyaltyProviderUrl points the provider
// at. Every request must carry "Authorization: JWT <token>", an HS256 token signed with the
// workstation's password, naming its UserName and not expired; else 401. GET /api/Loyalty/{card}
// answers the member a test added for the card (404 for another card); a POST to
// /api/Transactions/{member}, /api/Discounts/{member} or /api/Coupons/{member} is kept with its body.
// It answers through the common LoopbackHttpServer; the tests compile both in.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class LoyaltyServiceStub : LoopbackHttpServer
{
    private readonly string userName;
    private readonly string password;
    private readonly ConcurrentDictionary<string, JObject> members = new ConcurrentDictionary<string, JObject>();

    public ConcurrentQueue<(string path, JObject body)> Posts { get; } = new ConcurrentQueue<(string, JObject)>();

    public string Url => Root.TrimEnd('/');

    public LoyaltyServiceStub(string userName, string password)
    {
        this.userName = userName;
        this.password = password;
    }

    /// <summary>Makes the card a member's: its id, POS points and the discounts it may take.</summary>
    public void AddMember(string card, string memberId, int points, params object[] discounts)
    {
        members[card] = JObject.FromObject(new { loyalty = new { id = memberId, pointsPos = points }, loyaltyDiscounts = discounts });
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        HttpListenerRequest request = context.Request;
        if (!Authorized(request.Headers["Authorization"]))
            return (401, ContentType, "{\"error\":\"unauthorized\"}");

        string path = request.Url.AbsolutePath;
        if (request.HttpMethod == "GET" && path.StartsWith("/api/Loyalty/"))
            return members.TryGetValue(Uri.UnescapeDataString(path.Substring("/api/Loyalty/".Length)), out JObject member)
                ? (200, ContentType, member.ToString(Formatting.None)) : (404, ContentType, "{}");
        if (request.HttpMethod == "POST" && new[] { "/api/Transactions/", "/api/Discounts/", "/api/Coupons/" }.Any(path.StartsWith)) {
            try {
                Posts.Enqueue((path, JObject.Parse(body)));
            } catch (JsonException) {
                return (400, ContentType, "{\"error\":\"not JSON\"}");
            }
            return (200, ContentType, "{}");
        }
        return (404, ContentType, "{}");
    }

    private bool Authorized(string header)
    {
        if (header == null || !header.StartsWith("JWT "))
            return false;
        string[] parts = header.Substring(4).Split('.');
        if (parts.Length != 3)
            return false;
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(password))) {
            string signature = Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1])));
            if (signature != parts[2])
                return false;
        }
        JObject payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
        return (string) payload["UserName"] == userName && (long) payload["exp"] >= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] FromBase64Url(string text)
    {
        text = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
    }
}
