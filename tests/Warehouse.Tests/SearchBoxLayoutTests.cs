using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.AdvancedOperations.Search;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Search;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's search overview (SearchBoxLayout), the work book's widget while no page is open: the
	/// setup cards registered at /Warehouse/Presentation/Search/SetupCards that are available, until
	/// the user dismisses them.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class SearchBoxLayoutTests : UnlicensedTests
	{
		static SearchBoxLayoutTests ()
		{
			Application.Init ();
		}

		static T Field<T> (object owner, string name)
		{
			return (T) owner.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (owner);
		}

		static void WaitFor (Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds (10);
			while (!condition () && DateTime.Now < end)
				Application.RunIteration (false);
			Assert.True (condition ());
		}

		[Fact]
		public void TheOverviewOffersTheAvailableSetupCardsAndNoLongerOneDismissed ()
		{
			database = PresentationTests.ConnectNewDatabase ("search-overview");
			BusinessDomain.AppConfiguration.BusinessType = BusinessType.Restaurant;
			try {
				var layout = Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SearchBoxLayout"), new object [] { false });
				var cards = Field<SetupCardsContainer> (layout, "cards");
				var visible = Field<List<SetupCardBase>> (cards, "visibleCards");
				WaitFor (() => visible.Any (card => card.Id == "SetupPayments"));

				cards.DismissCard (visible.First (card => card.Id == "SetupPayments"));
				WaitFor (() => visible.All (card => card.Id != "SetupPayments"));
				BusinessDomain.AppConfiguration.ReloadDatabaseSetting (() => BusinessDomain.AppConfiguration.DismissedSetupCardIds);
				Assert.Contains ("SetupPayments", BusinessDomain.AppConfiguration.DismissedSetupCards);
			} finally {
				BusinessDomain.AppConfiguration.BusinessType = BusinessType.None;
			}
		}
	}
}
