// Stand-in for the Georgian revenue service's waybill web service (not the real service): a small
// SOAP 1.1 server on 127.0.0.1 that RsGeClient is pointed at by the RsGeServiceUrl setting. It knows
// one service user with its password and seller number, and keeps the waybills it is given in memory:
// save_waybill stores a waybill with goods and gives it an id (in either client's form: goods with the seller's
// number, or items with it as SELLER_ID, which answers a RESULT with its STATUS), send_waybill activates a saved one and
// numbers it, close_waybill ends an active one, del_waybill deletes a saved one, ref_waybill cancels an
// active or closed one and confirm_waybill marks one as confirmed; get_error_codes describes -1. A call with the wrong user or
// password, or one that does not fit the waybill's state, answers -1. The tests compile it in.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

public sealed class RsGeStub : LoopbackHttpServer
{
    private static readonly XNamespace service = "http://tempuri.org/";
    private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private readonly string user;
    private readonly string password;
    private readonly long sellerId;
    private long lastId;

    public sealed class Waybill
    {
        public XElement Data;
        public string State = "saved";
        public string Number = string.Empty;
    }

    public ConcurrentDictionary<long, Waybill> Waybills { get; } = new ConcurrentDictionary<long, Waybill>();

    public string Url { get; }

    public RsGeStub(string user, string password, long sellerId)
    {
        this.user = user;
        this.password = password;
        this.sellerId = sellerId;
        Url = Root + "WayBillService.asmx";
    }

    protected override string ContentType => "text/xml; charset=utf-8";

    protected override string Answer(HttpListenerRequest request, string body)
    {
        XElement call = XDocument.Parse(body).Root.Element(soap + "Body").Elements().First();
        string method = call.Name.LocalName;
        var response = new XElement(service + (method + "Response"));
        bool known = (string) call.Element(service + "su") == user && (string) call.Element(service + "sp") == password;
        response.AddFirst(Answer(method, call, known, response));
        return new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body", response))).ToString();
    }

    /// <summary>The result element of the call, after doing what it asks.</summary>
    private XElement Answer(string method, XElement call, bool known, XElement response)
    {
        XElement Result(object value) => new XElement(service + (method + "Result"), value);
        if (method == "chek_service_user") {
            if (known)
                response.Add(new XElement(service + "un_id", sellerId), new XElement(service + "s_user_id", 1));
            return Result(known ? "true" : "false");
        }
        if (!known)
            return Result(-1);
        if (method == "get_error_codes")
            return Result(new XElement("ERRORS", new XElement("ERROR", new XElement("ID", -1), new XElement("DESCRIPTION", "The waybill is refused"))));

        if (method == "save_waybill") {
            XElement data = call.Element(service + "waybill")?.Elements().FirstOrDefault();
            // the Hub connector's form (012's RsGeConnector): WAYBILL_ITEMS, the seller number chek_service_user gave as SELLER_ID, answered with a RESULT's STATUS (0 saved) and ID
            if (data?.Element("WAYBILL_ITEMS") != null) {
                if (!data.Element("WAYBILL_ITEMS").Elements("WAYBILL_ITEM").Any() || (long?) data.Element("SELLER_ID") != sellerId)
                    return Result(new XElement("RESULT", new XElement("STATUS", -1)));
                long saved = Interlocked.Increment(ref lastId);
                Waybills[saved] = new Waybill { Data = data };
                return Result(new XElement("RESULT", new XElement("STATUS", 0), new XElement("ID", saved)));
            }
            if (data == null || !data.Elements("GOODS_LIST").Elements("GOODS").Any() || (long?) data.Element("SELER_UN_ID") != sellerId)
                return Result(-1);
            long id = (long?) data.Element("ID") ?? 0;
            if (id <= 0 || !Waybills.TryGetValue(id, out Waybill existing) || existing.State != "saved")
                id = Interlocked.Increment(ref lastId);
            Waybills[id] = new Waybill { Data = data };
            return Result(id);
        }

        long waybillId = (long?) call.Element(service + "waybill_id") ?? 0;
        if (!Waybills.TryGetValue(waybillId, out Waybill waybill))
            return Result(-1);
        switch (method) {
        case "send_waybill":
            if (waybill.State != "saved")
                return Result(-1);
            waybill.State = "active";
            waybill.Number = "WB" + waybillId.ToString("D8");
            return Result(waybill.Number);
        case "close_waybill":
            return Change(waybill, "active", "closed", Result);
        case "ref_waybill":
            return waybill.State == "closed" ? Change(waybill, "closed", "cancelled", Result) : Change(waybill, "active", "cancelled", Result);
        case "del_waybill":
            return waybill.State == "saved" && Waybills.TryRemove(waybillId, out _) ? Result(1) : Result(-1);
        case "confirm_waybill":
            return Change(waybill, waybill.State == "cancelled" ? "none" : waybill.State, "confirmed", Result);
        default:
            return Result(-1);
        }
    }

    private static XElement Change(Waybill waybill, string from, string to, Func<object, XElement> result)
    {
        if (waybill.State != from)
            return result(-1);
        waybill.State = to;
        return result(1);
    }
}
