/*
 * Represents an accounting period, a span from DateFrom to DateTo with a status, as a field-backed
 * object mapped to columns through DbColumn. CommitChanges saves it through
 * BusinessDomain.DataAccessProvider and returns the same instance. The static members load
 * periods, ask whether one may be removed and remove it, all through that provider.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Accounting;

/// <summary>A named span of days that can be closed to further entry.</summary>
public class AccountingPeriod
{
    private long            id              = -1;
    private string          code            = string.Empty;
    private DateTime        dateFrom;
    private DateTime        dateTo;
    /// <summary>
    /// IsOpen is true only for PeriodStatus.Open, and any other status counts as not open.
    /// </summary>
    private PeriodStatus    status;

    [DbColumn(DataField.AccountingPeriod)]          public long           Id        { get { return id; }        set { id = value; } }
    [DbColumn(DataField.Code, 50)]                  public string         Code      { get { return code; }      set { code = value; } }
    [DbColumn(DataField.PeriodDateFrom)]            public DateTime       DateFrom  { get { return dateFrom; }  set { dateFrom = value; } }
    [DbColumn(DataField.PeriodDateTo)]              public DateTime       DateTo    { get { return dateTo; }    set { dateTo = value; } }
    [DbColumn(DataField.PeriodStatus)]              public PeriodStatus   Status    { get { return status; }    set { status = value; } }

    public bool IsOpen => status == PeriodStatus.Open;

    public AccountingPeriod CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateAccountingPeriod(this);
        return this;
    }

    public static LazyListModel<AccountingPeriod> GetAll()
    {
        return BusinessDomain.DataAccessProvider.GetAllAccountingPeriods<AccountingPeriod>();
    }

    public static AccountingPeriod GetById(long periodId)
    {
        // Loads the period by Id through the provider, with the type argument naming the class to
        // build.
        return BusinessDomain.DataAccessProvider.GetAccountingPeriodById<AccountingPeriod>(periodId);
    }

    /// <summary>A decision asking whether the period may be removed.</summary>
    public static DeletePermission RequestDelete(long periodId)
    {
        return BusinessDomain.DataAccessProvider.CanDeleteAccountingPeriod(periodId);
    }

    public static void Delete(long periodId)
    {
        BusinessDomain.DataAccessProvider.DeleteAccountingPeriod(periodId);
    }
}
