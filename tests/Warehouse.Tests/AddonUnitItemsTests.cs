using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;
using Item = Warehouse.Business.Entities.Item;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's add-on unit items: an item's variants in other measuring units, kept under its id
	/// (Item.GetAllByParentId), made in the item editor's widget (AddonUnitItemsWidget at
	/// /Warehouse/Presentation/EditNewItemAdditionalInfoWidget, its dialog EditNewMeasUnitItemDialog)
	/// and taken on an operation's line (OperationDetailPropertyEditor at
	/// /Warehouse/TouchScreen/OperationDetailEditors).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class AddonUnitItemsTests
	{
		static AddonUnitItemsTests ()
		{
			Application.Init ();
		}

		[Theory, MemberData (nameof (BusinessTests.Providers), MemberType = typeof (BusinessTests))]
		public void TheUnitItemsAreReadByTheirParentAndTheUnitsByName (string kind)
		{
			using (new BusinessTests ()) {
				if (!BusinessTests.ConnectNewDatabase (kind))
					return;
				Item cola = new Item { Code = "C1", Name = "Cola", MUnit = "bottle" }.CommitChanges ();
				new Item { Code = "C1", Name = "Cola", MUnit = "box", MUnitRatio = 12, ParentId = cola.Id, IsAddonUnitItem = true }.CommitChanges ();
				new Item { Code = "C1", Name = "Cola", MUnit = "pack", MUnitRatio = 6, ParentId = cola.Id, IsAddonUnitItem = true, Deleted = true }.CommitChanges ();
				new Item { Code = "W1", Name = "Water", MUnit = "bottle" }.CommitChanges ();

				Assert.Equal (new [] { "box" }, Item.GetAllByParentId (cola.Id).Select (i => i.MUnit));
				Assert.True (cola.HasAddonUnitItems);
				Assert.Equal (new [] { "bottle", "box" }, MeasUnit.GetAll ().Select (u => u.Name));
			}
		}

		static Widget Descendant (Widget root, string type) => RegisteredDialogsTests.Descendants (root).Single (w => w.GetType ().Name == type);

		// The editor's widget makes a unit item in its dialog (the parent's prices times the factor),
		// then lays its row out under a hidden key (logged); unlicensed the editor refuses to store it.
		[Fact]
		public void TheItemEditorsWidgetMakesAUnitItemWhichUnlicensedIsNotStored ()
		{
			using (new BusinessTests ()) {
				BusinessTests.ConnectNewDatabase ("SQLite");
				BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "addon-unit-addins"));
				Item cola = new Item { Code = "C1", Name = "Cola", MUnit = "bottle", RetailPrice = 1.5 }.CommitChanges ();
				new Proekt { Code = "P1", Name = "Shop" }.CommitChanges ();
				var failed = new ConcurrentQueue<Exception> ();
				GLib.UnhandledExceptionHandler caught = args => { failed.Enqueue ((Exception) args.ExceptionObject); args.ExitApplication = false; };
				GLib.ExceptionManager.UnhandledException += caught;
				string price = null, notice = null;
				try {
					using (var editor = new EditNewGoods (Item.GetById (cola.Id))) {
						Widget widget = Descendant (editor.DialogControl, "AddonUnitItemsWidget");
						AnswerNext (d => {
							((ComboBoxEntry) Find<ComboBox> (d, "cbeMesUnit")).Entry.Text = "box";
							Find<Entry> (d, "txtMesRatio").Text = "12";
							Find<CheckButton> (d, "chkUseByDefaultForSales").Active = true;
							price = Find<Entry> (d, "txtRetailPrice").Text;
							Find<Button> (d, "btnSave").Click ();
						});
						RegisteredDialogsTests.Descendants (widget).OfType<Button> ().Single (b => b.Label == "Add").Click ();
						Assert.Equal ("1.5", price.Replace (',', '.').TrimEnd ('0').TrimEnd ('.'));
						Assert.Contains ("CreateVariantRow", Assert.Single (failed).ToString ());
						var variant = ((System.Collections.Generic.List<Item>) widget.GetType ().GetField ("_variants", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (widget)).Single ();
						Assert.Equal (("box", 12.0, true, true), (variant.MUnit, variant.MUnitRatio, variant.IsAddonUnitItem, variant.Type.HasFlag (ItemType.SalesAllowed)));

						Find<Entry> (editor.DialogControl, "txtProekt").Text = "P1";
						AnswerNext (d => { notice = OperationPageTests.Text (d); d.Respond (ResponseType.Cancel); });
						Find<Button> (editor.DialogControl, "btnOK").Click ();
					}
				} finally {
					GLib.ExceptionManager.UnhandledException -= caught;
				}
				Assert.Contains ("please obtain Car Wash module", notice);
				Assert.Empty (Item.GetAllByParentId (cola.Id));
			}
		}

		// A unit the parent is measured in is refused by the unit item's dialog.
		[Fact]
		public void TheDialogRefusesTheParentsOwnUnit ()
		{
			using (new BusinessTests ()) {
				BusinessTests.ConnectNewDatabase ("SQLite");
				BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "addon-unit-addins"));
				Item cola = new Item { Code = "C1", Name = "Cola", MUnit = "bottle" }.CommitChanges ();
				string refused = null;
				using (var editor = new EditNewGoods (cola)) {
					Type dialogType = typeof (BusinessDomain).Assembly.GetType ("EditNewMeasUnitItemDialog");
					using (var dialog = (DialogBase) Activator.CreateInstance (dialogType, null, new System.Collections.Generic.List<Item> (), editor)) {
						((ComboBoxEntry) Find<ComboBox> (dialog.DialogControl, "cbeMesUnit")).Entry.Text = "bottle";
						AnswerNext (d => { refused = OperationPageTests.Text (d); d.Respond (ResponseType.Ok); });
						bool valid = (bool) dialogType.GetMethod ("ValidateForm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (dialog, null);
						Assert.False (valid);
					}
				}
				Assert.Contains ("Invalid measurement unit!", refused);
			}
		}

		// A click on a line's cell asks the detail editors at the operation page's path; 025's reads
		// its column's hidden name first, so it stops there (logged) and the line keeps its item.
		[Fact]
		public void AClickOnALineAsksTheDetailEditorWhichStopsAtItsHiddenColumnName ()
		{
			using (new BusinessTests ()) {
				BusinessTests.ConnectNewDatabase ("SQLite");
				BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "addon-unit-addins"));
				BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
				Item cola = new Item { Code = "C1", Name = "Cola", MUnit = "bottle", RetailPrice = 1, Cost = 1 }.CommitChanges ();
				new Item { Code = "C1", Name = "Cola", MUnit = "box", MUnitRatio = 12, ParentId = cola.Id, IsAddonUnitItem = true }.CommitChanges ();
				long logged = File.Exists (ErrorHandling.ErrLogFileName) ? new FileInfo (ErrorHandling.ErrLogFileName).Length : 0;
				var dialogs = new System.Collections.Generic.List<string> ();
				EventHandler answer = (sender, e) => {
					dialogs.Add (OperationPageTests.Text (((DialogBase) sender).DialogControl));
					GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Cancel); return false; });
				};
				DialogBase.DialogShown += answer;
				// the page tells its licence notice once a run (FeatureFlag05): the flag is left as it was
				Type licence = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer");
				object told = licence.GetMethod ("GetFeatureFlag05", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke (null, null);
				try {
					var page = (WbpOperationBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("Warehouse.AdvancedOperations.Presentation.Operations.PurchaseReturnPage"));
					var grid = Find<ListView> (page, "grid");
					page.EditGridCell (0, 0);
					grid.EndCellEdit ("C1");
					typeof (ListView).GetMethod ("OnCellButtonPress", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke (grid, new object [] { new CellButtonPressEventArgs (new CellPosition (0, 0), null) });
					Assert.Equal ("bottle", page.Operation.DetailsBase.First ().MUnitName);
					page.Destroy ();
				} finally {
					licence.GetMethod ("SetFeatureFlag05", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke (null, new [] { told });
					DialogBase.DialogShown -= answer;
					BusinessDomain.LoggedUser = null;
				}
				using (var log = new FileStream (ErrorHandling.ErrLogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					log.Seek (logged, SeekOrigin.Begin);
					Assert.Contains ("OperationDetailPropertyEditor.EditProperty", new StreamReader (log).ReadToEnd ());
				}
			}
		}
	}
}
