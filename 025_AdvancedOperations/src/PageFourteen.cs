using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Hr;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;
using Warehouse.Presentation;

/// <summary>
/// The "Open working days" page (WorkBookStartupPage6 and the main menu open it): the attendance
/// days up to today that were left open, a clock-in with no clock-out yet (Attendance.OpenDay),
/// each with its employee, its first clock-in and the hours closed so far.
/// </summary>
internal sealed class PageFourteen : WbpBase
{
	private readonly ListView grid = new ListView ();

	public PageFourteen ()
	{
		var employees = new CellTextLookup<long> ("EmployeeId").Load (Employee.GetAll ().ToDictionary (e => e.Id, e => e.FullName));
		grid.ColumnController = new ColumnController {
			new Column (Translator.GetString ("Date"), new CellTextDate ("Date"), 0.15) { MinWidth = 70 },
			new Column (Translator.GetString ("Employee"), employees, 0.3),
			new Column (Translator.GetString ("Clock-in"), "MorningIn", 0.1) { MinWidth = 70 },
			new Column (Translator.GetString ("Hours"), "Hours", 0.1) { MinWidth = 70 }
		};
		grid.Model = new BindingListModel<Attendance> (Attendance.Get (new DateTime (1900, 1, 1), BusinessDomain.Today).Where (a => a.OpenDay));

		var scroll = new ScrolledWindow { HscrollbarPolicy = PolicyType.Automatic, VscrollbarPolicy = PolicyType.Automatic };
		scroll.Add (grid);
		scroll.ShowAll ();
		Add (scroll);
	}

	public override string PageTitle
	{
		get { return Translator.GetString ("Open working days"); }
	}
}
