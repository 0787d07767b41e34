/*
 * Numbered kinds and statuses of bank instruments, starting at 1.
 */
namespace Warehouse.Data;

public enum BankInstrumentKind { Cheque = 1, Transfer = 2 }
public enum BankInstrumentStatus { Issued = 1, Cleared = 2, Cancelled = 3, Expired = 4 }
