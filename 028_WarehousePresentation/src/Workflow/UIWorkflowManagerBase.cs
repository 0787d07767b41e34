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

		internal static UIWorkflowManagerBase Create ()
		{
			return LockedWorkflowManagerType == null ?
				new UIWorkflowManagerBase () :
				(UIWorkflowManagerBase) Activator.CreateInstance (LockedWorkflowManagerType);
		}

		/// <summary>
		/// Called before a return (a credit note) of <paramref name="sourceSale"/> is saved with its
		/// cash receipt: a country's workflow that prints refund receipts prints it and sets it on
		/// the operation. The general workflow prints none, so the operation is left without one.
		/// </summary>
		public virtual void BeforeReturnSave (IReceiptOperation operation, Sale sourceSale, bool printReceipt)
		{
		}
	}

	/// <summary>The user-interface workflow of the Bulgarian SUPTO edition.</summary>
	public class UIWorkflowManagerBulgariaSUPTO : UIWorkflowManagerBase
	{
	}
}
