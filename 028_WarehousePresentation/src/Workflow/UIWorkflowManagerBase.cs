using System;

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
	}

	/// <summary>The user-interface workflow of the Bulgarian SUPTO edition.</summary>
	public class UIWorkflowManagerBulgariaSUPTO : UIWorkflowManagerBase
	{
	}
}
