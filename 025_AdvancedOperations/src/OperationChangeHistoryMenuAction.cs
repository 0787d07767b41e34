/*
 * Entity-menu add-in that opens the change history of one saved document. AvailableForSelection
 * admits only certain operation codes. Execute runs a natural-language history report and shows it
 * on a new page. Both methods read the code from the ItemLocationId field and reduce codes of 1000
 * or more modulo 1000.
 */
using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Reporting;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/EntityMenuAction")]
internal sealed class OperationChangeHistoryMenuAction : IEntityMenuAction
{
	public OperationChangeHistoryMenuAction()
	{
	}

	public int Priority
	{
		get { return 7; }
	}

	public string MenuLabel
	{
		get { return Translator.GetString(StringResolver.ResolveString(-1290987907)); }
	}

	public Widget GetMenuImage()
	{
		return FormHelper.LoadImage(StringResolver.ResolveString(-1290987968));
	}

	public bool AvailableForSelection(List<SourceItemId> selection)
	{
		if (selection.Count != 1)
			return false;

		SourceItemId item = selection[0];

		// An item id of -1 marks an unsaved document, which has no history.
		if (item.Table != DbTable.Document || item.GetLongValue(DataField.ItemId) == -1)
			return false;

		if (!item.TryGetValue(DataField.ItemId, out object idValue) || idValue == null)
			return false;

		if (!item.TryGetValue(DataField.ItemLocationId, out object typeValue) || typeValue == null)
			return false;

		int operationCode = System.Convert.ToInt32(typeValue);

		// Example: 1004 becomes 4 and 2104 becomes 104, so both map onto the base codes below.
		if (operationCode >= 1000)
			operationCode %= 1000;

		// Only the listed codes offer history. Code 104 is handled separately in Execute.
		switch (operationCode)
		{
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
			case 6:
			case 7:
			case 8:
			case 11:
			case 12:
			case 13:
			case 14:
			case 19:
			case 26:
			case 27:
			case 28:
			case 34:
			case 39:
			case 104:
				return true;
		}

		return false;
	}

	public EntityMenuActionResult Execute(List<SourceItemId> selection, string source)
	{
		// Assumes the selection already passed AvailableForSelection, so it reads the first
		// element without checking.
		SourceItemId item = selection[0];

		if (!item.TryGetValue(DataField.ItemId, out object idValue) || idValue == null)
			return EntityMenuActionResult.None;

		if (!item.TryGetValue(DataField.ItemLocationId, out object typeValue) || typeValue == null)
			return EntityMenuActionResult.None;

		long operationId = System.Convert.ToInt64(idValue);
		int operationCode = System.Convert.ToInt32(typeValue);

		if (operationCode >= 1000)
			operationCode %= 1000;

		BusinessDomain.FeedbackProvider.TrackEvent(StringResolver.ResolveString(-1290948116), StringResolver.ResolveString(-1290987601), source);

		ReportQueryBase query;
		DataQueryResult result;

		// Code 104 uses its own booking query. Any other code is cast to OperationType for the
		// general query.
		if (operationCode == 104)
		{
			query = new BookingChangeHistoryNaturalLanguageQuery(operationId);
			result = query.ExecuteReport(ReportProvider.CreateDataQuery());
		}
		else
		{
			query = new GeneralOperationChangeHistoryNaturalLanguageQuery(operationId, (OperationType)operationCode);
			result = query.ExecuteReport(ReportProvider.CreateDataQuery());
		}

		// The new page takes its title from the query's name.
		PresentationDomain.MainForm.AddNewPage(new WbpReportResult(result, query) { Title = query.Name }, false);

		return EntityMenuActionResult.Browsing;
	}
}
