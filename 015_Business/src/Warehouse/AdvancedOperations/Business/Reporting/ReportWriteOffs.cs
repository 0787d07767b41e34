/*
 * Defines the write-offs report in the same shape as the wastes report, plus a partner filter and
 * a help page. The constructor sets the translated title, filters and ordering, and ExecuteReport
 * passes the query to the extender's ReportWriteOffs.
 */
using System.Data.Common;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
  public class ReportWriteOffs : ReportQueryBase
  {
    #region Constructors

    public ReportWriteOffs()
    {
      Name = Translator.GetString("WriteOffs");
      AppendFilter(new FilterRange(true, true, DataFilterLabel.FilterByDocumentNumber, Operation.NumberField));
      AppendFilter(new FilterDateRange(true, true, DataFilterLabel.FilterByDate, Operation.DateField));
      AppendFiltersForItem(false, true, true, true, false, false, false);
      AppendFiltersForLots();
      // Unlike the wastes report, this report also offers partner filters.
      AppendFiltersForPartner(false);
      AppendFiltersForLocation();
      AppendFiltersForOperationUser();
      AppendFilter(new FilterCompare(false, true, DataFilterLabel.FilterByCancelled, Operation.IsCancelledField));
      AppendFilter(new FilterCompare(true, true, DataFilterLabel.FilterByOperationStatus, Operation.StatusField));
      AppendFilter(new FilterFind(false, false, DataFilterLabel.FilterByDescription, Operation.DescriptionField));

      // Ordering starts with the document number, then date and type, before item code, write-off
      // reason, item name and waste reason.
      AppendOrder(new Order(Operation.NumberField, Operation.DateField, Operation.TypeField, Item.CodeField, OperationDetail.WriteOffReasonNameField, Item.NameField, OperationDetail.WasteReasonNameField));
    }

    #endregion

    #region Public Properties

    public override string HelpFile
    {
      // Names the help page shown for this report.
      get { return "06_writeoffs_h.htm"; }
    }

    public override string ReportType
    {
      get { return "WriteOffs"; }
    }

    public override string ReportTypeName
    {
      get { return "WriteOffs"; }
    }

    #endregion

    #region Public Methods

    public override DataQueryResult ExecuteReport(DataQuery dataQuery)
    {
      // Purchase prices are requested only when the logged-in user's HideItemsPurchasePrice is
      // false; otherwise usePriceIn is passed as false.
      return Configuration.DataProviderExtender.ReportWriteOffs(dataQuery, !BusinessDomain.LoggedInUser.HideItemsPurchasePrice);
    }

    #endregion
  }
}
