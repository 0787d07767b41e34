using System;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;

/// <summary>
/// The status of the promotion in the row, worked out when the row is drawn from its period
/// (its start and end, read when asked for) and today: not started yet, running or ended.
/// </summary>
internal sealed class CellTextLazyPromotionStatus : CellText
{
	public CellTextLazyPromotionStatus () : base (string.Empty)
	{
	}

	public override string ObjectToString (CellPosition position, object value)
	{
		if (!(value is Promotion promotion))
			return base.ObjectToString (position, value);

		DateTime today = BusinessDomain.Today;
		if (promotion.Start > today)
			return Translator.GetString ("Not started");
		return promotion.End < today ? Translator.GetString ("Ended") : Translator.GetString ("Running");
	}
}
