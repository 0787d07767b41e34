namespace Warehouse.Data
{
	/// <summary>The database user may not drop the triggers that track changes for the sync.</summary>
	public class DropCommandDeniedException : Exception
	{
		public DropCommandDeniedException (string message, Exception inner = null) : base (message, inner)
		{
		}
	}
}
