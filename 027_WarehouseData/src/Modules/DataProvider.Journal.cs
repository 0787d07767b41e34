using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// The Journal module: accounts to collect with their payments, tasks with their parts,
/// incidents, price rules, tags, recurring payments, and the wallets money moves through.
/// </summary>
public abstract partial class DataProvider
{
    #region Accounts and payments

    public void AddUpdateJournalAccount(object account) => SaveEntity("jr_accounts", account);
    public T GetJournalAccountById<T>(long id) => GetEntityById<T>("jr_accounts", id);

    /// <summary>The partner's active accounts not yet paid, oldest first.</summary>
    public LazyListModel<T> GetJournalPendingAccounts<T>(long partnerId) => GetEntities<T>("jr_accounts",
        "PartnerID = @partner AND IsActive = 1 AND Status <> 2", "CreatedAt, ID", new DbParam("partner", partnerId));

    /// <summary>An account with payments stays.</summary>
    public DeletePermission CanDeleteJournalAccount(long id) => DeletePermissionByReferences(id, "jr_payments.AccountID");
    public void DeleteJournalAccount(long id) => DeleteEntity("jr_accounts", id);

    public void AddUpdateJournalPayment(object payment) => SaveEntity("jr_payments", payment);
    public LazyListModel<T> GetJournalPayments<T>(long accountId) =>
        GetEntities<T>("jr_payments", "AccountID = @account", "CreatedAt, ID", new DbParam("account", accountId));
    public T GetJournalPaymentById<T>(long id) => GetEntityById<T>("jr_payments", id);
    public void DeleteJournalPayment(long id) => DeleteEntity("jr_payments", id);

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

    public void AddUpdateJournalPriceRule(object rule) => SaveEntity("jr_price_rules", rule);
    public LazyListModel<T> GetAllJournalPriceRules<T>() => GetEntities<T>("jr_price_rules", null, "ID");
    public void DeleteJournalPriceRule(long id) => DeleteEntity("jr_price_rules", id);

    public void AddUpdateJournalRecurringPayment(object payment) => SaveEntity("jr_recurring_payments", payment);
    public LazyListModel<T> GetAllJournalRecurringPayments<T>() => GetEntities<T>("jr_recurring_payments", null, "StartDate, ID");
    public T GetJournalRecurringPaymentById<T>(long id) => GetEntityById<T>("jr_recurring_payments", id);
    public void DeleteJournalRecurringPayment(long id) => DeleteEntity("jr_recurring_payments", id);

    public void AddUpdateJournalSettlementRun(object run) => SaveEntity("jr_settlement_runs", run);

    /// <summary>The entry posted from the source, or 0 when none was.</summary>
    public long GetJournalEntryIdBySource(int sourceType, long sourceId) => ExecuteScalar<long>(
        "SELECT COALESCE(MAX(ID), 0) FROM acc_journal_entries WHERE SourceOperType = @type AND SourceAcct = @id",
        new DbParam("type", sourceType), new DbParam("id", sourceId));

    #endregion

    #region Tasks, parts, incidents and tags

    public void AddUpdateJournalTask(object task) => SaveEntity("jr_tasks", task);
    public LazyListModel<T> GetAllJournalTasks<T>() => GetEntities<T>("jr_tasks", null, "ExecutionDate, ID");
    public T GetJournalTaskById<T>(long id) => GetEntityById<T>("jr_tasks", id);

    /// <summary>How many active tasks assigned to the user are pending or paused.</summary>
    public long GetJournalOpenTaskCountOfUser(long userId) => ExecuteScalar<long>(
        "SELECT COUNT(*) FROM jr_tasks WHERE AssignedUserID = @user AND IsActive = 1 AND Status IN (0, 2)", new DbParam("user", userId));

    /// <summary>A task with parts or accounts stays.</summary>
    public DeletePermission CanDeleteJournalTask(long id) => DeletePermissionByReferences(id, "jr_task_parts.TaskID", "jr_accounts.TaskID");
    public void DeleteJournalTask(long id) => DeleteEntity("jr_tasks", id);

    public void AddUpdateJournalTaskPart(object part) => SaveEntity("jr_task_parts", part);
    public LazyListModel<T> GetJournalTaskParts<T>(long taskId) =>
        GetEntities<T>("jr_task_parts", "TaskID = @task AND IsActive = 1", "ID", new DbParam("task", taskId));
    public void DeleteJournalTaskPart(long id) => DeleteEntity("jr_task_parts", id);

    /// <summary>What the task's active parts cost in base currency.</summary>
    public decimal GetJournalTaskPartsTotal(long taskId) => ExecuteScalar<decimal>(
        "SELECT COALESCE(SUM(TotalCostBase), 0) FROM jr_task_parts WHERE TaskID = @task AND IsActive = 1", new DbParam("task", taskId));

    public void AddUpdateJournalIncident(object incident) => SaveEntity("jr_incidents", incident);
    public LazyListModel<T> GetAllJournalIncidents<T>() => GetEntities<T>("jr_incidents", null, "CreatedAt, ID");
    public T GetJournalIncidentById<T>(long id) => GetEntityById<T>("jr_incidents", id);
    /// <summary>An incident that tasks came from stays.</summary>
    public DeletePermission CanDeleteJournalIncident(long id) => DeletePermissionByReferences(id, "jr_tasks.IncidentID");
    public void DeleteJournalIncident(long id) => DeleteEntity("jr_incidents", id);

    public void AddUpdateJournalTag(object tag) => SaveEntity("jr_tags", tag);
    public LazyListModel<T> GetAllJournalTags<T>() => GetEntities<T>("jr_tags", null, "Name, ID");
    public void DeleteJournalTag(long id) => DeleteEntity("jr_tags", id);

    #endregion

    #region Wallets

    public void AddUpdateJournalWallet(object wallet) => SaveEntity("jr_wallets", wallet);
    public T GetJournalWalletById<T>(long id) => GetEntityById<T>("jr_wallets", id);

    /// <summary>The wallet found by the condition, made first when there is none.</summary>
    private T EnsureJournalWallet<T>(string where, long? userId, long? partnerId)
    {
        var parameters = new[] { new DbParam("user", userId), new DbParam("partner", partnerId) };
        using var transaction = new DbTransaction(this);
        T wallet = GetEntity<T>("jr_wallets", where, parameters);
        if (wallet == null) {
            ExecuteNonQuery("INSERT INTO jr_wallets (UserID, PartnerID) VALUES (@user, @partner)", parameters);
            wallet = GetEntity<T>("jr_wallets", "ID = @id", new DbParam("id", GetLastAutoId()));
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

    public void AddUpdateJournalTransaction(object transaction) => SaveEntity("jr_transactions", transaction);
    public LazyListModel<T> GetJournalTransactions<T>(long walletId) =>
        GetEntities<T>("jr_transactions", "WalletID = @wallet", "CreatedAt, ID", new DbParam("wallet", walletId));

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

    public void AddUpdateJournalWalletTransfer(object transfer) => SaveEntity("jr_wallet_transfers", transfer);
    public T GetJournalWalletTransferById<T>(long id) => GetEntityById<T>("jr_wallet_transfers", id);
    /// <summary>The transfers to the user that wait for an answer, oldest first.</summary>
    public LazyListModel<T> GetPendingJournalWalletTransfers<T>(long toUserId) =>
        GetEntities<T>("jr_wallet_transfers", "ToUserID = @user AND Status = 0", "RequestedAt, ID", new DbParam("user", toUserId));

    #endregion
}
