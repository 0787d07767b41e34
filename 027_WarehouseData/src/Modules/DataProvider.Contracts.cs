using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>Customer and vendor contracts: their lines, schedule, events, amendments and the prices applied from them.</summary>
public abstract partial class DataProvider
{
    public void AddUpdateContract(object contract) => SaveEntity("ct_contracts", contract);

    /// <summary>The contracts of the side, the status (each -1 for any) and the partner (any when not positive).</summary>
    public LazyListModel<T> GetContracts<T>(int side, int status, long partnerId) => GetEntities<T>("ct_contracts",
        "(@side < 0 OR Side = @side) AND (@status < 0 OR Status = @status) AND (@partner <= 0 OR PartnerID = @partner)", "Code, ID",
        new DbParam("side", side), new DbParam("status", status), new DbParam("partner", partnerId));

    public T GetContractById<T>(long id) => GetEntityById<T>("ct_contracts", id);
    public T GetContractByOpportunity<T>(long opportunityId) =>
        GetEntity<T>("ct_contracts", "OpportunityID = @opportunity", new DbParam("opportunity", opportunityId));

    /// <summary>Deletes the contract with its lines, schedule, events, amendments and applications.</summary>
    public void DeleteContract(long id)
    {
        using var transaction = new DbTransaction(this);
        foreach (string table in new[] { "ct_lines", "ct_schedule", "ct_events", "ct_amendments", "ct_applications" })
            ExecuteNonQuery($"DELETE FROM {table} WHERE ContractID = @id", new DbParam("id", id));
        DeleteEntity("ct_contracts", id);
        transaction.Complete();
    }

    public LazyListModel<T> GetContractLines<T>(long contractId) =>
        GetEntities<T>("ct_lines", "ContractID = @id", "Seq, ID", new DbParam("id", contractId));

    /// <summary>Puts the lines in place of the contract's lines.</summary>
    public void ReplaceContractLines(long contractId, IEnumerable<object> lines)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM ct_lines WHERE ContractID = @id", new DbParam("id", contractId));
        foreach (object line in lines)
            InsertEntity("ct_lines", line);
        transaction.Complete();
    }

    public void AddUpdateContractScheduleEntry(object entry) => SaveEntity("ct_schedule", entry);
    public LazyListModel<T> GetContractSchedule<T>(long contractId) =>
        GetEntities<T>("ct_schedule", "ContractID = @id", "DueDate, Seq, ID", new DbParam("id", contractId));
    public T GetContractScheduleEntryById<T>(long id) => GetEntityById<T>("ct_schedule", id);

    /// <summary>
    /// Puts the entries in place of the contract's planned instalments; the ones already
    /// generated or skipped stay, and an entry among them is updated.
    /// </summary>
    public void ReplacePlannedContractSchedule(long contractId, IEnumerable<object> entries)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM ct_schedule WHERE ContractID = @id AND Status = 0", new DbParam("id", contractId));
        foreach (object entry in entries) {
            long id = Convert.ToInt64(entry.GetType().GetProperty("Id").GetValue(entry));
            if (id > 0 && ExecuteScalar<long>("SELECT COUNT(*) FROM ct_schedule WHERE ID = @id", new DbParam("id", id)) > 0)
                SaveEntity("ct_schedule", entry);
            else
                InsertEntity("ct_schedule", entry);
        }
        transaction.Complete();
    }

    /// <summary>The planned instalments of the active contracts due by the end of the day, with their contracts' terms.</summary>
    public List<T> GetDueContractSchedule<T>(DateTime date) => ExecuteList<T>(@"SELECT s.ID AS Id, s.ContractID AS ContractId, s.Seq,
            c.Code AS ContractCode, c.PartnerID AS PartnerId, c.Side, c.Title AS ContractTitle, c.CurrencyID AS CurrencyId, c.LocationID AS LocationId,
            c.GenerateAs, c.BillingMode, s.Kind, s.PeriodStart, s.PeriodEnd, s.DueDate, s.Description, s.Amount
          FROM ct_schedule s JOIN ct_contracts c ON c.ID = s.ContractID
         WHERE s.Status = 0 AND c.Status = 2 AND s.DueDate < @next ORDER BY s.DueDate, s.ContractID, s.Seq",
        new DbParam("next", date.Date.AddDays(1)));

    /// <summary>Appends the event to the contract's history.</summary>
    public void AddContractEvent(object contractEvent) => InsertEntity("ct_events", contractEvent);
    public LazyListModel<T> GetContractEvents<T>(long contractId) =>
        GetEntities<T>("ct_events", "ContractID = @id", "At, ID", new DbParam("id", contractId));

    public void AddUpdateContractAmendment(object amendment) => SaveEntity("ct_amendments", amendment);
    public LazyListModel<T> GetContractAmendments<T>(long contractId) =>
        GetEntities<T>("ct_amendments", "ContractID = @id", "Seq, ID", new DbParam("id", contractId));
    public T GetContractAmendmentById<T>(long id) => GetEntityById<T>("ct_amendments", id);

    public LazyListModel<T> GetContractApplications<T>(long contractId) =>
        GetEntities<T>("ct_applications", "ContractID = @id", "AppliedAt, ID", new DbParam("id", contractId));

    /// <summary>
    /// The tariff lines in force on the day for the partner on the side: active lines of its
    /// active contracts whose dates hold the day, the latest activated first.
    /// </summary>
    public List<T> GetContractTariffs<T>(int side, long partnerId, DateTime date) => ExecuteList<T>(@"SELECT l.ID AS LineId,
            c.ID AS ContractId, c.Code AS ContractCode, l.GoodID AS GoodId, l.Price, l.Discount, l.MinQuantity, c.CurrencyID AS CurrencyId,
            c.ActivatedAt
          FROM ct_lines l JOIN ct_contracts c ON c.ID = l.ContractID
         WHERE c.Side = @side AND c.PartnerID = @partner AND c.Status = 2 AND l.Kind = 1 AND l.IsActive = 1
           AND c.StartDate <= @day AND (c.EndDate IS NULL OR c.EndDate >= @day)
           AND (l.ValidFrom IS NULL OR l.ValidFrom <= @day) AND (l.ValidTo IS NULL OR l.ValidTo >= @day)
         ORDER BY c.ActivatedAt DESC, c.ID DESC, l.Seq",
        new DbParam("side", side), new DbParam("partner", partnerId), new DbParam("day", date.Date));

    /// <summary>Forgets the prices applied from contracts to the operation.</summary>
    public void DeleteContractApplications(int operType, long acct) => ExecuteNonQuery(
        "DELETE FROM ct_applications WHERE OperType = @type AND Acct = @acct", new DbParam("type", operType), new DbParam("acct", acct));

    public void AddContractApplication(object application) => InsertEntity("ct_applications", application);
}
