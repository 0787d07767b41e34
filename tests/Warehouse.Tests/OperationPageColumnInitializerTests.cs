using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's column initializer of the operation pages (OperationPageColumnInitializer): the unit
	/// chooser of the item number column.
	/// </summary>
	public class OperationPageColumnInitializerTests
	{
		static OperationPageColumnInitializerTests ()
		{
			Application.Init ();
		}

		static void Press (Column column, Gdk.EventType type)
		{
			// a GdkEventButton whose first field, its type, says a single or a double click
			IntPtr raw = Marshal.AllocHGlobal (256);
			try {
				for (int i = 0; i < 256; i += 4)
					Marshal.WriteInt32 (raw, i, 0);
				Marshal.WriteInt32 (raw, 0, (int) type);
				var args = new CellButtonPressEventArgs (new CellPosition (0, 0), new Gdk.EventButton (raw));
				typeof (Column).GetMethod ("OnButtonPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (column, new object [] { args });
			} finally {
				Marshal.FreeHGlobal (raw);
			}
		}

		// a single click on the item number column only takes the cell edited; a double click on a line whose item has presentations asks for the add-on licence first: unlicensed, the line keeps its unit
		[Fact]
		public void ADoubleClickOnTheItemNumberAsksForTheLicenceBeforeTheUnitIsChanged () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "column-initializer-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			new Partner { Name = "Client" }.CommitChanges ();
			new Location { Name = "Shop" }.CommitChanges ();
			Business.Entities.Item cola = new Business.Entities.Item { Code = "C1", Name = "Cola", MUnit = "bottle", RetailPrice = 1, Cost = 1 }.CommitChanges ();
			new Business.Entities.Item { Code = "C12", Name = "Cola box", MUnit = "box", MUnitRatio = 12, ParentId = cola.Id, IsAddonUnitItem = true }.CommitChanges ();
			Type licence = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer");
			object Flag (string name, params object [] value) => licence.GetMethod ((value.Length == 0 ? "Get" : "Set") + name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke (null, value);
			object shown = Flag ("FeatureFlag05");
			Flag ("FeatureFlag05", true);
			var dialogs = new System.Collections.Generic.List<string> ();
			EventHandler answer = (sender, e) => {
				dialogs.Add (OperationPageTests.Text (((DialogBase) sender).DialogControl));
				GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Cancel); return false; });
			};
			DialogBase.DialogShown += answer;
			try {
				var page = (WbpOperationBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("Warehouse.AdvancedOperations.Presentation.Operations.PurchaseReturnPage"));
				var grid = ChooseEditTests.Find<ListView> (page, "grid");
				page.EditGridCell (0, 0);
				grid.EndCellEdit ("C1");
				IOperationPageColumnInitializer initializer = AddinManager.GetExtensionObjects<IOperationPageColumnInitializer> ("/Warehouse/Presentation/WbpOperationBase/InitializeColumn").Single (i => i.GetType ().Name == "OperationPageColumnInitializer");
				var number = new Column ("N", new CellText ("ItemNumberListCell"), 0.1);
				initializer.Initialize (page, grid, number, false);

				Press (number, Gdk.EventType.ButtonPress);
				Assert.Empty (dialogs);
				Press (number, Gdk.EventType.TwoButtonPress);
				Assert.Contains ("please obtain Car Wash module", Assert.Single (dialogs));
				Assert.Equal ("bottle", page.Operation.DetailsBase.First ().MUnitName);
				page.Destroy ();
			} finally {
				DialogBase.DialogShown -= answer;
				Flag ("FeatureFlag05", shown);
				BusinessDomain.LoggedUser = null;
			}
		});
	}
}
