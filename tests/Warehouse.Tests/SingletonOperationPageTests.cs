using System;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's preferences page (SingletonOperationPage): the search overview in a work-book tab that
	/// runs the search result picked in it and then closes.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class SingletonOperationPageTests : UnlicensedTests
	{
		static SingletonOperationPageTests ()
		{
			Application.Init ();
		}

		static object Field (object owner, string name)
		{
			return owner.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (owner);
		}

		[Fact]
		public void PickingASearchResultRunsItAndClosesThePage ()
		{
			database = PresentationTests.ConnectNewDatabase ("singleton-page");
			BusinessDomain.LoggedUser = new User { Id = 1 };
			try {
				var book = new Warehouse.Component.WorkBook.WorkBook { NoPagesWidget = new Label ("none") };
				var page = (WbpBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SingletonOperationPage"));
				book.AddPage (page);
				Assert.Equal (1, book.PagesCount);

				object layout = Field (page, "_viewProfilesListPage");
				// The overview checks its setup cards in the background: let that finish before the page goes.
				object cards = Field (layout, "cards");
				DateTime end = DateTime.Now.AddSeconds (10);
				while ((bool) Field (cards, "isRefreshing") && DateTime.Now < end)
					Application.RunIteration (false);
				bool ran = false;
				var picked = new EntryAutoCompleteSelectedEventArgs<SearchResult> { SelectedEntity = new SearchResult ("Sales").SetAction ("Open", () => ran = true) };
				layout.GetType ().GetMethod ("OnAutoCompleteSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (layout, new object [] { null, picked });

				Assert.True (ran);
				Assert.Equal (0, book.PagesCount);
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		}
	}
}
