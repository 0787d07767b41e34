using System;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation.Workflow
{
	/// <summary>
	/// The user-interface side of a country's workflow. PresentationDomain.WorkflowManager is the
	/// locked type when a program start locks one, else this general one.
	/// </summary>
	public class UIWorkflowManagerBase
	{
		public static Type LockedWorkflowManagerType { get; set; }

		/// <summary>Raised when the program makes its user-interface workflow.</summary>
		public static event EventHandler<EntityActionEventArgs<UIWorkflowManagerBase>> WorkflowManagerCreated;

		/// <summary>The country code of the business workflow this one is the user-interface side of.</summary>
		public virtual string LocalizationCode => Warehouse.Business.BusinessDomain.WorkflowManager?.LocalizationCode ?? string.Empty;

		internal static UIWorkflowManagerBase Create ()
		{
			UIWorkflowManagerBase manager = LockedWorkflowManagerType == null ?
				new UIWorkflowManagerBase () :
				(UIWorkflowManagerBase) Activator.CreateInstance (LockedWorkflowManagerType);
			WorkflowManagerCreated?.Invoke (null, new EntityActionEventArgs<UIWorkflowManagerBase> (manager));
			return manager;
		}

		/// <summary>
		/// Asked before a return of <paramref name="sourceSale"/> is saved; false stops the save. The
		/// general workflow lets every return through.
		/// </summary>
		public virtual bool BeforeReturnSave (Warehouse.Business.Operations.IReceiptOperation operation, Warehouse.Business.Operations.Sale sourceSale, bool printCashReceipt)
		{
			return true;
		}

		/// <summary>Annuls the sale and prints its annulled lines on the customer order printer, as a deleted order.</summary>
		public virtual void AnnulSaleAndPrint (Warehouse.Business.Operations.Sale sale)
		{
			var annulled = sale.Clone<Warehouse.Business.Operations.Sale, Warehouse.Business.Operations.SaleDetail> ();
			sale.Annul ();
			Warehouse.Business.BusinessDomain.DeviceManager.FinalizeOperation (new Warehouse.Business.Operations.FinalizeOperationOptions {
				Action = Warehouse.Business.Operations.FinalizeAction.PrintCustomerOrder,
				Sale = annulled,
				CustomerOrderTitle = Warehouse.Business.ReceiptTitleType.KitchenOrderDeletion
			});
		}
	}

	/// <summary>The user-interface workflow of the Bulgarian SUPTO edition.</summary>
	public class UIWorkflowManagerBulgariaSUPTO : UIWorkflowManagerBase
	{
	}
}
