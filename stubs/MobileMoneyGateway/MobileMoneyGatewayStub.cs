// Stand-in for the mobile-money (M-Pesa STK push) gateway that 019's PaymentGatewayClient calls (not
// the real gateway): a small JSON server on 127.0.0.1 that a processor's URL setting (CommunicationKey)
// points at. POST .../stkpush with a phone number and an amount sends a push to that phone and answers
// ResponseCode SUCCESS with the push's CheckoutRequestID (or ResponseCode 1 without a phone number or a
// positive amount). POST .../stkpushquery with that id answers the customer's answer: each phone has a
// wallet (the balance given), so an amount it holds is paid (ResultCode SUCCESS and a receipt number,
// the amount taken from the wallet) and a larger one is refused (ResultCode INSUFFICIENT); an unknown
// id answers errorCode NOT_FOUND. The tests compile it in.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

public sealed class MobileMoneyGatewayStub : LoopbackHttpServer
{
    private readonly double balance;
    private readonly ConcurrentDictionary<string, JObject> pushes = new ConcurrentDictionary<string, JObject>();
    private int lastId;

    /// <summary>What each phone has left in its wallet.</summary>
    public ConcurrentDictionary<string, double> Wallets { get; } = new ConcurrentDictionary<string, double>();

    public string Url { get; }

    public MobileMoneyGatewayStub(double balance)
    {
        this.balance = balance;
        Url = Root + "api/v1";
    }

    protected override string Answer(HttpListenerRequest request, string body)
    {
        JObject json = JObject.Parse(body);
        return (request.Url.AbsolutePath.EndsWith("/stkpushquery") ? Query(json) : Push(json)).ToString();
    }

    private JObject Push(JObject request)
    {
        string phone = (string) request["PhoneNumber"];
        double amount = (double?) request["Amount"] ?? 0;
        if (string.IsNullOrEmpty(phone) || amount <= 0)
            return new JObject { ["ResponseCode"] = "1", ["ResponseDescription"] = "Invalid phone number or amount" };
        string id = "ws_CO_" + Interlocked.Increment(ref lastId);
        pushes[id] = request;
        return new JObject { ["ResponseCode"] = "SUCCESS", ["ResponseDescription"] = "Success. Request accepted for processing", ["CheckoutRequestID"] = id };
    }

    private JObject Query(JObject request)
    {
        string id = (string) request["CheckoutRequestID"];
        if (id == null || !pushes.TryRemove(id, out JObject push))
            return new JObject { ["errorCode"] = "NOT_FOUND", ["errorMessage"] = "No push " + id };
        string phone = (string) push["PhoneNumber"];
        double amount = (double) push["Amount"];
        double left = Wallets.GetOrAdd(phone, balance);
        if (amount > left)
            return new JObject { ["CheckoutRequestID"] = id, ["ResultCode"] = "INSUFFICIENT", ["ResultDesc"] = "The balance is insufficient for the transaction." };
        Wallets[phone] = left - amount;
        return new JObject { ["CheckoutRequestID"] = id, ["ResultCode"] = "SUCCESS", ["ResultDesc"] = "The service request is processed successfully.", ["MpesaReceiptNumber"] = "R" + id.Substring(6).PadLeft(9, '0') };
    }
}
