/*
 * Defines the wastes report. The constructor registers its translated title, the filters a user
 * can apply and the sort order. ExecuteReport then hands the caller's DataQuery to the data
 * provider extender's ReportWastes, which builds the result.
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
  public class ReportWastes : ReportQueryBase
  {
    #region Constructors

    public ReportWastes()
    {
      // The title is looked up through Translator, so it follows the current UI language.
      Name = Translator.GetString("Wastes");
      AppendFilter(new FilterRange(true, true, DataFilterLabel.FilterByDocumentNumber, Operation.NumberField));
      AppendFilter(new FilterDateRange(true, true, DataFilterLabel.FilterByDate, Operation.DateField));
      AppendFiltersForItem(true, true, true, true, false, false, true);
      AppendFiltersForLots();
      AppendFiltersForLocation();
      AppendFiltersForOperationUser();
      AppendFilter(new FilterCompare(false, true, DataFilterLabel.FilterByCancelled, Operation.IsCancelledField));
      AppendFilter(new FilterCompare(true, true, DataFilterLabel.FilterByOperationStatus, Operation.StatusField));
      AppendFilter(new FilterFind(false, false, DataFilterLabel.FilterByDescription, Operation.DescriptionField));

      // Rows are sorted by operation date first, then operation type, item code, item name and
      // finally waste reason name.
      AppendOrder(new Order(Operation.DateField, Operation.TypeField, Item.CodeField, Item.NameField, OperationDetail.WasteReasonNameField));
    }

    #endregion

    #region Public Properties

    public override string ReportType
    {
      get { return "Wastes"; }
    }

    public override string ReportTypeName
    {
      get { return "Wastes"; }
    }

    #endregion

    #region Public Methods

    public override DataQueryResult ExecuteReport(DataQuery dataQuery)
    {
      // usePriceIn is the negation of the logged-in user's HideItemsPurchasePrice flag, so a user
      // who hides purchase prices gets a report built with usePriceIn false.
      return Configuration.DataProviderExtender.ReportWastes(dataQuery, !BusinessDomain.LoggedInUser.HideItemsPurchasePrice);
    }

    #endregion
  }
}
