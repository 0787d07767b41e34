using System.Runtime.InteropServices.ComTypes;
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;
using Warehouse.Presentation.Search;

namespace Warehouse.TouchScreen.SetupAssistant
{
	/// <summary>
	/// Setup card for configuring customers for restaurant type businesses.
	/// </summary>
	[Extension(Path = "/Warehouse/Presentation/Search/SetupCards")]
	public class SetupCardCustomersRestaurant : SetupCardBase
	{
		#region implemented abstract members of SetupCardBase

		/// <summary>
		/// Gets the identifier of the setup card.
		/// </summary>
		/// <value>The identifier.</value>
		public override string Id
		{
			get
			{
				return "CustomersRestaurant";
			}
		}

		/// <summary>
		/// Gets the title of the setup card.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			get
			{
				return Translator.GetString("Settings for waiter/waitress");
			}
		}

		/// <summary>
		/// Gets the description of the setup card.
		/// </summary>
		/// <value>The description.</value>
		public override string Description
		{
			get
			{
				// The quoted name must match the one tested in IsAvailable, or the card text and
				// the check drift apart.
				return Translator.GetString("If waiters order directly from the touch screen your database must contain a customer for each waiter.\n\nYou may add one customer per waiter and/or replace 'Koleslaw' (Dutch for 'Coleslaw') provided in this installation.");
			}
		}

		/// <summary>
		/// Gets the text of the main action button of the card.
		/// </summary>
		/// <value>The text of the action.</value>
		public override string ActionText
		{
			get
			{
				return Translator.GetString("Add and edit");
			}
		}

		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <value>The icon.</value>
		public override Pixbuf Icon
		{
			get
			{
				return FormHelper.LoadImage("setup_customers").Pixbuf;
			}
		}

		/// <summary>
		/// Gets the order of the card.
		/// </summary>
		/// <value>The order.</value>
		public override int Order
		{
			get
			{
				// Position of this card among the setup cards.
				return 4;
			}
		}

		/// <summary>
		/// Returns whether the card is taken into consideration for the current setup job
		/// </summary>
		/// <returns><c>true</c>, if the setup card is available in the current setup job, <c>false</c> otherwise.</returns>
		public override bool IsAvailable()
		{
			// show only for restaurant types
			if (BusinessDomain.AppConfiguration.BusinessType != BusinessType.Restaurant)
			{
				return false;
			}

			// only available if there is exactly 1 customer
			if (Partner.GetCount() != 1)
			{
				// With any number of customers other than one, the database has already been
				// changed from the installed state, so the card stays hidden.
				return false;
			}

			// Assumes the single installed customer has id 1; a different id makes the card
			// unavailable.
			var customer = Partner.Cache.GetById(1);
			if (customer == null)
			{
				return false;
			}

			// Compared against the translated name, so the check follows the current language.
			return customer.Name == Translator.GetString("Koleslaw");
		}

		/// <summary>
		/// Returns whether the card should be dismissed automatically when its text is clicked.
		/// </summary>
		/// <returns><c>true</c>, if the setup card should be dismissed automatically, <c>false</c> if it should stay available if its text is clicked.</returns>
		public override bool ShouldAutoDismiss()
		{
			// Once a second customer exists the card has done its job and may be dismissed.
			return Partner.GetCount() > 1;
		}

		/// <summary>
		/// Executes the setup card. The setup card's message has been clicked.
		/// </summary>
		/// <returns><c>true</c>, if execution was performed successfully and the setup card can be dismissed, <c>false</c> otherwise.</returns>
		public override bool Execute()
		{
			bool result;
			using (var dlg = new EditNewPartnersSetup(new PartnersSetupPage(), Title))
			{
				// Only an OK response counts as success; closing or cancelling returns false.
				result = (int)dlg.Run() == (int)Gtk.ResponseType.Ok;
			}
			// Refresh is requested even on cancel, since partners may have been edited before
			// closing.
			this.RaiseRequestRefresh();
			return result;
		}

		#endregion
	}
}
