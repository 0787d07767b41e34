using System;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Picks a day on a calendar; Run answers Ok when a day is double-clicked or OK is pressed,
	/// and Selection is then the chosen day.
	/// </summary>
	public class ChooseDate : DialogBase
	{
		readonly Dialog dlgChooseDate;
		readonly Calendar calDate = new Calendar { Name = "calDate" };

		public override Dialog DialogControl
		{
			get { return dlgChooseDate; }
		}

		public DateTime Selection
		{
			get { return calDate.Date; }
			set { calDate.Date = value; }
		}

		public ChooseDate ()
		{
			dlgChooseDate = new Dialog { Name = "dlgChooseDate", Title = Translator.GetString ("Choose date"), BorderWidth = 6, Resizable = false };
			dlgChooseDate.VBox.PackStart (calDate, true, true, 0);
			dlgChooseDate.VBox.ShowAll ();
			dlgChooseDate.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel);
			dlgChooseDate.AddButton (Translator.GetString ("OK"), ResponseType.Ok).Name = "btnOK";
			calDate.DaySelectedDoubleClick += (sender, e) => dlgChooseDate.Respond (ResponseType.Ok);
			Initialize ();
		}

		public ChooseDate (DateTime date)
			: this ()
		{
			Selection = date;
		}
	}
}
