/*
 * Fixed numeric codes for kinds of cash document and cash valuable; the valuable kinds jump from 4
 * to Other = 9.
 */
namespace Warehouse.Data;

public enum CashDocumentKind
{
    Receipt = 1,
    Voucher = 2,
    Reimbursement = 3,
    CashCount = 4,
    PayrollDataControl = 5,
    PayrollPreList = 6,
    AttendanceControl = 7,
    VacationLedger = 8,
    PayrollSheet = 9,
    PayrollMovement = 10,
    PayrollNotification = 11,
    ServiceRecord = 12,
    ServiceCertificate = 13
}

public enum CashValuableKind
{
    AdvancePending = 1,
    AdvanceSettled = 2,
    VoucherPaid = 3,
    Stamps = 4,
    Other = 9
}
