using System;
using System.Linq;
using System.Reflection;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.SetupAssistant;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's setup cards for a restaurant (SetupCardLocationsRestaurant on SetupCardLocationsBase,
	/// SetupCardCustomersRestaurant) as the search overview reads them, and the locations and
	/// waiters pages they open.
	/// </summary>
	public class RestaurantSetupCardsTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		// a restaurant is offered the locations card; it opens the locations page, and a cancel saves nothing
		[Fact]
		public void ARestaurantIsOfferedTheLocationsCardWhichOpensTheLocationsPage ()
		{
			database = PresentationTests.ConnectNewDatabase ("restaurant-setup-cards");
			Gtk.Application.Init ();
			SetupCardBase [] cards = AddinManager.GetExtensionObjects<SetupCardBase> ("/Warehouse/Presentation/Search/SetupCards", false);
			SetupCardBase locations = cards.Single (card => card.Id == "LocationsRestaurant");
			Assert.Contains (cards, card => card.Id == "CustomersRestaurant");

			BusinessDomain.AppConfiguration.BusinessType = BusinessType.Hotel;
			Assert.False (locations.IsAvailable ());
			BusinessDomain.AppConfiguration.BusinessType = BusinessType.Restaurant;
			Assert.True (locations.IsAvailable ());

			string [] radios = null;
			EventHandler onShown = (sender, args) => GLib.Idle.Add (() => {
				Gtk.Dialog dialog = ((DialogBase) sender).DialogControl;
				radios = Descendants (dialog).OfType<Gtk.RadioButton> ().Select (r => r.Label).ToArray ();
				ChooseEditTests.Find<Gtk.Button> (dialog, "btnCancel").Click ();
				return false;
			});
			int before = Location.GetAll ().Count;
			DialogBase.DialogShown += onShown;
			try {
				Assert.False (locations.Execute ());
			} finally {
				DialogBase.DialogShown -= onShown;
			}
			Assert.Equal (2, radios.Length);
			Assert.Equal (before, Location.GetAll ().Count);
		}

		// the pages check their names, then save: the main location gets its name before the floor plan's entities stop at their hidden storage name
		[Fact]
		public void ThePagesCheckTheirNamesAndStopAtTheLayoutsHiddenStorageName ()
		{
			database = PresentationTests.ConnectNewDatabase ("restaurant-setup-pages");
			Gtk.Application.Init ();
			var locations = (LocationsSetup) Activator.CreateInstance (warehouse.GetType ("LocationsSetupPage"), true);
			locations.GetPageWidget ();
			Assert.True (locations.Validate ());
			var hidden = Assert.ThrowsAny<Exception> (() => locations.CommitChanges ());
			Assert.Contains ("StringDecoder.Decode", hidden.ToString ());
			Assert.Equal (Translator.GetString ("Locations"), Location.Cache.GetById (Location.DefaultId).Name);

			var waiters = (PartnersSetup) Activator.CreateInstance (warehouse.GetType ("PartnersSetupPage"), true);
			waiters.GetPageWidget ();
			Assert.True (waiters.Validate ());
			Assert.Contains ("StringDecoder.Decode", Assert.ThrowsAny<Exception> (() => waiters.CommitChanges ()).ToString ());
		}

		// a group's level count, raised and then kept over a new group count, can be lowered again
		[Fact]
		public void AGroupsLevelCountCanBeLoweredAfterTheGroupCountChanges ()
		{
			Gtk.Application.Init ();
			var page = (LocationsSetup) Activator.CreateInstance (warehouse.GetType ("LocationsSetupPage"), true);
			Func<string, object> field = name => page.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (page);
			page.GetPageWidget ();
			((Gtk.RadioButton) field ("canUseIndividualElements")).Active = true;
			Func<Gtk.SpinButton> firstLevels = () => (Gtk.SpinButton) ((System.Collections.IDictionary) field ("locationContentsDictionary")) [((System.Collections.IList) field ("locationsList")) [0]];
			firstLevels ().Value = 3;
			((Gtk.SpinButton) field ("globalUs")).Value = 2;
			firstLevels ().Value = 1;
			Assert.Equal (1, firstLevels ().Value);
		}

		static System.Collections.Generic.IEnumerable<Gtk.Widget> Descendants (Gtk.Widget widget) =>
			new [] { widget }.Concat ((widget as Gtk.Container)?.Children.SelectMany (Descendants) ?? Enumerable.Empty<Gtk.Widget> ());
	}
}
