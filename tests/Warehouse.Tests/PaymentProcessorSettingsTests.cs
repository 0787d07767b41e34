using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Search;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
	/// <summary>
	/// The payment processors' settings as the user keeps them: the processors' list of the
	/// payments menu, its editor on the settings panel with the panel's own check, and the search
	/// that finds a processor and opens its settings.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class PaymentProcessorSettingsTests : UnlicensedTests
	{
		static object Create (string type, params object [] args)
		{
			return Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (type), args);
		}

		[Fact]
		public void AProcessorIsAddedOnThePanelOnlyOnceItsTypesSettingsAreFilledAndIsConnected ()
		{
			database = PresentationTests.ConnectNewDatabase ("payment-settings");
			string card = PaymentType.GetAll () [1].Name;
			string refused = null;
			AnswerNext (d => {
				Find<ComboBox> (d, "cboProcessorType").SetSelection ("EveryPay");
				Assert.Equal ("1172353", Find<Entry> (d, "txtTerminalId").Text);
				Assert.False (Find<Widget> (d, "txtMerchantId").Visible);
				Find<Button> (d, "btnOK").Click ();
				Find<Entry> (d, "txtName").Text = "Till card";
				Find<Entry> (d, "txtPaymentType").Text = card;
				Find<ComboBoxEntry> (d, "cboSerialPort").Entry.Text = "socket://127.0.0.1:9";
				Find<Button> (d, "btnOK").Click ();
			});
			AnswerNext (d => { refused = RegisteredDialogsTests.Descendants (d).OfType<Label> ().Select (l => l.Text).FirstOrDefault (t => t.Contains ("name")); d.Respond (ResponseType.Ok); });

			using (var dialog = (DialogBase) Create ("PaymentProcessorChooseDialog", false)) {
				Find<Button> (dialog.DialogControl, "btnNew").Click ();
				Assert.Equal ("Payment processor name cannot be empty!", refused);
				PaymentProcessor saved = PaymentProcessor.GetAll ().Single ();
				Assert.Equal (("Till card", "EveryPay", "socket://127.0.0.1:9", "1172353", PaymentType.Cache.GetByName (card).Id.ToString ()),
					(saved.Name, saved.TypeName, saved.SerialPort, saved.TerminalId, saved.PaymentTypes));
				Assert.Equal (new [] { "Till card" }, Find<ListView> (dialog.DialogControl, "grid").Model.Cast<PaymentProcessor> ().Select (p => p.Name));
				Assert.Contains (BusinessDomain.PaymentProcessors, p => p.GetType ().Name == "SerialCardPaymentProcessor");

				AnswerNext (d => d.Respond (ResponseType.Ok));
				Find<Button> (dialog.DialogControl, "btnDelete").Click ();
				Assert.Empty (PaymentProcessor.GetAll ());
				Assert.Empty (BusinessDomain.PaymentProcessors);
			}
		}

		[Fact]
		public void TheSearchFindsAProcessorByEveryWordOfItsNameAndOpensItsSettings ()
		{
			database = PresentationTests.ConnectNewDatabase ("payment-search");
			new PaymentProcessor { Name = "Card till", Enabled = true, TypeName = "EveryPay", DisplayTypeName = "EveryPay", PaymentTypeIds = new long [] { 2 }, SerialPort = "socket://127.0.0.1:9", LocationId = "11037530", TerminalId = "1172353" }.CommitChanges ();
			new PaymentProcessor { Name = "Old till", Enabled = true, TypeName = "NoSuchType" }.CommitChanges ();
			var search = (SearchProviderBase) Create ("PaymentProcessorSearchProvider");

			Assert.Empty (search.Search (" ", 10));
			Assert.Empty (search.Search ("till cash", 10));
			Assert.Empty (search.Search ("old", 10));
			SearchResult found = Assert.Single (search.Search ("TILL car", 10));
			Assert.Equal ("Card till", found.Text);
			Assert.Contains ("EveryPay", found.GetDescription ());

			AnswerNext (d => { Find<Entry> (d, "txtName").Text = "Front till"; Find<Button> (d, "btnOK").Click (); });
			found.Action ();
			Assert.Equal ("Front till", PaymentProcessor.GetAll ().Single (p => p.TypeName == "EveryPay").Name);
		}

		[Fact]
		public void ThePaymentsSetupCardIsOfferedToABusinessWithNoProcessorAndSetsOneUpInTheAssistant ()
		{
			database = PresentationTests.ConnectNewDatabase ("payment-card");
			var card = new Payments.Search.SetupCardPayments ();
			int refreshes = 0;
			card.RequestRefresh += (sender, e) => refreshes++;
			Assert.False (card.IsAvailable ());
			try {
				BusinessDomain.AppConfiguration.BusinessType = BusinessType.ParkingLot;
				Assert.False (card.IsAvailable ());
				BusinessDomain.AppConfiguration.BusinessType = BusinessType.Restaurant;
				Assert.True (card.IsAvailable ());

				AnswerNext (d => d.Respond (ResponseType.Cancel));
				Assert.False (card.Execute ());
				AnswerNext (d => {
					Assert.False (Find<Widget> (d, "tblSettings").Visible);
					Find<CheckButton> (d, "chkEnabled").Active = true;
					Find<ComboBox> (d, "cboProcessorType").SetSelection ("EveryPay");
					Find<Entry> (d, "txtName").Text = "Bar card";
					Find<Entry> (d, "txtPaymentType").Text = PaymentType.GetById (2).Name;
					Find<ComboBoxEntry> (d, "cboSerialPort").Entry.Text = "socket://127.0.0.1:9";
					Find<Button> (d, "btnNext").Click ();
				});
				Assert.True (card.Execute ());
				Assert.Equal (("Bar card", "2"), (PaymentProcessor.GetAll ().Single ().Name, PaymentProcessor.GetAll ().Single ().PaymentTypes));
				Assert.False (card.IsAvailable ());
				Assert.Equal (2, refreshes);
			} finally {
				BusinessDomain.AppConfiguration.BusinessType = BusinessType.None;
			}
		}
	}
}
