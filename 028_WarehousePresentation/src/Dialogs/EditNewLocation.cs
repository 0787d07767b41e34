using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Makes or edits a location, with the pages at /Warehouse/Presentation/EditNewLocationPage.</summary>
	public class EditNewLocation : EditNewWithPages<Location, IEditNewLocationPage>
	{
		/// <param name="location">The location to edit, or null for a new one.</param>
		public EditNewLocation (Location location)
			: base (location, location?.Code, location?.Name, location == null ? Translator.GetString ("New location") : Translator.GetString ("Edit location"))
		{
			InitializePages<EditNewLocationMainWidget> ("/Warehouse/Presentation/EditNewLocationPage", "/Warehouse/Presentation/EditNewLocationMainWidget",
				widget => widget.LoadSettings (Entity, nbkMain, pages));
		}

		protected override void CollectEntity (string code, string name)
		{
			Entity.Code = code;
			Entity.Name = name;
		}
	}
}
