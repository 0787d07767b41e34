using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The chooser of sales: the sales of the type (every sale with Any) that the filter lets
	/// through, the newest first, to pick one (a sale to return, to open again) or to act on.
	/// </summary>
	public class ChooseSale : ChooseOperation<Sale>
	{
		public ChooseSale (DocumentChoiceType choiceType, OperationType operationType = OperationType.Any)
			: base (true, choiceType, operationType, false)
		{
		}

		/// <summary>The chooser of the sales of the numbers given only.</summary>
		public ChooseSale (DocumentChoiceType choiceType, OperationType operationType, long [] saleIds)
			: this (choiceType, operationType)
		{
			this.saleIds = saleIds;
		}

		readonly long [] saleIds;

		public override string EditPermissionKey => OperationType.Sale.GetKeyword ();

		protected override string GetQueryStateKey (DocumentChoiceType choiceType) => $"Dialog{choiceType}ShowSales";

		protected override Image GetSmallIcon () => FormHelper.LoadImage ("Icons.Sale16.png");

		protected override Image GetIcon () => FormHelper.LoadImage ("Icons.Sale32.png");

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChoose.Title = Translator.GetString ("Sales");
		}

		protected override void GetEntities ()
		{
			entities = saleIds == null ? new BindingListModel<Sale> (Sale.GetAll (GetFilter (), operationType, OperationDocumentState.Any)) :
				new BindingListModel<Sale> (saleIds.Select (Sale.GetById).Where (sale => sale != null));
			base.GetEntities ();
		}
	}
}
