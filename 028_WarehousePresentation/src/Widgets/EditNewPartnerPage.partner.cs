using Gtk;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A page of the partner editor, registered at /Warehouse/Presentation/EditNewPartnerPage: its
	/// tab label, the check box that shows or hides it (or null), its place among the pages, and
	/// how it loads, checks and stores the partner. The editor stores a page after the partner, so
	/// a new partner has its id by then.
	/// </summary>
	public interface IEditNewPartnerPage
	{
		Widget PageLabel { get; }
		Widget VisibilityWidget { get; }
		int Priority { get; }
		/// <summary>The page's tab number in the editor; set by the editor.</summary>
		int Index { get; set; }
		void Load (Partner partner);
		bool Validate ();
		void CommitChanges (Partner partner);
	}

	/// <summary>The pages derived from the extension point's base load and store through its settings methods.</summary>
	public abstract partial class EditNewPartnerPage : IEditNewPartnerPage
	{
		Widget IEditNewPartnerPage.VisibilityWidget => null;

		void IEditNewPartnerPage.Load (Partner partner) => LoadSettings (partner);

		bool IEditNewPartnerPage.Validate () => true;

		void IEditNewPartnerPage.CommitChanges (Partner partner) => SaveSettings (partner);
	}
}
