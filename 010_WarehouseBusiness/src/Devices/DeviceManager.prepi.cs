using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Devices
{
	public partial class DeviceManager
	{
		/// <summary>Finishes a return of a sale as FinalizeOperation finishes a sale.</summary>
		public void FinalizeOperation (FinalizeOperationRetOptions options)
		{
			CommitDocument (options.Action, options.RetSale, options.EditedAdvancePayments, options.FinalPayments);
		}

		/// <summary>
		/// With CommitDocument the operation is saved with its payments; with CollectSaleData the
		/// enabled collectors (/Warehouse/Business/Devices/CollectOperationData) sign it with its final payments.
		/// </summary>
		private static void CommitDocument (FinalizeAction action, Operation operation, BindList<Payment> payments, BindList<Payment> finalPayments)
		{
			if ((action & FinalizeAction.CommitDocument) != 0) {
				operation.Payments.AddRange (payments);
				operation.CommitChanges ();
			}

			if ((action & FinalizeAction.CollectSaleData) != 0 && AddinManager.IsInitialized)
				foreach (ICollectOperationData collector in AddinManager.GetExtensionObjects<ICollectOperationData> ())
					if (collector.IsEnable ())
						collector.CollectAndSignOperations (operation, finalPayments);
		}
	}
}
