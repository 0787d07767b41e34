using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Search;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;

internal sealed class PromotionChooser : ChooseOperation<Promotion>
{
	private DateTime? start;
	private DateTime? end;

	public PromotionChooser(DocumentChoiceType mode, DateTime? startDate = null, DateTime? endDate = null) : base(mode, OperationType.Promotion)
	{
		start = startDate;
		end = endDate;
	}

	public override string HelpFile => $"reference/{operationType}/{choiceType}".ToLower();

	public override string EditPermissionKey => "/edit/promotion";

	protected override string GetQueryStateKey(DocumentChoiceType type)
	{
		return string.Format("choosepromotion{0}", type);
	}

	protected override Gtk.Image GetSmallIcon() => FormHelper.LoadLocalImage("Promotion24");

	protected override Gtk.Image GetIcon() => FormHelper.LoadLocalImage("Promotion");

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgChoose.Title = Translator.GetString(44619);
	}

	protected override void GetEntities()
	{
		// Dates given to the constructor seed the date filter once; the handler is detached while
		// setting it so this does not trigger a reload, and the fields are cleared so later
		// reloads keep the user's own range.
		if (start.HasValue || end.HasValue)
		{
			reportFilterDateRange.FilterChanged -= OnReportFilterDateRangeOnFilterChanged;
			reportFilterDateRange.SetDataFilter(new DataFilter
			{
				Values = new object[] { start, end, DateRanges.Custom }
			});
			reportFilterDateRange.FilterChanged += OnReportFilterDateRangeOnFilterChanged;
			start = null;
			end = null;
		}

		// With no document date filter both bounds are null and all promotions are loaded.
		var filter = GetFilter().Filters.FirstOrDefault(f => f.FilteredFields.Any(field => field == Operation.DateField));

		// Values[0] and Values[1] are taken as start and end, matching the order set above.
		entities = Promotion.GetAll((DateTime?) filter?.Values[0], (DateTime?) filter?.Values[1]);

		base.GetEntities();
	}

	protected override string[] GetFilterProperties()
	{
		return new[] { Operation.NUMBER_COLUMN_NAME };
	}

	protected override void AddDateColumn(ColumnController controller)
	{
		controller.Add(new Column(Translator.GetString(nameof(Promotion.Start)), new CellTextDate(nameof(Promotion.Start)), 0.1, nameof(Promotion.Start)) { MinWidth = 80 });
		controller.Add(new Column(Translator.GetString(nameof(Promotion.End)), new CellTextDate(nameof(Promotion.End)), 0.1, nameof(Promotion.End)) { MinWidth = 80 });
		controller.Add(new Column(Translator.GetString(44618), new CellTextLazyPromotionStatus(), 0.1) { MinWidth = 80 });
	}

	/// <summary>
	/// Promotions have no partner, location or total, so these columns are left out.
	/// </summary>
	protected override void AddPartnerColumn(ColumnController controller)
	{
	}

	protected override void AddLocationColumn(ColumnController controller)
	{
	}

	protected override void AddTotalColumn(ColumnController controller)
	{
	}

	protected override string GetAnnulTitle() => Translator.GetString(44623);

	protected override string GetAnnulQuestion() => Translator.GetString(44624);

	protected override string GetAnnulMultipleTitle() => Translator.GetString(44617);

	protected override string GetAnnulMultipleQuestion(int count) => string.Format(Translator.GetString(44616), count);

	protected override bool GetPreviewVisible() => Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowPromotionPreview;

	protected override void SetPreviewVisible(bool value)
	{
		Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowPromotionPreview = value;
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new PromotionPreviewOperation();
	}
}
