namespace Warehouse.Data;

/// <summary>
/// Who bore a transfer transport charge (schema plan v1.70 table). The
/// CONNECTED cost side lives in the shared racunovodstvo cost/bill tables
/// (SourceType = Transfer) — Data.Common carries no cost JSON any more, so
/// this is enum + loose FK only (plan §F4/§F5).
/// </summary>
public enum TransferCostKind
{
    /// <summary>
    /// Values start at 1, so a default zero matches no member.
    /// </summary>
    Carrier = 1,     // external carrier — cost IS carrier-billed (typically already in a bill)
    CashRegister = 2, // internal Cash — doc signed to CostType Transport
    /// <summary>
    /// Own vehicle or team; recorded as a handling cost rather than a bill.
    /// </summary>
    Internal = 3,    // own vehicle/own team — a booked handling cost (TransferPrevoz)
    // Other names of the kinds above, with the same value.
    Supplier = Carrier,
    Account = Internal,
}
