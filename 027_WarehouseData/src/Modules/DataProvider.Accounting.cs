using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>Which account a partner group's postings go to instead of another.</summary>
public class PartnerClassAccountRow
{
    public long GroupId { get; set; }
    public long FromAccountId { get; set; }
    public long ToAccountId { get; set; }
}

/// <summary>Which account a currency's postings go to instead of another.</summary>
public class CurrencyAccountRow
{
    public long CurrencyId { get; set; }
    public long FromAccountId { get; set; }
    public long ToAccountId { get; set; }
}

/// <summary>The account a payment type's money is posted to.</summary>
public class PaymentTypeAccountRow
{
    public long PaymentTypeId { get; set; }
    public long AccountId { get; set; }
}

/// <summary>A cost account's lines of one element and cost centre, summed.</summary>
public class ExpenseLineSum
{
    public string AccountCode { get; set; } = string.Empty;
    public string ElementCode { get; set; } = string.Empty;
    public string CostCenterName { get; set; } = string.Empty;
    public double Debit { get; set; }
    public double Credit { get; set; }
}

/// <summary>What is still open of one partner's document on a control account, with the terms it is due by.</summary>
public class OpenItemRow
{
    public long PartnerId { get; set; }
    public string PartnerName { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;
    public long Document { get; set; }
    public DateTime DocumentDate { get; set; }
    /// <summary>The document's own due date; documents keep none.</summary>
    public DateTime? DocumentDueDate { get; set; }
    public string AccountCode { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public double Outstanding { get; set; }
    public string ContractCode { get; set; } = string.Empty;
    public int? ContractPaymentDays { get; set; }
    /// <summary>The partner's own payment days; partners keep none.</summary>
    public int? PartnerPaymentDays { get; set; }
}

/// <summary>
/// The general ledger: the chart of accounts, the periods, the posting rules, the journal's
/// entries and lines with the reports read from them, budgets, bank accounts and statements.
/// Amounts of an account are summed as debit minus credit unless a member says otherwise.
/// </summary>
public abstract partial class DataProvider
{
    #region Chart of accounts and periods

    public void AddUpdateAccount(object account) => SaveEntity("acc_accounts", account);
    public LazyListModel<T> GetAllAccounts<T>() => GetEntities<T>("acc_accounts", null, "Code, ID");
    public T GetAccountById<T>(long id) => GetEntityById<T>("acc_accounts", id);
    public T GetAccountByCode<T>(string code) => GetEntity<T>("acc_accounts", "Code = @code", new DbParam("code", code));
    /// <summary>An account with journal lines, sub-accounts or posting rules stays.</summary>
    public DeletePermission CanDeleteAccount(long id) => DeletePermissionByReferences(id, "acc_journal_lines.AccountID", "acc_accounts.ParentID",
        "acc_posting_rules.AccountID");
    public void DeleteAccount(long id) => DeleteEntity("acc_accounts", id);

    public void AddUpdateAccountingPeriod(object period) => SaveEntity("acc_periods", period);
    public LazyListModel<T> GetAllAccountingPeriods<T>() => GetEntities<T>("acc_periods", null, "DateFrom, ID");
    public T GetAccountingPeriodById<T>(long id) => GetEntityById<T>("acc_periods", id);
    /// <summary>A period that journal entries post into stays.</summary>
    public DeletePermission CanDeleteAccountingPeriod(long id) =>
        DeletePermissionByReferences(id, "acc_journal_entries.PeriodID");
    public void DeleteAccountingPeriod(long id) => DeleteEntity("acc_periods", id);

    /// <summary>The id and the status of the period the day falls in, or null when none holds it.</summary>
    public ObjectsContainer<long, int> GetPeriodForDate(DateTime date) => ExecuteObject<ObjectsContainer<long, int>>(
        "SELECT ID, Status FROM acc_periods WHERE DateFrom <= @day AND DateTo >= @day ORDER BY DateFrom DESC, ID", new DbParam("day", date.Date));

    #endregion

    #region Posting rules and runs

    public void AddUpdatePostingRule(object rule) => SaveEntity("acc_posting_rules", rule);
    public LazyListModel<T> GetAllPostingRules<T>() => GetEntities<T>("acc_posting_rules", null, "OperType, Priority, ID");
    /// <summary>The active rules of the document type, by priority.</summary>
    public List<T> GetPostingRulesByOperType<T>(int operType) =>
        GetEntities<T>("acc_posting_rules", "OperType = @type AND IsActive = 1", "Priority, ID", new DbParam("type", operType)).ToList();
    public void DeletePostingRule(long id) => DeleteEntity("acc_posting_rules", id);

    /// <summary>Records a posting run as started and returns its id.</summary>
    public long CreatePostingRun(DateTime startedAt, DateTime dateFrom, DateTime dateTo, string operTypes, long userId)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"INSERT INTO acc_posting_runs (StartedAt, DateFrom, DateTo, OperTypes, UserID, Status)
            VALUES (@startedAt, @from, @to, @types, @userId, 0)", new DbParam("startedAt", startedAt), new DbParam("from", dateFrom),
            new DbParam("to", dateTo), new DbParam("types", operTypes ?? string.Empty), new DbParam("userId", userId));
        long id = GetLastAutoId();
        transaction.Complete();
        return id;
    }

    /// <summary>Closes a run with its counts, its status (1 done, 2 failed) and the error it failed with.</summary>
    public void CompletePostingRun(long runId, DateTime finishedAt, int created, int updated, int reversed, int status, string error) =>
        ExecuteNonQuery(@"UPDATE acc_posting_runs SET FinishedAt = @finishedAt, Created = @created, Updated = @updated, Reversed = @reversed,
            Status = @status, Error = @error WHERE ID = @id", new DbParam("id", runId), new DbParam("finishedAt", finishedAt),
            new DbParam("created", created), new DbParam("updated", updated), new DbParam("reversed", reversed), new DbParam("status", status),
            new DbParam("error", error));

    #endregion

    #region Journal entries and lines

    /// <summary>The number the next entry of the date's year takes.</summary>
    public int GetNextJournalEntryNumber(DateTime date) => ExecuteScalar<int>(
        "SELECT COALESCE(MAX(Number), 0) + 1 FROM acc_journal_entries WHERE Date >= @from AND Date < @to",
        new DbParam("from", new DateTime(date.Year, 1, 1)), new DbParam("to", new DateTime(date.Year + 1, 1, 1)));

    /// <summary>
    /// Writes an entry's header and returns its id. The source is the type and the id of what the
    /// entry was posted from; <paramref name="referenceType"/> holds the source's fingerprint, and
    /// <paramref name="exchangeRateId"/> the posting run that wrote it, when there is one.
    /// </summary>
    public long InsertJournalEntry(int entryNumber, DateTime entryDate, long? periodId, string description, int operTypeId, long referenceId,
        string referenceType, long? exchangeRateId, long createdBy)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"INSERT INTO acc_journal_entries (Number, Date, PeriodID, Description, SourceOperType, SourceAcct, SourceHash, PostingRunID,
            CreatedBy, CreatedAt) VALUES (@number, @date, @periodId, @description, @operType, @referenceId, @hash, @runId, @createdBy, @now)",
            new DbParam("number", entryNumber), new DbParam("date", entryDate), new DbParam("periodId", periodId),
            new DbParam("description", description ?? string.Empty), new DbParam("operType", operTypeId), new DbParam("referenceId", referenceId),
            new DbParam("hash", referenceType ?? string.Empty), new DbParam("runId", exchangeRateId ?? 0), new DbParam("createdBy", createdBy),
            new DbParam("now", DateTime.Now));
        long id = GetLastAutoId();
        transaction.Complete();
        return id;
    }

    /// <summary>
    /// Writes one line of an entry; the storage point is the company the line is booked for, and a
    /// line in a foreign currency carries the currency, its rate and the amount in it.
    /// </summary>
    public void InsertJournalLine(long entryId, int lineOrder, long accountId, double debit, double credit, long businesspartnerId, long itemId,
        long storagePointId, long batchId, string memo, long currencyId = 0, double exchangeRate = 0, double amountCurrency = 0,
        string elementCode = "", long costCenterId = 0) =>
        ExecuteNonQuery(@"INSERT INTO acc_journal_lines (EntryID, LineNo, AccountID, Debit, Credit, PartnerID, ItemID, StoragePointID, BatchID, Note,
            CurrencyID, AmountCurrency, CurrencyRate, ElementCode, CostCenterID) VALUES (@entryId, @lineNo, @accountId, @debit, @credit, @partnerId,
            @itemId, @storagePointId, @batchId, @note, @currencyId, @amountCurrency, @rate, @element, @costCenter)",
            new DbParam("entryId", entryId), new DbParam("lineNo", lineOrder), new DbParam("accountId", accountId), new DbParam("debit", debit),
            new DbParam("credit", credit), new DbParam("partnerId", businesspartnerId), new DbParam("itemId", itemId),
            new DbParam("storagePointId", storagePointId), new DbParam("batchId", batchId), new DbParam("note", memo ?? string.Empty),
            new DbParam("currencyId", currencyId), new DbParam("amountCurrency", amountCurrency), new DbParam("rate", exchangeRate),
            new DbParam("element", elementCode ?? string.Empty), new DbParam("costCenter", costCenterId));

    /// <summary>The entry's id, date, number, source type and source id, or null when it is gone.</summary>
    public ObjectsContainer<long, DateTime, int, int, long> GetJournalEntry(long entryId) =>
        ExecuteObject<ObjectsContainer<long, DateTime, int, int, long>>(
            "SELECT ID, Date, Number, SourceOperType, SourceAcct FROM acc_journal_entries WHERE ID = @id", new DbParam("id", entryId));

    /// <summary>The entry's lines in order: account, debit, credit, note, analytical element and cost center.</summary>
    public List<ObjectsContainer<long, double, double, string, string, long>> GetJournalLines(long entryId) =>
        ExecuteList<ObjectsContainer<long, double, double, string, string, long>>(
            "SELECT AccountID, Debit, Credit, Note, ElementCode, CostCenterID FROM acc_journal_lines WHERE EntryID = @id ORDER BY LineNo, ID", new DbParam("id", entryId));

    /// <summary>The number of the manual entry that reverses the entry, or 0 when none does.</summary>
    public int GetManualReversalNumber(long entryId) => ExecuteScalar<int>(
        "SELECT COALESCE(MAX(Number), 0) FROM acc_journal_entries WHERE SourceOperType = @manual AND SourceAcct = @id",
        new DbParam("manual", PostingSourceTypes.Manual), new DbParam("id", entryId));

    /// <summary>The entries posted from documents of the type dated within the dates: source id, entry id and the source's fingerprint.</summary>
    public List<ObjectsContainer<long, long, string>> GetPostedDocumentEntries(int operType, DateTime dateFrom, DateTime dateTo) =>
        ExecuteList<ObjectsContainer<long, long, string>>(@"SELECT SourceAcct, ID, SourceHash FROM acc_journal_entries
            WHERE SourceOperType = @type AND Date >= @from AND Date <= @to ORDER BY ID",
            new DbParam("type", operType), new DbParam("from", dateFrom), new DbParam("to", dateTo));

    public void DeleteJournalEntry(long entryId)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM acc_journal_lines WHERE EntryID = @id", new DbParam("id", entryId));
        ExecuteNonQuery("DELETE FROM acc_journal_entries WHERE ID = @id", new DbParam("id", entryId));
        transaction.Complete();
    }

    /// <summary>Deletes the entries posted from the source, with their lines.</summary>
    public void DeleteJournalEntriesBySource(int operType, long referenceId)
    {
        var parameters = new[] { new DbParam("type", operType), new DbParam("id", referenceId) };
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"DELETE FROM acc_journal_lines WHERE EntryID IN
            (SELECT ID FROM acc_journal_entries WHERE SourceOperType = @type AND SourceAcct = @id)", parameters);
        ExecuteNonQuery("DELETE FROM acc_journal_entries WHERE SourceOperType = @type AND SourceAcct = @id", parameters);
        transaction.Complete();
    }

    #endregion

    #region Balances and reports

    private const string LinesOfAccount = "FROM acc_journal_lines l JOIN acc_journal_entries e ON e.ID = l.EntryID";

    /// <summary>The account's debit minus credit before the day; <paramref name="partnerId"/> narrows it to one partner when positive.</summary>
    public double GetAccountBalanceBefore(long accountId, DateTime date, long partnerId) => ExecuteScalar<double>(
        $"SELECT COALESCE(SUM(l.Debit - l.Credit), 0) {LinesOfAccount} WHERE l.AccountID = @account AND e.Date < @date AND (@partner <= 0 OR l.PartnerID = @partner)",
        new DbParam("account", accountId), new DbParam("date", date), new DbParam("partner", partnerId));

    /// <summary>
    /// Each account with movements: id, code, name, the net of the dates and the net from
    /// <paramref name="balanceFrom"/> to the end of the dates.
    /// </summary>
    public List<ObjectsContainer<long, string, string, double, double>> GetTrialBalance(DateTime dateFrom, DateTime dateTo, DateTime balanceFrom) =>
        ExecuteList<ObjectsContainer<long, string, string, double, double>>($@"SELECT a.ID, a.Code, a.Name,
            COALESCE(SUM(CASE WHEN e.Date >= @from THEN l.Debit - l.Credit ELSE 0 END), 0),
            COALESCE(SUM(l.Debit - l.Credit), 0)
            {LinesOfAccount} JOIN acc_accounts a ON a.ID = l.AccountID
            WHERE e.Date >= @balanceFrom AND e.Date <= @to GROUP BY a.ID, a.Code, a.Name ORDER BY a.Code",
            new DbParam("from", dateFrom), new DbParam("to", dateTo), new DbParam("balanceFrom", balanceFrom));

    /// <summary>
    /// Each income and expense account: id, code, name, type, and credit minus debit of the dates
    /// and from <paramref name="accumulatedFrom"/> to the end of the dates.
    /// </summary>
    public List<ObjectsContainer<long, string, string, int, double, double>> GetIncomeStatement(DateTime dateFrom, DateTime dateTo, DateTime accumulatedFrom) =>
        ExecuteList<ObjectsContainer<long, string, string, int, double, double>>($@"SELECT a.ID, a.Code, a.Name, a.AccountType,
            COALESCE(SUM(CASE WHEN e.Date >= @from THEN l.Credit - l.Debit ELSE 0 END), 0),
            COALESCE(SUM(l.Credit - l.Debit), 0)
            {LinesOfAccount} JOIN acc_accounts a ON a.ID = l.AccountID
            WHERE a.AccountType IN (4, 5) AND e.Date >= @accumulatedFrom AND e.Date <= @to
            GROUP BY a.ID, a.Code, a.Name, a.AccountType ORDER BY a.Code",
            new DbParam("from", dateFrom), new DbParam("to", dateTo), new DbParam("accumulatedFrom", accumulatedFrom));

    /// <summary>Each income and expense account's credit minus debit within the dates, where it is not zero: id, code, amount.</summary>
    public List<ObjectsContainer<long, string, double>> GetResultAccountBalances(DateTime dateFrom, DateTime dateTo) =>
        ExecuteList<ObjectsContainer<long, string, double>>($@"SELECT a.ID, a.Code, SUM(l.Credit - l.Debit)
            {LinesOfAccount} JOIN acc_accounts a ON a.ID = l.AccountID
            WHERE a.AccountType IN (4, 5) AND e.Date >= @from AND e.Date <= @to
            GROUP BY a.ID, a.Code HAVING SUM(l.Credit - l.Debit) <> 0 ORDER BY a.Code",
            new DbParam("from", dateFrom), new DbParam("to", dateTo)).FindAll(row => Math.Abs(row.Value3) >= 0.005);

    /// <summary>Each account's code, type, net before the dates and net to their end.</summary>
    public List<ObjectsContainer<string, int, double, double>> GetBalanceSheetBalances(DateTime dateFrom, DateTime dateTo) =>
        ExecuteList<ObjectsContainer<string, int, double, double>>($@"SELECT a.Code, a.AccountType,
            COALESCE(SUM(CASE WHEN e.Date < @from THEN l.Debit - l.Credit ELSE 0 END), 0),
            COALESCE(SUM(l.Debit - l.Credit), 0)
            {LinesOfAccount} JOIN acc_accounts a ON a.ID = l.AccountID
            WHERE e.Date <= @to GROUP BY a.Code, a.AccountType ORDER BY a.Code",
            new DbParam("from", dateFrom), new DbParam("to", dateTo));

    /// <summary>Each account's opening: its debit minus credit before the day, by partner when asked.</summary>
    public List<AccountOpeningRow> GetAccountOpeningsBefore(DateTime date, bool byPartner) =>
        ExecuteList<AccountOpeningRow>($@"SELECT a.ID AS AccountId, a.Code AS AccountCode, a.Name AS AccountName, a.AccountType, a.Nature AS AccountNature,
            {(byPartner ? "l.PartnerID" : "0")} AS PartnerId, {(byPartner ? "COALESCE(MAX(p.Company), '')" : "''")} AS Partner,
            SUM(l.Debit - l.Credit) AS DebitMinusCredit
            {LinesOfAccount} JOIN acc_accounts a ON a.ID = l.AccountID LEFT JOIN partners p ON p.ID = l.PartnerID
            WHERE e.Date < @date GROUP BY a.ID, a.Code, a.Name, a.AccountType, a.Nature{(byPartner ? ", l.PartnerID" : string.Empty)}
            ORDER BY a.Code", new DbParam("date", date));

    /// <summary>The lines on the account within the dates: line id, date, debit minus credit and the entry's description.</summary>
    public List<ObjectsContainer<long, DateTime, double, string>> GetBankBookMovements(long accountId, DateTime dateFrom, DateTime dateTo) =>
        ExecuteList<ObjectsContainer<long, DateTime, double, string>>($@"SELECT l.ID, e.Date, l.Debit - l.Credit, e.Description
            {LinesOfAccount} WHERE l.AccountID = @account AND e.Date >= @from AND e.Date <= @to ORDER BY e.Date, l.ID",
            new DbParam("account", accountId), new DbParam("from", dateFrom), new DbParam("to", dateTo));

    #endregion

    #region Budgets

    public void AddUpdateBudget(object budget) => SaveEntity("acc_budgets", budget);
    public LazyListModel<T> GetAllBudgets<T>() => GetEntities<T>("acc_budgets", null, "Year, Name, ID");

    public void DeleteBudget(long id)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM acc_budget_lines WHERE BudgetID = @id", new DbParam("id", id));
        DeleteEntity("acc_budgets", id);
        transaction.Complete();
    }

    public LazyListModel<T> GetBudgetLines<T>(long budgetId) =>
        GetEntities<T>("acc_budget_lines", "BudgetID = @id", "AccountID, Month, ID", new DbParam("id", budgetId));

    /// <summary>Puts the lines in place of the budget's lines.</summary>
    public void ReplaceBudgetLines<T>(long budgetId, IEnumerable<T> lines)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM acc_budget_lines WHERE BudgetID = @id", new DbParam("id", budgetId));
        foreach (T line in lines) {
            typeof(T).GetProperty("BudgetId")?.SetValue(line, budgetId);
            InsertEntity("acc_budget_lines", line);
        }
        transaction.Complete();
    }

    private List<ObjectsContainer<string, int, double>> BudgetByAccount(int year, int lastMonth) =>
        ExecuteList<ObjectsContainer<string, int, double>>(@"SELECT a.Code, a.AccountType, SUM(bl.Amount)
            FROM acc_budget_lines bl JOIN acc_budgets b ON b.ID = bl.BudgetID JOIN acc_accounts a ON a.ID = bl.AccountID
            WHERE b.Year = @year AND b.IsActive = 1 AND bl.Month <= @month GROUP BY a.Code, a.AccountType ORDER BY a.Code",
            new DbParam("year", year), new DbParam("month", lastMonth));

    /// <summary>The active budgets of the year, summed by account: code, account type, amount.</summary>
    public List<ObjectsContainer<string, int, double>> GetAnnualBudgetByAccount(int year) => BudgetByAccount(year, 12);

    /// <summary>The same, for the months of the year up to and with the month.</summary>
    public List<ObjectsContainer<string, int, double>> GetBudgetByAccountThroughMonth(int year, int month) => BudgetByAccount(year, month);

    #endregion

    #region Bank accounts and statements

    public void AddUpdateBankAccount(object account) => SaveEntity("acc_bank_accounts", account);
    public LazyListModel<T> GetAllBankAccounts<T>() => GetEntities<T>("acc_bank_accounts", null, "Name, ID");
    public DeletePermission CanDeleteBankAccount(long id) =>
        DeletePermissionByReferences(id, "acc_bank_statements.BankAccountID");
    public void DeleteBankAccount(long id) => DeleteEntity("acc_bank_accounts", id);

    /// <summary>The statements of the bank account, or of every account when it is negative, latest first.</summary>
    public LazyListModel<T> GetBankStatements<T>(long bankAccountId) => GetEntities<T>("acc_bank_statements",
        "@account < 0 OR BankAccountID = @account", "DateTo DESC, ID DESC", new DbParam("account", bankAccountId));

    public void AddBankStatement(object statement) => SaveEntity("acc_bank_statements", statement);

    public void SetBankStatementStatus(long id, int status) =>
        ExecuteNonQuery("UPDATE acc_bank_statements SET StatusValue = @status WHERE ID = @id", new DbParam("id", id), new DbParam("status", status));

    public void DeleteBankStatement(long id)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM acc_statement_lines WHERE StatementID = @id", new DbParam("id", id));
        DeleteEntity("acc_bank_statements", id);
        transaction.Complete();
    }

    public LazyListModel<T> GetStatementLines<T>(long statementId) =>
        GetEntities<T>("acc_statement_lines", "StatementID = @id", "Date, ID", new DbParam("id", statementId));

    /// <summary>Puts the lines in place of the statement's lines, each as a new row.</summary>
    public void ReplaceStatementLines(long statementId, IEnumerable<object> lines)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM acc_statement_lines WHERE StatementID = @id", new DbParam("id", statementId));
        foreach (object line in lines)
            InsertEntity("acc_statement_lines", line);
        transaction.Complete();
    }

    public void SetStatementLineMatch(long lineId, long? journalLineId) =>
        ExecuteNonQuery("UPDATE acc_statement_lines SET MatchedJournalLineID = @match WHERE ID = @id",
            new DbParam("id", lineId), new DbParam("match", journalLineId));

    #endregion

    #region Documents to post

    /// <summary>
    /// The money paid (Mode 1) in and out (by Sign), one row per payment account, turnover type, payment type
    /// and location as the flags ask; with no flag, one row of all.
    /// </summary>
    public List<T> GetPaymentAccountSummary<T>(bool perPaymentAccount, bool perTurnoverType, bool perPaymentType, bool perLocation)
    {
        var groups = new List<string>();
        string Column(bool per, string expression, string alias)
        {
            if (per)
                groups.Add(expression);
            return (per ? expression : alias == "PaymentAccountId" ? "0" : "''") + " AS " + alias;
        }
        string columns = string.Join(", ", Column(perPaymentAccount, "p.PaymentAccountID", "PaymentAccountId"),
            Column(perPaymentAccount, "COALESCE(a.Name, '')", "PaymentAccountName"), Column(perTurnoverType, "COALESCE(c.Name, '')", "TurnoverTypeName"),
            Column(perPaymentType, "COALESCE(t.Name, '')", "PaymentTypeName"), Column(perLocation, "COALESCE(o.Name, '')", "LocationName"));
        return ExecuteList<T>($@"SELECT {columns}, SUM(CASE WHEN p.Sign >= 0 THEN p.Qtty ELSE 0 END) AS Income,
                SUM(CASE WHEN p.Sign < 0 THEN p.Qtty ELSE 0 END) AS Expense
            FROM payments p LEFT JOIN paymentaccounts a ON a.ID = p.PaymentAccountID LEFT JOIN cashbooktypes c ON c.ID = p.TurnoverTypeID
                LEFT JOIN paymenttypes t ON t.ID = p.Type LEFT JOIN objects o ON o.ID = p.ObjectID
            WHERE p.Mode = @paid{(groups.Count > 0 ? " GROUP BY " + string.Join(", ", groups) : "")}", new DbParam("paid", 1));
    }

    /// <summary>
    /// The cash book's payments (money paid, Mode 1) under the query, with their number and date
    /// (an advance's own, an operation's payment's its operation's), partner and location names and
    /// description under the names the cash book's filters give them (this schema's partners keep no position).
    /// </summary>
    public LazyListModel<T> GetAllPayments<T>(DataQuery query) => ExecuteDataQuery<T>(query, CashBookPaymentsSelect, new DbParam("paid", 1));

    /// <summary>The money paid in less that paid out, of the payments under the query but its document date filter, dated before the date.</summary>
    public double GetPaymentBalanceBeforeDate(DateTime date, DataQuery query)
    {
        var values = new List<DbParam> { new DbParam("paid", 1), new DbParam("before", date.Date) };
        var others = new DataQuery(query.Filters.Where(f => !f.FilteredFields.Any(field => field.StrongField == DataField.DocumentDate)).ToArray());
        return ExecuteScalar<double>($@"SELECT COALESCE(SUM(CASE WHEN Sign < 0 THEN -Quantity ELSE Quantity END), 0)
            FROM ({GetDataQueryStatement(others, CashBookPaymentsSelect, values)}) balance WHERE DocumentDate < @before", values.ToArray());
    }

    private const string CashBookPaymentsSelect = @"SELECT p.ID AS Id, p.Acct AS OperationId, p.OperType AS OperationType, p.PartnerID AS PartnerId,
            p.ObjectID AS LocationId, p.Qtty AS Quantity, p.Mode, p.Sign, p.Date, p.UserID AS UserId, p.Type AS TypeId, p.Description,
            p.PaymentAccountID AS PaymentAccountId, p.TurnoverTypeID AS TurnoverTypeId, p.Acct AS DocumentNumberLocal, p.Date AS DocumentDate,
            p.ID AS PaymentNumber, p.Date AS PaymentDate, COALESCE(pa.Company, '') AS PartnerName, '' AS PartnerPosition,
            COALESCE(o.Name, '') AS LocationName, p.Description AS DocumentRemarks, p.Type AS PaymentTypeId
        FROM payments p LEFT JOIN partners pa ON pa.ID = p.PartnerID LEFT JOIN objects o ON o.ID = p.ObjectID WHERE p.Mode = @paid";

    /// <summary>The money paid (Mode 1) of a payment type into the account less what was paid out of it.</summary>
    public double GetPaymentAccountBalance(long paymentAccountId, long paymentTypeId) =>
        ExecuteScalar<double>(@"SELECT COALESCE(SUM(CASE WHEN Sign < 0 THEN -Qtty ELSE Qtty END), 0) FROM payments
            WHERE Mode = 1 AND PaymentAccountID = @account AND Type = @type", new DbParam("account", paymentAccountId), new DbParam("type", paymentTypeId));

    /// <summary>The descriptions given to payments, the last used first.</summary>
    public string[] GetRecentPaymentDescriptions() =>
        ExecuteList<string>(@"SELECT Description FROM payments WHERE Description IS NOT NULL AND Description <> ''
            GROUP BY Description ORDER BY MAX(ID) DESC LIMIT 20").ToArray();

    /// <summary>A payment as a tender: the method of its payment type, the type and the amount.</summary>
    private const string TenderSelect = @"SELECT COALESCE(t.PaymentMethod, 0) AS PaymentMethod, p.Type AS PaymentTypeId, p.Qtty AS Amount
        FROM payments p LEFT JOIN paymenttypes t ON t.ID = p.Type";

    /// <summary>Whether a posting source type is money settled against documents rather than a document of stock.</summary>
    private static int SettledOperType(int operType) =>
        operType == PostingSourceTypes.SaleSettlement ? (int) OperationType.Sale :
        operType == PostingSourceTypes.PurchaseSettlement ? (int) OperationType.Purchase : 0;

    /// <summary>
    /// The documents of the type dated within the dates, with their totals and the tenders they
    /// were paid with. A stock document is valued at its purchase prices when it is a purchase
    /// and at its sale prices otherwise, the prices holding the VAT when
    /// <paramref name="vatIncluded"/>. A receipt for a sale (9002) or a payment for a purchase
    /// (9001) is one payment, posted whole in its payment type.
    /// </summary>
    public List<PostableDocument> GetPostableDocuments(int operType, DateTime dateFrom, DateTime dateTo, bool vatIncluded)
    {
        var parameters = new[] { new DbParam("type", operType), new DbParam("from", dateFrom), new DbParam("to", dateTo),
            new DbParam("settled", SettledOperType(operType)) };
        List<PostableDocument> documents;
        if (SettledOperType(operType) != 0) {
            documents = ExecuteList<PostableDocument>(@"SELECT ID AS Acct, PartnerID AS PartnerId, ObjectID AS LocationId, Date, Qtty AS Gross,
                Qtty AS Net, 1 AS LineCount FROM payments WHERE OperType = @settled AND Date >= @from AND Date <= @to ORDER BY Date, ID", parameters);
            foreach (PostableDocument document in documents)
                document.Tenders.AddRange(ExecuteList<TenderShare>(TenderSelect + " WHERE p.ID = @id", new DbParam("id", document.Acct)));
            return documents;
        }

        string price = operType == (int) OperationType.Purchase ? "PriceIn" : "PriceOut";
        string vat = operType == (int) OperationType.Purchase ? "VATIn" : "VATOut";
        string gross = vatIncluded ? $"SUM(Qtty * {price})" : $"SUM(Qtty * ({price} + {vat}))";
        string net = vatIncluded ? $"SUM(Qtty * ({price} - {vat}))" : $"SUM(Qtty * {price})";
        documents = ExecuteList<PostableDocument>($@"SELECT Acct, MAX(PartnerID) AS PartnerId, MAX(ObjectID) AS LocationId, MIN(Date) AS Date,
            {gross} AS Gross, {net} AS Net, SUM(Qtty * {vat}) AS Vat, SUM(Qtty * PriceIn) AS Cost, COUNT(*) AS LineCount,
            SUM(CASE WHEN PriceIn = 0 AND {price} = 0 THEN 1 ELSE 0 END) AS LinesWithoutCost
            FROM operations WHERE OperType = @type AND Date >= @from AND Date <= @to GROUP BY Acct ORDER BY Acct", parameters);
        foreach (PostableDocument document in documents)
            document.Tenders.AddRange(ExecuteList<TenderShare>(TenderSelect + " WHERE p.OperType = @type AND p.Acct = @acct AND p.Qtty <> 0 ORDER BY p.ID",
                new DbParam("type", operType), new DbParam("acct", document.Acct)));
        return documents;
    }

    /// <summary>The rows behind the documents of <see cref="GetPostableDocuments"/>: document, row id.</summary>
    public List<ObjectsContainer<long, long>> GetPostableSourceIds(int operType, DateTime dateFrom, DateTime dateTo) =>
        ExecuteList<ObjectsContainer<long, long>>(SettledOperType(operType) != 0
                ? "SELECT ID, ID FROM payments WHERE OperType = @settled AND Date >= @from AND Date <= @to ORDER BY ID"
                : "SELECT Acct, ID FROM operations WHERE OperType = @type AND Date >= @from AND Date <= @to ORDER BY Acct, ID",
            new DbParam("type", operType), new DbParam("from", dateFrom), new DbParam("to", dateTo), new DbParam("settled", SettledOperType(operType)));

    /// <summary>
    /// What each account holds in each foreign currency up to the moment: account, currency, the
    /// amount in the currency (debit lines adding, credit lines taking away) and its book value.
    /// </summary>
    public List<ObjectsContainer<long, long, double, double>> GetCurrencyHoldings(DateTime asOf) =>
        ExecuteList<ObjectsContainer<long, long, double, double>>($@"SELECT l.AccountID, l.CurrencyID,
            SUM(CASE WHEN l.Debit > 0 THEN l.AmountCurrency ELSE -l.AmountCurrency END), SUM(l.Debit - l.Credit)
            {LinesOfAccount} WHERE l.CurrencyID > 0 AND e.Date <= @asOf GROUP BY l.AccountID, l.CurrencyID ORDER BY l.AccountID, l.CurrencyID",
            new DbParam("asOf", asOf));

    #endregion

    #region Cost and open items

    /// <summary>
    /// The lines on the cost accounts dated within the dates, summed by account, element and cost
    /// centre. An account is a cost account when the number its code starts with falls in one of
    /// the ranges.
    /// </summary>
    public List<ExpenseLineSum> GetExpenseLineSums(DateTime dateFrom, DateTime dateTo, (int From, int To)[] accountRanges) =>
        ExecuteList<ExpenseLineSum>($@"SELECT a.Code AS AccountCode, l.ElementCode, COALESCE(MAX(c.Name), '') AS CostCenterName,
            SUM(l.Debit) AS Debit, SUM(l.Credit) AS Credit
            {LinesOfAccount} JOIN acc_accounts a ON a.ID = l.AccountID LEFT JOIN acc_cost_centers c ON c.ID = l.CostCenterID
            WHERE e.Date >= @from AND e.Date <= @to GROUP BY a.Code, l.ElementCode, l.CostCenterID ORDER BY a.Code, l.ElementCode",
            new DbParam("from", dateFrom), new DbParam("to", dateTo))
            .FindAll(row => {
                string digits = new string((row.AccountCode ?? string.Empty).TrimStart().TakeWhile(char.IsDigit).Take(3).ToArray());
                return int.TryParse(digits, out int number) && (accountRanges ?? new (int, int)[0]).Any(r => number >= r.From && number <= r.To);
            });

    /// <summary>
    /// What is open on the control account up to the moment, by partner and document: receivables
    /// as debit minus credit, payables the other way. A receipt or payment (9002, 9001) settles
    /// the document it was paid for; the terms are those of the partner's active contract on
    /// the side, when it has one.
    /// </summary>
    public List<OpenItemRow> GetOpenItems(long controlAccountId, DateTime end, bool isReceivable, int operType)
    {
        int settled = isReceivable ? PostingSourceTypes.SaleSettlement : PostingSourceTypes.PurchaseSettlement;
        List<OpenItemRow> rows = ExecuteList<OpenItemRow>(@"SELECT x.PartnerId, x.Document, MIN(x.Date) AS DocumentDate, SUM(x.Amount) AS Outstanding
            FROM (SELECT l.PartnerID AS PartnerId, e.Date AS Date, (l.Debit - l.Credit) * @sign AS Amount,
                    CASE WHEN e.SourceOperType = @settled THEN COALESCE((SELECT py.Acct FROM payments py WHERE py.ID = e.SourceAcct), e.SourceAcct)
                         ELSE e.SourceAcct END AS Document
                    FROM acc_journal_lines l JOIN acc_journal_entries e ON e.ID = l.EntryID
                   WHERE l.AccountID = @account AND e.Date <= @end AND e.SourceOperType IN (@type, @settled)) x
            GROUP BY x.PartnerId, x.Document HAVING ABS(SUM(x.Amount)) >= 0.005 ORDER BY MIN(x.Date), x.Document",
            new DbParam("sign", isReceivable ? 1 : -1), new DbParam("settled", settled), new DbParam("account", controlAccountId),
            new DbParam("end", end), new DbParam("type", operType));

        var account = ExecuteObject<ObjectsContainer<string, string>>("SELECT Code, Name FROM acc_accounts WHERE ID = @id", new DbParam("id", controlAccountId));
        foreach (OpenItemRow row in rows) {
            row.AccountCode = account?.Value1 ?? string.Empty;
            row.AccountName = account?.Value2 ?? string.Empty;
            var partner = ExecuteObject<ObjectsContainer<string, string>>(@"SELECT p.Company, COALESCE(g.Name, '') FROM partners p
                LEFT JOIN partnersgroups g ON g.ID = p.GroupID WHERE p.ID = @id", new DbParam("id", row.PartnerId));
            row.PartnerName = partner?.Value1 ?? string.Empty;
            row.GroupName = partner?.Value2 ?? string.Empty;
            var contract = ExecuteObject<ObjectsContainer<string, int?>>(@"SELECT Code, PaymentDays FROM ct_contracts
                WHERE PartnerID = @id AND Side = @side AND Status = 2 ORDER BY ID DESC", new DbParam("id", row.PartnerId),
                new DbParam("side", isReceivable ? 1 : 2));
            row.ContractCode = contract?.Value1 ?? string.Empty;
            row.ContractPaymentDays = contract?.Value2;
        }
        return rows;
    }

    /// <summary>What went through the control account within the dates: its debits for receivables, its credits for payables.</summary>
    public double GetControlAccountTurnover(long controlAccountId, DateTime dateFrom, DateTime end, bool isReceivable) => ExecuteScalar<double>(
        $"SELECT COALESCE(SUM({(isReceivable ? "l.Debit" : "l.Credit")}), 0) {LinesOfAccount} WHERE l.AccountID = @account AND e.Date >= @from AND e.Date <= @end",
        new DbParam("account", controlAccountId), new DbParam("from", dateFrom), new DbParam("end", end));

    #endregion

    #region Account mappings

    public List<PartnerClassAccountRow> GetPartnerClassAccounts() => ExecuteList<PartnerClassAccountRow>(
        "SELECT GroupID AS GroupId, FromAccountID AS FromAccountId, ToAccountID AS ToAccountId FROM acc_partner_class_accounts ORDER BY ID");

    /// <summary>Each partner's group: partner id, group id.</summary>
    public List<ObjectsContainer<long, long>> GetPartnerGroupIds() =>
        ExecuteList<ObjectsContainer<long, long>>("SELECT ID, GroupID FROM partners ORDER BY ID");

    /// <summary>The sub-accounts: parent account id, code and id.</summary>
    public List<ObjectsContainer<long, string, long>> GetActorSubaccounts() => ExecuteList<ObjectsContainer<long, string, long>>(
        "SELECT ParentID, Code, ID FROM acc_accounts WHERE ParentID IS NOT NULL AND ParentID > 0 ORDER BY Code");

    /// <summary>The economic actor of each partner that has one: partner id, actor.</summary>
    public List<ObjectsContainer<long, long>> GetPartnerEconomicActors() =>
        ExecuteList<ObjectsContainer<long, long>>("SELECT PartnerID, Actor FROM acc_partner_actors ORDER BY ID");

    public List<CurrencyAccountRow> GetCurrencyAccounts() => ExecuteList<CurrencyAccountRow>(
        "SELECT CurrencyID AS CurrencyId, FromAccountID AS FromAccountId, ToAccountID AS ToAccountId FROM acc_currency_accounts ORDER BY ID");

    public List<PaymentTypeAccountRow> GetPaymentTypeAccounts() => ExecuteList<PaymentTypeAccountRow>(
        "SELECT PaymentTypeID AS PaymentTypeId, AccountID AS AccountId FROM acc_payment_type_accounts ORDER BY ID");

    #endregion
}
