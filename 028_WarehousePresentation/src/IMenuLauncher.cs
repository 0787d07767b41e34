using System;
using Mono.Addins;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An add-in at /Warehouse/Presentation/Menu that adds its entries to the main menu once the
	/// main window is built.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/Menu")]
	public interface IMenuLauncher
	{
		void Initialize (FrmMain mainForm);
	}

	/// <summary>
	/// An add-in at /Warehouse/Presentation/StartUp, launched while the splash shows; it reports
	/// its progress through the status function.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/StartUp")]
	public interface IStartupLauncher
	{
		void Launch (Action<string> setStatus);
	}
}
