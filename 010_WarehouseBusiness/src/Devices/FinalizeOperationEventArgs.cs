using Warehouse.Business.Operations;

namespace Warehouse.Business.Devices
{
	/// <summary>An operation the device manager has finished.</summary>
	public class FinalizeOperationEventArgs : EventArgs
	{
		public FinalizeOperationOptions Options { get; }

		public FinalizeOperationEventArgs (FinalizeOperationOptions options)
		{
			Options = options;
		}
	}
}
