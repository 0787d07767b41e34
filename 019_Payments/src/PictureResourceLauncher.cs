/*
 * Startup extension that installs the payment prompt controller and then adds this assembly's name
 * to the resource sources.
 */
using System;

using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using static Warehouse.Component.Documenting.Picture;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/Presentation/StartUp")]
internal sealed class PictureResourceLauncher : IStartupLauncher
{
	public void Launch(Action<string> splashInformation)
	{
		PaymentPromptController.Install();
		ResourceSources.Add(typeof(PictureResourceLauncher).Assembly.GetName().Name);
	}
}
