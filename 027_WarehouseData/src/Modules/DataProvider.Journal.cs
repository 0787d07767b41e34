using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// The Journal module: accounts to collect with their payments, tasks with their parts,
/// incidents, price rules, tags, recurring payments, and the wallets money moves through.
/// </summary>
public abstract partial class DataProvider
{
    private static readonly ModuleRowTable journalAccounts = new("jr_accounts", "Name", "Status", "FinancialFlow", "Total", "ApprovedDebt",
        "ApprovedByUserID=ApprovedByUserId", "TaskID=TaskId", "PartnerID=PartnerId", "CreatedBy", "CreatedAt", "IsActive");
    private static readonly ModuleRowTable journalIncidents = new("jr_incidents", "Name", "Description", "Status", "Priority", "ResolvedAt",
        "Contact", "PartnerID=PartnerId", "CreatedBy", "CreatedAt", "IsActive");
    private static readonly ModuleRowTable journalPayments = new("jr_payments", "AccountID=AccountId", "PaymentTypeID=PaymentTypeId",
        "CurrencyID=CurrencyId", "AmountReal", "AmountBase", "SnapshotRate", "SnapshotCoefficient", "IsApproved", "Note", "UserID=UserId",
        "PartnerID=PartnerId", "CreatedBy", "CreatedAt");
    private static readonly ModuleRowTable journalPriceRules = new("jr_price_rules", "PaymentTypeID=PaymentTypeId", "CurrencyID=CurrencyId",
        "Coefficient", "IsActive");
    private static readonly ModuleRowTable journalRecurringPayments = new("jr_recurring_payments", "Name", "Description", "StartDate",
        "Periodicity", "ManualIntervalDays", "Distribution", "PartnerID=PartnerId", "IsInfinite", "DurationDays", "Amount", "ManualDistribution",
        "CreatedBy", "CreatedAt", "IsActive");
    private static readonly ModuleRowTable journalSettlementRuns = new("jr_settlement_runs", "WalletID=WalletId", "Kind", "StartedAt",
        "FinishedAt", "Status", "Error", "UserID=UserId", "TotalBaseReceived", "TotalBaseApplied", "TotalBaseExcess");
    private static readonly ModuleRowTable journalTags = new("jr_tags", "Name", "ColorHex", "TargetType", "IsActive");
    private static readonly ModuleRowTable journalTasks = new("jr_tasks", "Name", "Description", "Status", "Comments", "ExecutionDate",
        "Contact", "PartnerID=PartnerId", "AssignedUserID=AssignedUserId", "IncidentID=IncidentId", "CreatedBy", "CreatedAt", "IsActive");
    private static readonly ModuleRowTable journalTaskParts = new("jr_task_parts", "TaskID=TaskId", "GoodID=GoodId", "Quantity",
        "ItemBasePrice", "TotalCostBase", "CreatedBy", "CreatedAt", "IsActive");
    private static readonly ModuleRowTable journalTransactions = new("jr_transactions", "WalletID=WalletId", "PaymentID=PaymentId",
        "AmountBase", "Sign", "Note", "AuthorizedByUserID=AuthorizedByUserId", "CreatedBy", "CreatedAt");
    private static readonly ModuleRowTable journalWallets = new("jr_wallets", "UserID=UserId", "PartnerID=PartnerId", "LastZeroBalanceDate");
    private static readonly ModuleRowTable journalWalletTransfers = new("jr_wallet_transfers", "FromUserID=FromUserId", "ToUserID=ToUserId",
        "AmountBase", "AuthorizedByUserID=AuthorizedByUserId", "RequestedBy", "RequestedAt", "Status", "RespondedAt", "Note");

    #region Accounts and payments

    public void AddUpdateJournalAccount(object account) => journalAccounts.Save(this, account);
    public T GetJournalAccountById<T>(long id) => ExecuteObject<T>(journalAccounts.Select("ID = @id"), new DbParam("id", id));

    /// <summary>The partner's active accounts not yet paid, oldest first.</summary>
    public LazyListModel<T> GetJournalPendingAccounts<T>(long partnerId) => LazyList<T>(
        journalAccounts.Select("PartnerID = @partner AND IsActive = 1 AND Status <> 2", "CreatedAt, ID"), new DbParam("partner", partnerId));

    /// <summary>An account with payments stays.</summary>
    public DeletePermission CanDeleteJournalAccount(long id) => RestrictedWhenUsed("SELECT COUNT(*) FROM jr_payments WHERE AccountID = @id", id);
    public void DeleteJournalAccount(long id) => journalAccounts.Delete(this, id);

    public void AddUpdateJournalPayment(object payment) => journalPayments.Save(this, payment);
    public LazyListModel<T> GetJournalPayments<T>(long accountId) =>
        LazyList<T>(journalPayments.Select("AccountID = @account", "CreatedAt, ID"), new DbParam("account", accountId));
    public T GetJournalPaymentById<T>(long id) => ExecuteObject<T>(journalPayments.Select("ID = @id"), new DbParam("id", id));
    public void DeleteJournalPayment(long id) => journalPayments.Delete(this, id);

    /// <summary>What was paid on the account in base currency, of it what was approved, and how many approved payments there are.</summary>
    public void GetJournalAccountPaid(long accountId, out decimal paid, out decimal approvedPaid, out int approvedCount)
    {
        var sums = ExecuteObject<ObjectsContainer<decimal, decimal, int>>(@"SELECT COALESCE(SUM(AmountBase), 0),
            COALESCE(SUM(CASE WHEN IsApproved = 1 THEN AmountBase ELSE 0 END), 0), COALESCE(SUM(CASE WHEN IsApproved = 1 THEN 1 ELSE 0 END), 0)
            FROM jr_payments WHERE AccountID = @account", new DbParam("account", accountId));
        paid = sums?.Value1 ?? 0;
        approvedPaid = sums?.Value2 ?? 0;
        approvedCount = sums?.Value3 ?? 0;
    }

    /// <summary>Whether a payment on one of the partner's accounts waits for approval.</summary>
    public bool HasJournalUnapprovedPayments(long partnerId) => ExecuteScalar<long>(@"SELECT COUNT(*) FROM jr_payments p
        JOIN jr_accounts a ON a.ID = p.AccountID WHERE a.PartnerID = @partner AND p.IsApproved = 0", new DbParam("partner", partnerId)) > 0;

    /// <summary>The coefficient of the active price rule of the payment type and currency, 1 when there is none.</summary>
    public decimal GetJournalPriceRuleCoefficient(long paymentTypeId, long currencyId) => ExecuteScalar<decimal?>(
        "SELECT Coefficient FROM jr_price_rules WHERE PaymentTypeID = @type AND CurrencyID = @currency AND IsActive = 1 ORDER BY ID DESC",
        new DbParam("type", paymentTypeId), new DbParam("currency", currencyId)) ?? 1m;

    public void AddUpdateJournalPriceRule(object rule) => journalPriceRules.Save(this, rule);
    public LazyListModel<T> GetAllJournalPriceRules<T>() => LazyList<T>(journalPriceRules.Select());
    public void DeleteJournalPriceRule(long id) => journalPriceRules.Delete(this, id);

    public void AddUpdateJournalRecurringPayment(object payment) => journalRecurringPayments.Save(this, payment);
    public LazyListModel<T> GetAllJournalRecurringPayments<T>() => LazyList<T>(journalRecurringPayments.Select(orderBy: "StartDate, ID"));
    public T GetJournalRecurringPaymentById<T>(long id) => ExecuteObject<T>(journalRecurringPayments.Select("ID = @id"), new DbParam("id", id));
    public void DeleteJournalRecurringPayment(long id) => journalRecurringPayments.Delete(this, id);

    public void AddUpdateJournalSettlementRun(object run) => journalSettlementRuns.Save(this, run);

    /// <summary>The entry posted from the source, or 0 when none was.</summary>
    public long GetJournalEntryIdBySource(int sourceType, long sourceId) => ExecuteScalar<long>(
        "SELECT COALESCE(MAX(ID), 0) FROM acc_journal_entries WHERE SourceOperType = @type AND SourceAcct = @id",
        new DbParam("type", sourceType), new DbParam("id", sourceId));

    #endregion

    #region Tasks, parts, incidents and tags

    public void AddUpdateJournalTask(object task) => journalTasks.Save(this, task);
    public LazyListModel<T> GetAllJournalTasks<T>() => LazyList<T>(journalTasks.Select(orderBy: "ExecutionDate, ID"));
    public T GetJournalTaskById<T>(long id) => ExecuteObject<T>(journalTasks.Select("ID = @id"), new DbParam("id", id));

    /// <summary>How many active tasks assigned to the user are pending or paused.</summary>
    public long GetJournalOpenTaskCountOfUser(long userId) => ExecuteScalar<long>(
        "SELECT COUNT(*) FROM jr_tasks WHERE AssignedUserID = @user AND IsActive = 1 AND Status IN (0, 2)", new DbParam("user", userId));

    /// <summary>A task with parts or accounts stays.</summary>
    public DeletePermission CanDeleteJournalTask(long id) => RestrictedWhenUsed(
        "SELECT (SELECT COUNT(*) FROM jr_task_parts WHERE TaskID = @id AND IsActive = 1) + (SELECT COUNT(*) FROM jr_accounts WHERE TaskID = @id)", id);
    public void DeleteJournalTask(long id) => journalTasks.Delete(this, id);

    public void AddUpdateJournalTaskPart(object part) => journalTaskParts.Save(this, part);
    public LazyListModel<T> GetJournalTaskParts<T>(long taskId) =>
        LazyList<T>(journalTaskParts.Select("TaskID = @task AND IsActive = 1"), new DbParam("task", taskId));
    public void DeleteJournalTaskPart(long id) => journalTaskParts.Delete(this, id);

    /// <summary>What the task's active parts cost in base currency.</summary>
    public decimal GetJournalTaskPartsTotal(long taskId) => ExecuteScalar<decimal>(
        "SELECT COALESCE(SUM(TotalCostBase), 0) FROM jr_task_parts WHERE TaskID = @task AND IsActive = 1", new DbParam("task", taskId));

    public void AddUpdateJournalIncident(object incident) => journalIncidents.Save(this, incident);
    public LazyListModel<T> GetAllJournalIncidents<T>() => LazyList<T>(journalIncidents.Select(orderBy: "CreatedAt, ID"));
    public T GetJournalIncidentById<T>(long id) => ExecuteObject<T>(journalIncidents.Select("ID = @id"), new DbParam("id", id));
    /// <summary>An incident that tasks came from stays.</summary>
    public DeletePermission CanDeleteJournalIncident(long id) => RestrictedWhenUsed("SELECT COUNT(*) FROM jr_tasks WHERE IncidentID = @id", id);
    public void DeleteJournalIncident(long id) => journalIncidents.Delete(this, id);

    public void AddUpdateJournalTag(object tag) => journalTags.Save(this, tag);
    public LazyListModel<T> GetAllJournalTags<T>() => LazyList<T>(journalTags.Select(orderBy: "Name, ID"));
    public void DeleteJournalTag(long id) => journalTags.Delete(this, id);

    #endregion

    #region Wallets

    public void AddUpdateJournalWallet(object wallet) => journalWallets.Save(this, wallet);
    public T GetJournalWalletById<T>(long id) => ExecuteObject<T>(journalWallets.Select("ID = @id"), new DbParam("id", id));

    /// <summary>The wallet found by the condition, made first when there is none.</summary>
    private T EnsureJournalWallet<T>(string where, long? userId, long? partnerId)
    {
        var parameters = new[] { new DbParam("user", userId), new DbParam("partner", partnerId) };
        using var transaction = new DbTransaction(this);
        T wallet = ExecuteObject<T>(journalWallets.Select(where), parameters);
        if (wallet == null) {
            ExecuteNonQuery("INSERT INTO jr_wallets (UserID, PartnerID) VALUES (@user, @partner)", parameters);
            wallet = ExecuteObject<T>(journalWallets.Select("ID = @id"), new DbParam("id", GetLastAutoId()));
        }
        transaction.Complete();
        return wallet;
    }

    public T EnsureJournalPartnerWallet<T>(long partnerId) => EnsureJournalWallet<T>("PartnerID = @partner", null, partnerId);
    public T EnsureJournalUserWallet<T>(long userId) => EnsureJournalWallet<T>("UserID = @user", userId, null);
    /// <summary>The business's own wallet: the one of no user and no partner.</summary>
    public T EnsureJournalBusinessWallet<T>() => EnsureJournalWallet<T>("UserID IS NULL AND PartnerID IS NULL", null, null);

    /// <summary>The wallet's balance: its transactions' base amounts with their signs.</summary>
    public decimal GetJournalWalletBalance(long walletId) => ExecuteScalar<decimal>(
        "SELECT COALESCE(SUM(AmountBase * Sign), 0) FROM jr_transactions WHERE WalletID = @wallet", new DbParam("wallet", walletId));

    /// <summary>The balance of the user's wallets.</summary>
    public decimal GetJournalUserWalletBalance(long userId) => ExecuteScalar<decimal>(@"SELECT COALESCE(SUM(t.AmountBase * t.Sign), 0)
        FROM jr_transactions t JOIN jr_wallets w ON w.ID = t.WalletID WHERE w.UserID = @user", new DbParam("user", userId));

    public void AddUpdateJournalTransaction(object transaction) => journalTransactions.Save(this, transaction);
    public LazyListModel<T> GetJournalTransactions<T>(long walletId) =>
        LazyList<T>(journalTransactions.Select("WalletID = @wallet", "CreatedAt, ID"), new DbParam("wallet", walletId));

    /// <summary>The payments collected into the wallet and not yet handed over, oldest first: transaction id, base amount.</summary>
    public List<ObjectsContainer<long, decimal>> GetJournalUnhandedCollections(long walletId) =>
        ExecuteList<ObjectsContainer<long, decimal>>(@"SELECT ID, AmountBase FROM jr_transactions
            WHERE WalletID = @wallet AND PaymentID IS NOT NULL AND Sign > 0 AND HandoverRunID IS NULL ORDER BY CreatedAt, ID",
            new DbParam("wallet", walletId));

    /// <summary>Marks the collections as handed over by the settlement run.</summary>
    public void AssignJournalHandover(IEnumerable<long> transactionIds, long runId)
    {
        foreach (long id in transactionIds ?? Enumerable.Empty<long>())
            ExecuteNonQuery("UPDATE jr_transactions SET HandoverRunID = @run WHERE ID = @id", new DbParam("run", runId), new DbParam("id", id));
    }

    public void AddUpdateJournalWalletTransfer(object transfer) => journalWalletTransfers.Save(this, transfer);
    public T GetJournalWalletTransferById<T>(long id) => ExecuteObject<T>(journalWalletTransfers.Select("ID = @id"), new DbParam("id", id));
    /// <summary>The transfers to the user that wait for an answer, oldest first.</summary>
    public LazyListModel<T> GetPendingJournalWalletTransfers<T>(long toUserId) =>
        LazyList<T>(journalWalletTransfers.Select("ToUserID = @user AND Status = 0", "RequestedAt, ID"), new DbParam("user", toUserId));

    #endregion
}
