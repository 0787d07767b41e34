using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The chooser of purchases: to pick the purchases a document (an invoice) is made from.</summary>
	public class ChoosePurchase : ChooseOperation<Purchase>
	{
		public ChoosePurchase (DocumentChoiceType choiceType)
			: base (choiceType, OperationType.Purchase)
		{
		}

		public override string EditPermissionKey => OperationType.Purchase.GetKeyword ();

		protected override string GetQueryStateKey (DocumentChoiceType choiceType) => $"Dialog{choiceType}ShowPurchases";

		protected override Image GetSmallIcon () => FormHelper.LoadImage ("Icons.Purchase16.png");

		protected override Image GetIcon () => FormHelper.LoadImage ("Icons.Purchase32.png");

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChoose.Title = Translator.GetString ("Purchases");
		}

		protected override void GetEntities ()
		{
			entities = Purchase.GetAll (GetFilter ());
			base.GetEntities ();
		}
	}
}
