/*
 * Plain row shapes for journal reports, each a bag of settable properties whose only derived
 * member is IsClosed on the task list row. Every string property starts as an empty string, not
 * null, so code that reads a row with a text field left unset gets "" back.
 */
namespace Warehouse.Data;

/// <summary>
/// A completed task flattened for display, with partner, assigned user and contact carried as text
/// rather than as ids.
/// </summary>
public class JournalCompletedTaskRow
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime ExecutionDate { get; set; }
    public string Partner { get; set; } = string.Empty;
    public string AssignedUser { get; set; } = string.Empty;
    public string Contact { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public double Cost { get; set; }
    public string Comments { get; set; } = string.Empty;
}

/// <summary>
/// One journal line and the fields of the entry it belongs to in one flat row: the entry id, number
/// and date, its source type and acct, and its posting run.
/// </summary>
public class JournalLineRow
{
    public long EntryId { get; set; }
    public int EntryNumber { get; set; }
    public DateTime Date { get; set; }
    public int SourceOperType { get; set; }
    public long SourceAcct { get; set; }
    public long PostingRunId { get; set; }
    public int LineNo { get; set; }
    public long AccountId { get; set; }
    public string AccountCode { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public int AccountType { get; set; }
    public int AccountNature { get; set; }
    public string ParentCode { get; set; } = string.Empty;
    public long PartnerId { get; set; }
    public string Partner { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Debit and Credit are kept as two separate doubles, not as one signed amount.
    /// </summary>
    public double Debit { get; set; }
    public double Credit { get; set; }
    public long CurrencyId { get; set; }
    public double CurrencyRate { get; set; }
    public double AmountCurrency { get; set; }
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// One account and partner with a single signed balance in DebitMinusCredit, where a positive value
/// means debits outweigh credits.
/// </summary>
public class AccountOpeningRow
{
    public long AccountId { get; set; }
    public string AccountCode { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public int AccountType { get; set; }
    public int AccountNature { get; set; }
    public long PartnerId { get; set; }
    public string Partner { get; set; } = string.Empty;
    /// <summary>Debit minus credit on every entry dated strictly before the
    /// requested date.</summary>
    public double DebitMinusCredit { get; set; }
}

public class JournalOperationRow
{
    public int RowType { get; set; }
    public long TaskId { get; set; }
    public DateTime Date { get; set; }
    public string PaymentType { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
    public double Rate { get; set; }
    public double Coefficient { get; set; }
    public string Partner { get; set; } = string.Empty;
    public bool IsApproved { get; set; }
    public string Items { get; set; } = string.Empty;
    public double Income { get; set; }
    public double Delivered { get; set; }
    public double Balance { get; set; }
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// A task with what a list shows about it: partner text with address and phone, assigned user,
/// contact, incident and open or closed state.
/// </summary>
public class JournalTaskListRow
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Holds the integer value of a JournalTaskStatus. IsClosed compares it against Completed and
    /// Canceled cast to int, so any other value counts as open.
    /// </summary>
    public int Status { get; set; }
    public DateTime ExecutionDate { get; set; }
    public long PartnerId { get; set; }
    public string Partner { get; set; } = string.Empty;
    public string PartnerAddress { get; set; } = string.Empty;
    public string PartnerPhone { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Comments { get; set; } = string.Empty;
    public long AssignedUserId { get; set; }
    public string AssignedUser { get; set; } = string.Empty;
    public string Contact { get; set; } = string.Empty;
    public long IncidentId { get; set; }
    public bool IsActive { get; set; }

    /// <summary>The moment the journal settled it, null while it is still open.</summary>
    public DateTime? SettledAt { get; set; }

    /// <summary>Settled (Complete) and Cancelled are the two final states.</summary>
    public bool IsClosed => Status == (int)Warehouse.Business.Journal.JournalTaskStatus.Completed || Status == (int)Warehouse.Business.Journal.JournalTaskStatus.Canceled;
}

/// <summary>
/// One wallet movement, with the task and partner it belongs to and its review and hand-in state.
/// </summary>
public class JournalWalletMovementRow
{
    public long Id { get; set; }
    public long? PaymentId { get; set; }
    public string Note { get; set; } = string.Empty;
    public string PaymentNote { get; set; } = string.Empty;
    /// <summary>
    /// A decimal, unlike the double amounts in the other rows here, so arithmetic that mixes them
    /// needs an explicit conversion.
    /// </summary>
    public decimal AmountBase { get; set; }
    public int Sign { get; set; }
    public long TaskId { get; set; }
    public string Partner { get; set; } = string.Empty;
    public string TaskName { get; set; } = string.Empty;
    public int FinancialFlow { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool Reviewed { get; set; }
    public string ReviewedBy { get; set; } = string.Empty;
    /// <summary>
    /// Null while the movement has not been reviewed. HandedInAt below is null in the same way
    /// while it has not been handed in.
    /// </summary>
    public DateTime? ReviewedAt { get; set; }
    public DateTime? HandedInAt { get; set; }
}
