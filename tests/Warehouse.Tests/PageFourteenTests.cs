using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Hr;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's "Open working days" page (PageFourteen, opened by WorkBookStartupPage6 and the main
	/// menu): the attendance days up to today left open, under their employee's name.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class PageFourteenTests
	{
		static PageFourteenTests ()
		{
			Gtk.Application.Init ();
		}

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheStartPageOpensTheDaysLeftOpenUpToToday (string kind) => BusinessServicesTests.Run (kind, provider => {
			DateTime today = BusinessDomain.Today;
			Employee ann = new Employee { Code = "E1", FirstName = "Ann", LastName = "Lee" }.CommitChanges ();
			new Attendance { EmployeeId = ann.Id, Date = today.AddDays (-2), Hours = 3, MorningIn = "08:00", OpenDay = true }.CommitChanges ();
			new Attendance { EmployeeId = ann.Id, Date = today.AddDays (-1), Hours = 8 }.CommitChanges ();
			new Attendance { EmployeeId = ann.Id, Date = today.AddDays (1), OpenDay = true }.CommitChanges ();

			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "open-days-addins"));
			StartupPage start = AddinManager.GetExtensionObjects<StartupPage> ("/Warehouse/Presentation/WorkBook", false).Single (p => p.ClassName == "PageFourteen");
			var page = (WbpBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (start.ClassName));
			var grid = (ListView) page.GetType ().GetField ("grid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (page);

			Attendance open = grid.Model.Cast<Attendance> ().Single ();
			Assert.Equal ((today.AddDays (-2), "08:00"), (open.Date, open.MorningIn));
			Assert.Equal ("Ann Lee", grid.ColumnController.ElementAt (1).ListCell.ObjectToString (new CellPosition (1, 0), open.EmployeeId));
			Assert.Equal ("Open working days", page.PageTitle);
		});
	}
}
