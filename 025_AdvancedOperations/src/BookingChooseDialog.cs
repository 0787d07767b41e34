/*
 * Presents a booking chooser on top of the generic operation-choosing dialog, narrowing the list
 * by an optional customer and an optional starting date range. The constructor stores these
 * values. The first GetEntities call pushes the dates into the date-range filter widget and then
 * clears them, so later reloads follow whatever range the user picks. Every load reads the
 * operation-date filter back and passes its two bounds to Booking.GetAll before the base class
 * takes over. The date columns show billing start and end, with or without time depending on the
 * current booking profile.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using static Warehouse.Business.Reporting.FilterDateRange;

internal sealed class BookingChooseDialog : ChooseOperation<Booking>
{
	/// <summary>
	/// Fixed for the dialog's lifetime and passed unchanged to every Booking.GetAll call.
	/// </summary>
	private readonly long? customerId;
	/// <summary>
	/// Together with dateTo, this is a one-shot initial range: the first GetEntities call consumes
	/// it and resets both to null.
	/// </summary>
	private DateTime? dateFrom;
	private DateTime? dateTo;

	public BookingChooseDialog(DocumentChoiceType type, long? customerId = null, DateTime? dateFrom = null, DateTime? dateTo = null)
		: base(type, OperationType.Booking)
	{
		this.customerId = customerId;
		this.dateFrom = dateFrom;
		this.dateTo = dateTo;
	}

	public override string HelpFile => "warehouse.hlp.base:///0203..htm";

	public override string EditPermissionKey => "EDIT_BOOKING";

	/// <summary>
	/// The choice type is part of the key, so each choice mode keeps its own saved query state, for
	/// example "ChooseBooking-" followed by the enum name.
	/// </summary>
	protected override string GetQueryStateKey(DocumentChoiceType type)
	{
		return "ChooseBooking-" + type;
	}

	protected override Image GetSmallIcon()
	{
		return FormHelper.LoadLocalImage("Operations/Booking/images-svg-Booking_16x16.svg");
	}

	protected override Image GetIcon()
	{
		return FormHelper.LoadLocalImage("Operations/Booking/images-svg-chooseDocument-Booking_24x24.svg");
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChoose.Title = Translator.GetString("Choose a booking");
	}

	protected override void GetEntities()
	{
		// Either bound on its own triggers the update, and the missing bound is written into the
		// filter as null.
		if (dateFrom != null || dateTo != null)
		{
			//// Update the date range filter to the requested dates
			reportFilterDateRange.FilterChanged -= OnReportFilterDateRangeOnFilterChanged;
			reportFilterDateRange.SetDataFilter(
				new DataFilter
				{
					Values = new object[]
					{
						dateFrom,
						dateTo,
						DateRanges.Undefined
					}
				});
			reportFilterDateRange.FilterChanged += OnReportFilterDateRangeOnFilterChanged;

			// Clearing both values makes the initial range apply only once; after that the dates
			// come from the filter widget alone.
			dateFrom = null;
			dateTo = null;
		}

		// Takes the first filter on OperationDate, whose Values[0] and Values[1] hold from and to
		// in the order set above. If there is no such filter, or a value is not a DateTime, the
		// bound passed on is null.
		var filter = GetFilter().Filters.FirstOrDefault(o => o.FilteredFields.Any(f => f == DataField.OperationDate));
		entities = Booking.GetAll(
			customerId,
			null,
			null,
			filter?.Values[0] as DateTime?,
			filter?.Values[1] as DateTime?,
			false,
			false,
			true,
			null);

		// Runs after entities is assigned, so the base class works on this freshly loaded list.
		base.GetEntities();
	}

	protected override void AddDateColumn(ColumnController o)
	{
		// Daily billing shows date-only cells, and every other interval shows date and time.
		if (BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
		{
			o.Add(new Column(Translator.GetString("From"), new CellTextDate("BillingDateStart"), 0.1, "BillingDateStart") { MinWidth = 80 });
			o.Add(new Column(Translator.GetString("To"), new CellTextDate("BillingDateEnd"), 0.1, "BillingDateEnd") { MinWidth = 80 });
		}
		else
		{
			o.Add(new Column(Translator.GetString("From"), new CellTextDateTime("BillingDateStart"), 0.1, "BillingDateStart") { MinWidth = 80 });
			o.Add(new Column(Translator.GetString("To"), new CellTextDateTime("BillingDateEnd"), 0.1, "BillingDateEnd") { MinWidth = 80 });
		}
	}

	/// <summary>
	/// Left empty, together with the location and total overrides below, so none of these columns
	/// is added for bookings.
	/// </summary>
	protected override void AddPartnerColumn(ColumnController o)
	{
	}

	protected override void AddLocationColumn(ColumnController o)
	{
	}

	protected override void AddTotalColumn(ColumnController o)
	{
	}

	protected override string GetAnnulTitle()
	{
		return Translator.GetString("Annul the selected booking?");
	}

	protected override string GetAnnulQuestion()
	{
		return Translator.GetString("You want to annul the selected booking ?");
	}

	protected override string GetAnnulMultipleTitle()
	{
		return Translator.GetString("Annul the selected bookings?");
	}

	protected override string GetAnnulMultipleQuestion(int count)
	{
		return string.Format(Translator.GetString("You want to annul the selected {0} bookings ?"), count);
	}

	/// <summary>
	/// Visibility is stored in Addin.ShowBlockingPreview, so the user's choice carries over to
	/// later dialog instances.
	/// </summary>
	protected override bool GetPreviewVisible()
	{
		return Addin.ShowBlockingPreview;
	}

	protected override void SetPreviewVisible(bool o)
	{
		Addin.ShowBlockingPreview = o;
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new BookingPreviewOperation();
	}
}
