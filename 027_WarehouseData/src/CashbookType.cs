/*
 * Flag options for a cashbook type, where Normal equals None, and its kinds.
 */
using System;

namespace Warehouse.Data;

[Flags]
public enum CashbookTypeOption { None = 0, Transfer = 1, Shift = 2, Normal = None }

public enum CashbookTypeKind
{
    General = 0,
    PettyCashVoucher = 1,
    Advance = 2,
    AdvanceSettlement = 3,
    FundReimbursement = 4
}
