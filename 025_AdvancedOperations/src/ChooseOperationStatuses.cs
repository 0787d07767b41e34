using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Lets the user tick the statuses of the purchase orders that the purchase planner counts as
/// purchased; nothing ticked is a valid answer.
/// </summary>
public class ChooseOperationStatuses : ChooseCheckBoxesBase<OperationStatus>
{
	public ChooseOperationStatuses (IEnumerable<OperationStatus> preSelected)
		: base (preSelected, (OperationStatus) (-1))
	{
	}

	protected override string Title => Translator.GetString ("Purchase order statuses");

	protected override string NoCheckBoxesSelectedMessage => null;

	protected override IEnumerable<KeyValuePair<OperationStatus, string>> GetAllValues ()
	{
		yield return new KeyValuePair<OperationStatus, string> (OperationStatus.New, Translator.GetString ("New"));
		yield return new KeyValuePair<OperationStatus, string> (OperationStatus.Ordered, Translator.GetString ("Ordered"));
		yield return new KeyValuePair<OperationStatus, string> (OperationStatus.Partial, Translator.GetString ("Partial"));
	}
}
