using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;

namespace Warehouse.AdvancedOperations.WorkBookPages
{
	/// <summary>Where the row's promotion stands: not started yet, running or ended; empty with none.</summary>
	public class CellTextPromotionStatus : CellText
	{
		public CellTextPromotionStatus (string propertyName) : base (propertyName)
		{
		}

		public override string ObjectToString (CellPosition position, object value)
		{
			switch (value as PromotionStatus?) {
			case PromotionStatus.NotStarted:
				return Translator.GetString ("Not started");
			case PromotionStatus.Running:
				return Translator.GetString ("Running");
			case PromotionStatus.Ended:
				return Translator.GetString ("Ended");
			default:
				return string.Empty;
			}
		}
	}
}
