using System;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's operation page customizer (OperationPanelCustomizer, run by every operation page) and
	/// its chooser of the properties shown (ChooseItemsDialog).
	/// </summary>
	public class OperationPanelCustomizerTests : DatabaseTests
	{
		static OperationPanelCustomizerTests ()
		{
			Application.Init ();
		}

		// the chooser lists the registered editors it is given, the chosen ones checked, a separator row where the grid's columns begin; the keys checked are read back
		[Fact]
		public void TheChooserListsTheEditorsAndGivesBackTheKeysChecked ()
		{
			database = PresentationTests.ConnectNewDatabase ("panel-customizer-chooser");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
			OperationPropertyEditor [] editors = OperationPropertyEditor.GetAll ().Where (e => e.GetType ().Name == "PartnerCurrencyEditor" || e.GetType ().Name == "ExpirationDateEditor").OrderBy (e => e.AppliesToDetailsGrid).ToArray ();
			OperationPropertyEditor panel = editors.First (e => !e.AppliesToDetailsGrid);
			OperationPropertyEditor column = editors.First (e => e.AppliesToDetailsGrid);
			var chosen = new System.Collections.Generic.HashSet<string> { panel.Key };
			Type type = typeof (BusinessDomain).Assembly.GetType ("ChooseItemsDialog");
			using (var dialog = (DialogBase) Activator.CreateInstance (type, chosen, new System.Collections.Generic.HashSet<string> (), editors)) {
				var table = (Table) ChooseEditTests.Find<Viewport> (dialog.DialogControl, "vpoGrid").Child;
				CheckButton [] checks = table.Children.OfType<CheckButton> ().ToArray ();
				Assert.Equal (editors.Length, checks.Length);
				Assert.Equal (2, table.Children.OfType<HSeparator> ().Count ());
				Assert.Equal (new [] { panel.Key }, (string []) type.GetMethod ("GetSelectedKeys").Invoke (dialog, null));

				checks.Single (c => c.Label == panel.Name).Active = false;
				checks.Single (c => c.Label == column.Name).Active = true;
				Assert.Equal (new [] { column.Key }, (string []) type.GetMethod ("GetSelectedKeys").Invoke (dialog, null));
				Assert.Empty ((string []) type.GetMethod ("GetRequiredKeys").Invoke (dialog, null));
			}
		}

		// an operation page runs the customizer: on a credit note it stops at the hidden string that checks the page (logged) and the page goes on without it; a purchase return's page is not its type, so it adds nothing and logs nothing
		[Fact]
		public void TheCustomizerStopsAtItsHiddenStringOnACreditNoteAndLeavesOtherPagesAlone () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			// the pages' licence notices are shown once a run: taken as shown here, and given back after
			Type licence = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer");
			object Flag (string name, params object [] value) => licence.GetMethod ((value.Length == 0 ? "Get" : "Set") + name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Invoke (null, value);
			var shown = new [] { Flag ("FeatureFlag02"), Flag ("FeatureFlag05") };
			Flag ("FeatureFlag02", true);
			Flag ("FeatureFlag05", true);
			EventHandler answer = (sender, e) => GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Cancel); return false; });
			DialogBase.DialogShown += answer;
			try {
				string Open (string pageClass)
				{
					long logged = File.Exists (ErrorHandling.ErrLogFileName) ? new FileInfo (ErrorHandling.ErrLogFileName).Length : 0;
					var page = (WbpOperationBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (pageClass));
					Assert.NotNull (ChooseEditTests.Find<Warehouse.Component.ListView.ListView> (page, "grid").ColumnController.FirstOrDefault ());
					Assert.False (((Container) ChooseEditTests.Find<Widget> (page, "grid").Parent).Children.OfType<CustomEntityBook> ().Single ().Visible);
					page.Destroy ();
					// the log's length is counted in bytes: what was logged since is read from there
					byte [] log = File.Exists (ErrorHandling.ErrLogFileName) ? File.ReadAllBytes (ErrorHandling.ErrLogFileName) : new byte [0];
					int from = (int) Math.Min (logged, log.Length);
					return System.Text.Encoding.UTF8.GetString (log, from, log.Length - from);
				}

				string creditNote = Open ("CreditNotePage");
				Assert.Contains ("OperationPanelCustomizer.IsValidOperation", creditNote);
				Assert.Contains ("StringResolver", creditNote);
				Assert.DoesNotContain ("OperationPanelCustomizer", Open ("Warehouse.AdvancedOperations.Presentation.Operations.PurchaseReturnPage"));
			} finally {
				DialogBase.DialogShown -= answer;
				Flag ("FeatureFlag02", shown [0]);
				Flag ("FeatureFlag05", shown [1]);
				BusinessDomain.LoggedUser = null;
			}
		});
	}
}
