using Mono.Addins;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/NoUIKeepRunning that says whether a process running
	/// without its user interface still has work and must stay alive.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/NoUIKeepRunning")]
	public interface INoUIKeepRunningHandler
	{
		bool ShouldKeepRunning ();
	}
}
