namespace Warehouse.Data;

/// <summary>
/// Lifecycle of a <c>barcode_receptions</c> row — the manually-started
/// strong-count of arrived goods. Stored as the enum NAME (self-describing
/// CHECK literal, like <see cref="PurchaseTransitState"/>).
/// </summary>
public enum ReceptionStatus
{
    /// <summary>Open: scans accumulate; stock does NOT move yet.</summary>
    Counting = 0,
    /// <summary>Finished: stock committed up to what the paper shows.</summary>
    Reconciled = 1,
}
