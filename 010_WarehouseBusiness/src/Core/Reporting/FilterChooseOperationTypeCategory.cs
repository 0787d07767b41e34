using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// A choice among the groups of operation kinds (purchases, sales, stock moves), after the entry
	/// (-1) that lets every kind through; the rows let through are those of any kind of the group.
	/// </summary>
	public class FilterChooseOperationTypeCategory : FilterChoose
	{
		static readonly OperationType [] [] categories = {
			new [] { OperationType.Purchase, OperationType.PurchaseReturn, OperationType.PurchaseOrder },
			new [] { OperationType.Sale, OperationType.Return, OperationType.ConsignmentSale, OperationType.SalesOrder, OperationType.CreditNote, OperationType.DebitNote },
			new [] { OperationType.Transfer, OperationType.WriteOff, OperationType.Waste, OperationType.StockTaking, OperationType.Production }
		};

		public FilterChooseOperationTypeCategory (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, new [] {
				new KeyValuePair<int, string> (-1, Translator.GetString ("All")),
				new KeyValuePair<int, string> (0, Translator.GetString ("Purchases")),
				new KeyValuePair<int, string> (1, Translator.GetString ("Sales")),
				new KeyValuePair<int, string> (2, Translator.GetString ("Stock moves")) }, filter, fNames)
		{
			InvalidValue = -1;
		}

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (objects);
			if (ret.IsValid) {
				ret.Logic = DataFilterLogic.OneOf;
				ret.Values = System.Array.ConvertAll (categories [Value], type => (object) (int) type);
			}
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			base.SetDataFilter (dataFilter);
			if (dataFilter.Logic == DataFilterLogic.OneOf && dataFilter.Values.Length > 0 && dataFilter.Values [0] is int type)
				Value = System.Array.FindIndex (categories, category => System.Array.IndexOf (category, (OperationType) type) >= 0);
		}
	}
}
