/*
 * Provides a chooser dialog that lists booking statuses with the given one preselected, and an
 * add-in printer for price change operations. The dialog loads its list in GetEntities, which
 * InitializeGrid calls before it sets the grid model. The printer checks a permission and then
 * passes the ids to EntityPrinter, along with a loader, a protocol factory and a print dialog
 * factory.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;

#region BookingStatusDialog

internal sealed class BookingStatusDialog : Choose<KeyValuePair<int, string>>
{
  /// <summary>
  /// Its integer value is matched against each list entry's Key to pick the row selected on open.
  /// </summary>
  private readonly Warehouse.Data.BookingStatus select;

  public BookingStatusDialog(Warehouse.Data.BookingStatus select)
    : base(DocumentChoiceType.Document)
  {
    this.select = select;
    Initialize();
  }

  protected override void InitializeForm()
  {
    base.InitializeForm();

    var icon = FormHelper.LoadLocalImage("booking_status_48.png");

    dlgChoose.IconList = new[]
      {
        icon.Pixbuf,
        FormHelper.LoadLocalImage("booking_status_16.png").Pixbuf,
        FormHelper.LoadLocalImage("booking_status_32.png").Pixbuf
      };

    algDialogIcon.Add(icon);
    icon.Show();

    lblGridWidth.WidthRequest = 100;

    InitializeFormStrings();
    InitializeGrid();
  }

  protected override ReportFilterDateRange GetDateRangeFilter()
  {
    // Returning null means this chooser gets no date range filter.
    return null;
  }

  protected override void InitializeFormStrings()
  {
    base.InitializeFormStrings();

    dlgChoose.Title = Translator.GetString("Booking status");
  }

  protected override void InitializeGrid()
  {
    base.InitializeGrid();

    GetEntities();
    grid.ColumnController = new ColumnController
      {
        new Column(Translator.GetString("Name"), "Value", 1.0, "Value")
          {
            MinWidth = 70
          }
      };
    grid.Model = entities;
  }

  protected override void GetEntities()
  {
    // Entries are id/text pairs, and adding "Value" as a filter property lets filtering match the
    // displayed name.
    entities = new BindingListModel<KeyValuePair<int, string>>(Translator.GetAllBookingStatuses(false), true);
    entities.FilterProperties.Add("Value");

    base.GetEntities();

    // InitializeGrid assigns grid.Model only after this method returns, so the selection is
    // deferred to the main loop with a zero delay. Returning false makes the callback run once.
    GLib.Timeout.Add(0, () =>
      {
        var index = entities.IndexOf(p => p.Key == (int)select);

        // If no status matches, the index is negative and only focus is set.
        if (index >= 0)
        {
          grid.Selection.Clear();
          grid.Selection.Select(index);
          grid.FocusRow(index, true);
        }

        grid.GrabFocus();

        return false;
      });
  }
}

#endregion


[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class PriceChangeOperationPrinter : IOperationPrinter
{
  public OperationType SupportedType
  {
    get
    {
      return OperationType.PriceChange;
    }
  }

  public bool CanPrintOperation(SourceItemId itemId)
  {
    // itemId is ignored, so the answer depends only on the user's access to this path.
    return BusinessDomain.RestrictionTree.HasAccess("Data/Accommodation/PriceChange");
  }

  public bool PrintOperations(IEnumerable<long> ids)
  {
    // The check is repeated because a caller may print without first calling CanPrintOperation.
    if (!BusinessDomain.RestrictionTree.HasAccess("Data/Accommodation/PriceChange"))
      return false;

    return
      EntityPrinter.PrintOperations(
        ids,
        Warehouse.Business.Operations.PriceChange.GetById,
        as_ => new Warehouse.AdvancedOperations.Business.Documents.PriceChangeProtocol(as_),
        Translator.GetString("Print price change operations"),
        d => new PrintMultiplePriceChangeProtocolsDialog(d));
  }
}
