namespace Warehouse.Data;

/// <summary>One movement of money in a register's cash book, as it is posted to the accounts.</summary>
public class CashbookEntryRow
{
    public long Id { get; set; }
    public DateTime Date { get; set; }
    /// <summary>The amount moved; Sign says which way.</summary>
    public double Amount { get; set; }
    /// <summary>+1 for money received, -1 for money paid out.</summary>
    public int Sign { get; set; }
    /// <summary>The cash book type of the movement; 0 when it has none and only its base type.</summary>
    public long TypeId { get; set; }
    public long BaseType { get; set; }
    public long LocationId { get; set; }
    /// <summary>The other register of a transfer between registers.</summary>
    public long ReferenceLocationId { get; set; }
    public long PartnerId { get; set; }
    public string Description { get; set; }
    /// <summary>Entered by hand, not written by a document of its own.</summary>
    public bool IsManual { get; set; }
    public bool IsTransfer { get; set; }
}

/// <summary>The account a cash book type (or a base type) is posted to, with its expense element and cost centre.</summary>
public class CashbookTypeAccount
{
    public long CashbookTypeId { get; set; }
    public long AccountId { get; set; }
    public long CostCenterId { get; set; }
    public string ElementCode { get; set; } = string.Empty;
}

/// <summary>The account of a location's own cash register.</summary>
public class LocationAccountRow
{
    public long LocationId { get; set; }
    public long AccountId { get; set; }
}

public abstract partial class DataProvider
{
    private const string CashbookEntryColumns = @"ID AS Id, Date, Amount, Sign, TypeID AS TypeId, TurnoverType AS BaseType, ObjectID AS LocationId,
            RefObjectID AS ReferenceLocationId, PartnerID AS PartnerId, Description, CASE WHEN SrcDocID = 0 THEN 1 ELSE 0 END AS IsManual, IsTransfer";

    public CashbookEntryRow GetCashbookEntryRow(long id) => ExecuteObject<CashbookEntryRow>(
        $"SELECT {CashbookEntryColumns} FROM cashbook WHERE ID = @id", new DbParam("id", id));

    /// <summary>The cash book's movements from one moment to another, of one location or, with 0, of all.</summary>
    public List<CashbookEntryRow> GetCashbookEntryRows(DateTime from, DateTime to, long locationId) => ExecuteList<CashbookEntryRow>(
        $"SELECT {CashbookEntryColumns} FROM cashbook WHERE Date >= @from AND Date <= @to AND (@location = 0 OR ObjectID = @location) ORDER BY Date, ID",
        new DbParam("from", from), new DbParam("to", to), new DbParam("location", locationId));

    public List<CashbookTypeAccount> GetCashbookTypeAccounts() => ExecuteList<CashbookTypeAccount>(
        "SELECT CashbookTypeID AS CashbookTypeId, AccountID AS AccountId, CostCenterID AS CostCenterId, ElementCode FROM acc_cashbook_type_accounts ORDER BY ID");

    public List<LocationAccountRow> GetLocationAccounts() => ExecuteList<LocationAccountRow>(
        "SELECT LocationID AS LocationId, AccountID AS AccountId FROM acc_location_accounts ORDER BY ID");

    /// <summary>The source rows of the journal entries posted from the operation type within the dates.</summary>
    public List<long> GetJournalSourceAcctsInRange(int operType, DateTime from, DateTime to) => ExecuteList<long>(
        "SELECT DISTINCT SourceAcct FROM acc_journal_entries WHERE SourceOperType = @type AND Date >= @from AND Date <= @to",
        new DbParam("type", operType), new DbParam("from", from), new DbParam("to", to));
}
