using System.Linq;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;
using Warehouse.AdvancedOperations.Business.Bookings;
using Mono.Addins;

namespace Warehouse.AdvancedOperations.Search
{
	/// <summary>
	/// Setup card for configuring room types for Hotel business type
	/// </summary>
	[Extension("/Warehouse/Presentation/Search/SetupCards")]
	public class SetupCardLocationsHotel : SetupCardLocationsBase
	{
		public override string Id
		{
			get { return "SetupLocationsHotel"; }
		}

		public override string Description
		{
			get
			{
				// translators: This is shown in a dialog asking to create room types, accommodations etc before using booking functionality.
				return Translator.GetString("Create some room types");
			}
		}

		protected override BusinessType[] SupportedBusinessTypes
		{
			get { return new[] { BusinessType.Hotel }; }
		}

		protected override LocationsSetup CreateLocationsSetup()
		{
			return new AdvancedOperationsLocationsSetupPage();
		}
	}

	/// <summary>
	/// Setup card for configuring rate types for Hotel business type
	/// </summary>
	[Extension("/Warehouse/Presentation/Search/SetupCards")]
	public class SetupCardRatesHotel : SetupCardBase
	{
		public override string Id
		{
			get { return "SetupRatesHotel"; }
		}

		public override string Title
		{
			get
			{
				// translators: Rate can mean for example the price of a product - refer to it as rate in the context of accommodations such as hotels. In Norwegian this is "takst". "Rate" means "pris" in this context, but page title is "takster".
				return Translator.GetString("Rates");
			}
		}

		public override string Description
		{
			get
			{
				// translators: This is shown in a dialog asking to create room types, accommodations etc before using booking functionality.
				return Translator.GetString("Create rates for room types");
			}
		}

		public override string ActionText
		{
			get
			{
				// translators: Rate can mean for example the price of a product - refer to it as rate in the context of accommodations such as hotels. In Norwegian this is "takst".
				return Translator.GetString("_Define rates");
			}
		}

		public override Gdk.Pixbuf Icon
		{
			get { return FormHelper.LoadLocalImage("icon-setup-rates.png").Pixbuf; }
		}

		public override int Order
		{
			get { return 3; }
		}

		/// <summary>
		/// Shown only for hotels that already have room types but no rates yet, so it follows the
		/// room type card.
		/// </summary>
		public override bool IsAvailable()
		{
			// Hotel-specific: only show if business type is Hotel and there are location types configured but no rate types
			if (BusinessDomain.AppConfiguration.BusinessType != BusinessType.Hotel)
			{
				return false;
			}

			BookingProfile profile = BookingProfile.GetCurrent();

			// Show only if there are location types configured but no rate types
			if (profile.LocationTypesSettings.Count == 0)
			{
				return false;
			}

			// Once any rate type exists the card is no longer offered, even if none is linked to
			// an item.
			return profile.RateTypesSettings.Count == 0;
		}

		/// <summary>
		/// Counts only rate types whose item is still found in the item cache; a rate pointing at a
		/// missing or deleted item does not dismiss the card.
		/// </summary>
		public override bool ShouldAutoDismiss()
		{
			// Dismiss automatically once an item is set
			return BookingProfile.GetCurrent().RateTypesSettings.Any(o => Item.Cache.GetById(o.ItemId) != null);
		}

		/// <summary>
		/// Returns true only when the dialog closes with Ok; a cancelled dialog still triggers a
		/// refresh.
		/// </summary>
		public override bool Execute()
		{
			bool result = false;

			// The dialog is disposed before the refresh is raised, so the refresh sees any rates
			// saved in it.
			using (RateTypesDialog dialog = new RateTypesDialog())
			{
				result = (int)dialog.Run() == (int)Gtk.ResponseType.Ok;
			}

			// Refresh is requested whatever the response, since rates may have changed before the
			// dialog was cancelled.
			RaiseRequestRefresh();
			return result;
		}
	}
}
