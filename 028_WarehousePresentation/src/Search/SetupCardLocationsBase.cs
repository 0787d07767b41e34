using System.Linq;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;

namespace Warehouse.Presentation.Search
{
	/// <summary>
	/// A setup card that enters the locations of the kinds of business it supports, on the
	/// locations page the card makes.
	/// </summary>
	public abstract class SetupCardLocationsBase : SetupCardBase
	{
		protected abstract BusinessType [] SupportedBusinessTypes { get; }

		protected abstract LocationsSetup CreateLocationsSetup ();

		public override string Title => Translator.GetString ("Locations");

		public override string ActionText => Translator.GetString ("Add and edit");

		public override Gdk.Pixbuf Icon => FormHelper.LoadImage ("setup_locations").Pixbuf;

		public override int Order => 3;

		public override bool IsAvailable ()
		{
			return SupportedBusinessTypes.Contains (BusinessDomain.AppConfiguration.BusinessType);
		}

		/// <summary>Shows the locations page; true when its locations were saved.</summary>
		public override bool Execute ()
		{
			bool result;
			using (var dialog = new EditNewPartnersSetup (CreateLocationsSetup (), Title))
				result = dialog.Run () == Gtk.ResponseType.Ok;
			RaiseRequestRefresh ();
			return result;
		}
	}
}
