namespace Warehouse.Business
{
	/// <summary>
	/// The Bulgarian workflow under the SUPTO rules; the MineLor SUPTO program locks itself to it.
	/// </summary>
	public class WorkflowManagerBulgariaSUPTO : WorkflowManagerBase
	{
		public override string LocalizationCode => "bg";
	}
}
