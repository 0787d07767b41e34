using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A widget the partner editor shows beside the fields of its first tab, registered at
	/// /Warehouse/Presentation/EditNewPartnerMainWidget; it is given the partner, the editor's tabs
	/// and its add-in pages.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewPartnerMainWidget")]
	public abstract class EditNewPartnerMainWidget : EventBox
	{
		public abstract void LoadSettings (Partner partner, Notebook notebook, List<IEditNewPartnerPage> pages);
	}
}
