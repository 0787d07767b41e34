using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A widget the user editor shows beside the fields of its first tab, registered at
	/// /Warehouse/Presentation/EditNewUserMainWidget; it is given the user, the editor's tabs and
	/// its add-in pages.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewUserMainWidget")]
	public abstract class EditNewUserMainWidget : EventBox
	{
		public abstract void LoadSettings (User user, Notebook notebook, List<IEditNewUserPage> pages);
	}
}
