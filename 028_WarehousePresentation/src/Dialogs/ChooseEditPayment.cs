using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The payments of the operations given (those still owed only, for NotPaid), dated within the
	/// range of the filter given, as the booking page shows them for its sales' payments to be annulled.
	/// </summary>
	public class ChooseEditPayment : Choose<Payment>
	{
		readonly List<KeyValuePair<OperationType, long>> operations;
		readonly DataFilter dateFilter;
		readonly PaymentBalanceState balanceState;

		public ChooseEditPayment (IEnumerable<KeyValuePair<OperationType, long>> operations, DataFilter dateFilter, PaymentBalanceState balanceState, PartnerType partnerType, bool pickMode)
			: base (pickMode ? DocumentChoiceType.Choose : DocumentChoiceType.None)
		{
			this.operations = operations.ToList ();
			this.dateFilter = dateFilter;
			this.balanceState = balanceState;
			Initialize ();
		}

		protected override DataFilter GetDefaultDateRangeFilter () => dateFilter;

		protected override void InitializeForm ()
		{
			base.InitializeForm ();
			dlgChoose.Title = Translator.GetString ("Payments");
			InitializeGrid ();
		}

		protected override void InitializeGrid ()
		{
			base.InitializeGrid ();
			grid.ColumnController = new ColumnController {
				new Column (Translator.GetString ("Date"), new CellTextDate ("Date"), 0.2, "Date"),
				new Column (Translator.GetString ("Operation"), "OperationId", 0.2, "OperationId"),
				new Column (Translator.GetString ("Amount"), new CellTextCurrency ("Quantity", PriceType.SaleTotal), 0.2, "Quantity")
			};
		}

		protected override void GetEntities ()
		{
			var payments = operations.Select (o => Operation.GetById (o.Key, o.Value)).Where (o => o != null)
				.SelectMany (o => balanceState == PaymentBalanceState.NotPaid ? Payment.GetForOperation (o, PaymentMode.Due) : Payment.GetForOperation (o));
			entities = new BindingListModel<Payment> (payments, true);
			base.GetEntities ();
		}
	}
}
