namespace Warehouse.Data
{
	/// <summary>The database user may not create the triggers that track changes for the sync.</summary>
	public class TriggerCommandDeniedException : Exception
	{
		public TriggerCommandDeniedException (string message, Exception inner = null) : base (message, inner)
		{
		}
	}
}
