#region Using directives

using System;

using Mono.Addins;

using Warehouse.Component.Documenting;
using Warehouse.Presentation;

#endregion

[Extension ("/Warehouse/Presentation/StartUp")]
sealed class PictureResourcesLauncher : IStartupLauncher
{
	/// <summary>
	/// At startup, adds two embedded resource name prefixes to Picture.ResourceSources, the second
	/// nested inside the first.
	/// </summary>
	public void Launch(Action<string> refreshMessage)
	{
		Picture.ResourceSources.Add ("Warehouse.Presentation.Resources.Hardware.Obrarix.");
		Picture.ResourceSources.Add ("Warehouse.Presentation.Resources.Hardware.Obrarix.signatureP.");
	}
}
