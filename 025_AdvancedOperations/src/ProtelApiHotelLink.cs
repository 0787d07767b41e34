using System.Collections.Generic;
using Mono.Addins;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;

/// <summary>
/// The Protel link: sales charged to a room or guest through the hotel's API (at the server
/// setting), the day's sales sent at its end, and the cash receipts its hotel program hands in
/// printed (the setup's second page).
/// </summary>
[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class ProtelApiHotelLink : HotelLinkPaymentProcessor
{
    public override string TypeName => PaymentProcessorBase.VendusTypeName;

    public override string DisplayTypeName => "Protel API";

    public override HotelLinkType GetLinkType() => HotelLinkType.ProtelApi;

    public override bool UsesEndpointUrl => true;

    public override bool UsesCommunicationSecret => true;

    public override bool IsVoidAllowed() => true;

    public override string GetVoidReason() => Translator.GetString("Cash receipts folder:");

    public override string GetApiKey() => Translator.GetString("Hotel program folder:");

    public override string GetMerchantId() => Translator.GetString("Choose the cash receipts folder");

    public override string GetCurrencyCode() => Translator.GetString("Choose the hotel program folder");

    protected override HotelReservationSearchType[] GetSearchTypes() => new[] { HotelReservationSearchType.Room, HotelReservationSearchType.Guest };

    protected override CustomerRecord[] SearchReservations(string search, HotelReservationSearchType searchType) =>
        searchType == HotelReservationSearchType.Room ? PaymentProcessorProvider2.GetHotelReservationsByRoom(search) : PaymentProcessorProvider2.GetHotelReservationsByGuest(search);

    protected override bool ConfirmTransaction(Payment payment, string reservationNumber, string reservationId) =>
        PaymentProcessorProvider2.PostCharge(payment, reservationNumber);

    /// <summary>Sends the sales to the hotel; the number of those it took.</summary>
    public static int SendUnsyncedSales(IEnumerable<Sale> sales) => PaymentProcessorProvider2.SendSales(sales, "/sales");
}
