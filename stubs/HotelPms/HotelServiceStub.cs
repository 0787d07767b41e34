// Stand-in for the hotel's web service that 025's Mews-type link (PaymentProcessorProvider2) and
// Protel link (ProtelApiHotelLink) post JSON to, at the hotel link's server setting; not the real
// service: a small JSON server on 127.0.0.1. A request whose api_key is not the service's key is
// refused (401). It keeps the hotel's reservations: "/reservations" finds those of a room, or those
// whose guest holds the text; "/charges" posts an amount to a reservation that takes charges and
// answers the charge's id, and refuses (400) one it does not keep or that takes none; "/sales" and
// "/sales/close" keep the sales sent (their reference and total) and answer their id. Any other
// call answers 404. The tests compile it in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class HotelServiceStub : LoopbackHttpServer
{
    private readonly string key;
    private readonly List<JObject> reservations = new List<JObject>();

    public string Url => Root;

    /// <summary>The charges taken: the reservation's number and the amount.</summary>
    public List<(string Reservation, double Amount)> Charges { get; } = new List<(string, double)>();

    /// <summary>The sales taken: the call, the sale's reference and its total.</summary>
    public List<(string Call, long Reference, double Total)> Sales { get; } = new List<(string, long, double)>();

    public HotelServiceStub(string key)
    {
        this.key = key;
    }

    public void AddReservation(long id, string number, string room, string firstName, string lastName, bool acceptCharges)
    {
        reservations.Add(new JObject { ["id"] = id, ["number"] = number, ["room_number"] = room, ["guest_first_name"] = firstName, ["guest_last_name"] = lastName, ["accept_charges"] = acceptCharges });
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        JObject request = JObject.Parse(body);
        if ((string) request["api_key"] != key)
            return Error(401, "Wrong key");
        lock (this)
            return Answer(context.Request.Url.AbsolutePath, request);
    }

    private (int, string, string) Answer(string call, JObject request)
    {
        switch (call) {
            case "/reservations":
                string room = (string) request["room"], guest = (string) request["guest"];
                var found = reservations.Where(r => room != null ? (string) r["room_number"] == room :
                    ((string) r["guest_first_name"] + " " + (string) r["guest_last_name"]).IndexOf(guest ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0);
                return (200, ContentType, new JArray(found).ToString());
            case "/charges":
                JObject reservation = reservations.FirstOrDefault(r => (string) r["number"] == (string) request["reservation"]);
                if (reservation == null || !(bool) reservation["accept_charges"])
                    return Error(400, "The reservation takes no charges");
                Charges.Add(((string) reservation["number"], (double) request["amount"]));
                return (200, ContentType, new JObject { ["id"] = Charges.Count }.ToString());
            case "/sales":
            case "/sales/close":
                Sales.Add((call, (long) request["reference"], (double) request["total"]));
                return (200, ContentType, new JObject { ["id"] = Sales.Count }.ToString());
            default:
                return Error(404, "No such call");
        }
    }

    private (int, string, string) Error(int status, string text) => (status, ContentType, new JObject { ["error"] = text }.ToString());
}
