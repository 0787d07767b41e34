/*
 * Represents one row of the chart of accounts as a plain field-backed object whose properties are
 * mapped to database columns by the DbColumn attributes. CommitChanges writes the current state
 * through BusinessDomain.DataAccessProvider, and the static members read accounts back as Account
 * instances or ask the same provider whether a row may be removed and then remove it. Delete calls
 * the provider directly, so callers that want the permission check ask RequestDelete first.
 */
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Accounting;

/// <summary>One line of the chart of accounts.</summary>
public class Account
{
    private long            id              = -1;
    private string          code            = string.Empty;
    private string          name            = string.Empty;
    private AccountType     accountType;
    /// <summary>
    /// Stored independently of accountType, and IsDebitNatured reads only accountType, so changing
    /// nature alone leaves IsDebitNatured as it was.
    /// </summary>
    private AccountNature   nature;
    /// <summary>
    /// Null when no parent account is set; otherwise it holds the parent's Id.
    /// </summary>
    private long?           parentId;
    private bool            isActive        = true;

    [DbColumn(DataField.Account)]                   public long            Id                { get { return id; }              set { id = value; } }
    [DbColumn(DataField.Code, 50)]                  public string          Code              { get { return code; }            set { code = value; } }
    [DbColumn(DataField.Name, 255)]                 public string          Name              { get { return name; }            set { name = value; } }
    [DbColumn(DataField.AccountType)]               public AccountType     AccountType       { get { return accountType; }     set { accountType = value; } }
    [DbColumn(DataField.AccountNature)]             public AccountNature   Nature            { get { return nature; }          set { nature = value; } }
    [DbColumn(DataField.IdtParent)]                 public long?           ParentId          { get { return parentId; }        set { parentId = value; } }
    [DbColumn(DataField.IsActive)]                  public bool            IsActive          { get { return isActive; }        set { isActive = value; } }

    /// <summary>True when a debit increases the account — assets and expenses.</summary>
    public bool IsDebitNatured => accountType == AccountType.Asset || accountType == AccountType.Expense;

    public Account CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateAccount(this);
        // Returns the same instance so a caller can save it and keep using it in one expression.
        return this;
    }

    public static LazyListModel<Account> GetAll()
    {
        // The type argument tells the provider which class to build each row as.
        return BusinessDomain.DataAccessProvider.GetAllAccounts<Account>();
    }

    public static Account GetById(long accountId)
    {
        return BusinessDomain.DataAccessProvider.GetAccountById<Account>(accountId);
    }

    public static Account GetByCode(string accountCode)
    {
        return BusinessDomain.DataAccessProvider.GetAccountByCode<Account>(accountCode);
    }

    /// <summary>A decision asking whether the account may be removed.</summary>
    public static DeletePermission RequestDelete(long accountId)
    {
        return BusinessDomain.DataAccessProvider.CanDeleteAccount(accountId);
    }

    public static void Delete(long accountId)
    {
        BusinessDomain.DataAccessProvider.DeleteAccount(accountId);
    }
}
