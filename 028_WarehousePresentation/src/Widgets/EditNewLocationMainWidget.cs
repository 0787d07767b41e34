using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A widget the location editor shows beside the fields of its first tab, registered at
	/// /Warehouse/Presentation/EditNewLocationMainWidget; it is given the location, the editor's
	/// tabs and its add-in pages.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewLocationMainWidget")]
	public abstract class EditNewLocationMainWidget : EventBox
	{
		public abstract void LoadSettings (Location location, Notebook notebook, List<IEditNewLocationPage> pages);
	}
}
