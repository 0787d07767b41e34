/*
 * Adds a setup-assistant card for restaurant locations, registered at the SetupCards extension
 * path. The class supplies only the card's id, its description, its supported business types and
 * the page it creates. All other card behaviour comes from SetupCardLocationsBase.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.SetupAssistant;

namespace Warehouse.TouchScreen.SetupAssistant
{
	/// <summary>
	/// Setup card for configuring locations for restaurant type businesses.
	/// </summary>
	[Extension(Path = "/Warehouse/Presentation/Search/SetupCards")]
	public class SetupCardLocationsRestaurant : SetupCardLocationsBase
	{
		#region implemented abstract members of SetupCardLocationsBase

		public override string Id
		{
			get
			{
				return "LocationsRestaurant";
			}
		}

		public override string Description
		{
			get
			{
				return Translator.GetString("If there are more locations where food is sold you may add them here. Markets have one location per fair. If your location is not listed here, simply use the empty entry.");
			}
		}

		/// <summary>
		/// Gets the supported business types.
		/// </summary>
		/// <value>The supported business types.</value>
		protected override BusinessType[] SupportedBusinessTypes
		{
			get
			{
				// Restaurant is the only type listed, so the base class can limit the card to
				// restaurant setups.
				return new[] { BusinessType.Restaurant };
			}
		}

		#endregion

		protected override LocationsSetup CreateLocationsSetup()
		{
			// Supplies a LocationsSetupPage wherever the base card asks for a LocationsSetup.
			return new LocationsSetupPage();
		}
	}
}
