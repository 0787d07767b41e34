using System.Collections.Generic;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>The operation choosers (ChooseOperation) through 025's proforma invoice chooser, over a SQLite database.</summary>
	[Collection ("ModulesDatabase")]
	public class ChooseOperationTests
	{
		static ChooseOperationTests ()
		{
			Application.Init ();
		}

		static void Pump ()
		{
			while (Application.EventsPending ())
				Application.RunIteration ();
		}

		static ProformaInvoice SaveProforma (string partner)
		{
			var proforma = new ProformaInvoice { PartnerId = new Partner { Name = partner }.CommitChanges ().Id };
			proforma.Details.Add (new ProformaInvoiceDetail { ItemId = 1, Quantity = 1, PriceOut = 10 });
			proforma.Commit ();
			return proforma;
		}

		[Fact]
		public void TheChooserListsTheSavedOperationsFiltersThemByTheTextAndAnswersWithThePickedOnes () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			// the add-in's settings name their stored keys by hidden strings, so the program leaves them out; the test gives the chooser its defaults
			BusinessDomain.AppConfiguration = new ConfigurationProvider (); // the add-in's settings are read off the program's provider
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			SaveProforma ("Ann");
			ProformaInvoice bobs = SaveProforma ("Bob");

			object opened = null;
			System.EventHandler onOpened = (sender, args) => opened = sender;
			ChooseOperation.ChooseOperationOpened += onOpened;
			var chooser = (ChooseOperation<ProformaInvoice>) System.Activator.CreateInstance (
				typeof (BusinessDomain).Assembly.GetType ("ProformaInvoiceChooser"), DocumentChoiceType.Edit);
			ChooseOperation.ChooseOperationOpened -= onOpened;
			try {
				// the other parts hear of the chooser once it is made, and may add their buttons
				Assert.Same (chooser, opened);
				Dialog dialog = chooser.DialogControl;
				dialog.Show ();
				Pump ();
				var grid = ChooseEditTests.Find<ListView> (dialog, "grid");
				Assert.Equal (2, grid.Model.Count);

				ChooseEditTests.Find<Entry> (dialog, "txtFilter").Text = "Bob";
				Assert.Equal (1, grid.Model.Count);
				var responses = new List<ResponseType> ();
				dialog.Response += (o, args) => responses.Add (args.ResponseId);
				ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
				Assert.Equal (ResponseType.Ok, Assert.Single (responses));
				Assert.Equal (new List<long> { bobs.Id }, chooser.SelectedItemIds);
				Assert.False (chooser.ReadOnlyView);

				// the one annulled after the question is no longer listed
				ChooseEditTests.Find<Entry> (dialog, "txtFilter").Text = string.Empty;
				grid.Selection.Clear ();
				grid.FocusRow (0);
				ChooseEditTests.AnswerNext (question => question.Respond (ResponseType.Yes));
				ChooseEditTests.Find<Button> (dialog, "btnAnnul").Click ();
				Assert.Equal (1, grid.Model.Count);
			} finally {
				chooser.Dispose ();
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});
	

		// the price change chooser lists the saved price changes; the consignment return chooser stops at the hidden column name of its preview
		[Fact]
		public void ThePriceChangeChooserListsTheSavedOnesAndTheConsignmentReturnChooserStopsAtItsPreview () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			var change = new Business.Operations.PriceChange { PartnerId = new Partner { Name = "Ann" }.CommitChanges ().Id };
			change.Details.Add (new Business.Operations.PriceChangeDetail { ItemId = 1, Quantity = 1, PriceOut = 12 });
			change.Commit ();
			var chooser = (DialogBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PriceChangeChooser"), DocumentChoiceType.Edit);
			try {
				chooser.DialogControl.Show ();
				Pump ();
				Assert.Equal (1, ChooseEditTests.Find<ListView> (chooser.DialogControl, "grid").Model.Count);
				var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("ConsignmentReturnChooser"), DocumentChoiceType.Edit));
				Assert.Contains ("StringResolver", error.InnerException.StackTrace);
				Assert.Contains ("ConsignmentReturnPreviewOperation", error.InnerException.StackTrace);
			} finally {
				chooser.Dispose ();
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});
	}
}
