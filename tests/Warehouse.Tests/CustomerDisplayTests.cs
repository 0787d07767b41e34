using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.ClientScreen;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's customer display: the start-up launcher (StartupLauncher3) has ClientScreenManager open
	/// the display on the monitor set in ClientScreenConfig when a database is connected, and the
	/// display (CustomerDisplayWidget) shows what the device manager shows the customer.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class CustomerDisplayTests : UnlicensedTests
	{
		static readonly Assembly program = typeof (BusinessDomain).Assembly;
		readonly System.Action restoreDomainEvents = AccessControlTests.KeepDomainEvents ();

		static CustomerDisplayTests ()
		{
			Application.Init ();
		}

		public CustomerDisplayTests ()
		{
			database = PresentationTests.ConnectNewDatabase ("customer-display");
			AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp", false)
				.Single (launcher => launcher.GetType ().Name == "StartupLauncher3").Launch (null);
		}

		public override void Dispose ()
		{
			Set ("DisplayPosition", ClientScreenDisplayPosition.None);
			Set ("ViewMode", ClientScreenViewMode.ClientOrder);
			Manager ("CloseScreen");
			restoreDomainEvents ();
			base.Dispose ();
		}

		static void Manager (string method) => program.GetType ("ClientScreenManager").GetMethod (method).Invoke (null, null);

		static object ActiveScreen => program.GetType ("ClientScreenManager").GetField ("activeScreen", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);

		static void Set (string setting, object value)
		{
			object config = BusinessDomain.AppConfiguration.Addins [program.GetType ("ClientScreenConfig")];
			config.GetType ().GetProperty (setting).SetValue (config, value);
		}

		static T Field<T> (object owner, string name) => (T) owner.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (owner);

		[Fact]
		public void TheDisplayOpenedAtConnectingShowsASalesLinesAsTheyAreAddedThenThePayment ()
		{
			Set ("DisplayPosition", ClientScreenDisplayPosition.SpecifiedMonitor);
			Set ("MonitorNumber", 0);
			Assert.True (BusinessDomain.OnDatabaseConnected ());
			object display = Field<object> (ActiveScreen, "display");
			var message = Field<RoundedMessage> (display, "_closureMessage");
			var lines = Field<OrderListView> (display, "_saleList");
			Assert.True (message.Visible);

			var sale = new Sale ();
			foreach (string name in new [] { "Bread", "Milk" }) {
				var line = new SaleDetail { ItemName = name, MUnitName = "pcs", Quantity = 2, PriceOut = 1.5 };
				sale.Details.Add (line);
				BusinessDomain.DeviceManager.DisplaySaleDetail (sale, sale.Details.Cast<OperationDetail> ().ToList (), line);
				Assert.Equal (sale.Details.Cast<OperationDetail> (), lines.Items.Select (item => item.Detail));
				Assert.Same (line, lines.Items.Single (item => item.IsHighlighted).Detail);
			}
			Assert.False (message.Visible);
			Assert.EndsWith (Currency.ToString (sale.TotalPlusVAT, PriceType.Sale), Field<TextMessage> (display, "_primaryTotal").Text);

			BusinessDomain.DeviceManager.DisplayPayment (sale.TotalPlusVAT, 10);
			Assert.True (message.Visible);
			Assert.Contains (Currency.ToString (10 - sale.TotalPlusVAT, PriceType.Sale), message.Text);
		}

		// no monitor of the number set, or no display wanted, closes the display; another view mode on the same monitor replaces it
		[Fact]
		public void TheDisplayFollowsThePositionAndViewModeSet ()
		{
			Set ("DisplayPosition", ClientScreenDisplayPosition.SpecifiedMonitor);
			Set ("MonitorNumber", 0);
			Manager ("ApplyDisplayPosition");
			object screen = ActiveScreen;
			Manager ("ApplyDisplayPosition");
			Assert.Same (screen, ActiveScreen);

			Set ("MonitorNumber", Gdk.Screen.Default.NMonitors);
			Manager ("ApplyDisplayPosition");
			Assert.Null (ActiveScreen);

			Set ("MonitorNumber", 0);
			Set ("ViewMode", ClientScreenViewMode.OrderStatuses);
			var error = Assert.Throws<TargetInvocationException> (() => Manager ("ApplyDisplayPosition"));
			// the order status board's window stops at its hidden title
			Assert.Contains ("ClientScreenWindow2..ctor", error.InnerException.StackTrace);
			Assert.Null (ActiveScreen);
			// and the board itself at the hidden context of its panels' labels
			error = Assert.Throws<TargetInvocationException> (() => Activator.CreateInstance (program.GetType ("OrderStatusBoard")));
			Assert.Contains ("OrderStatusBoard..ctor", error.InnerException.StackTrace);
			Assert.Contains ("StringResolver.ResolveString", error.InnerException.StackTrace);
		}

		// the order statuses view's settings: the partner tag picked in its chooser, which opens with it selected next time, the finished orders shown and the labels
		[Fact]
		public void TheOrderStatusesSettingsGiveThePartnerTagPickedTheFinishedOrdersAndTheLabels ()
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO partnerstags (Name) VALUES ('Terrace')");
			long tag = PartnersTag.GetAll ().Single ().Id;
			var dialog = (DialogBase) Activator.CreateInstance (program.GetType ("OrderStatusesSettingsDialog"), 0L, 0L, 0L, false, 60, null, null);
			using (dialog) {
				Dialog d = dialog.DialogControl;
				AnswerNext (chooser => {
					Find<ListView> (chooser, "grid").Selection.Select (0);
					Find<Button> (chooser, "btnOK").Click ();
				});
				Find<Button> (d, "btnShowOrdersFromPartnerTags").Click ();
				Assert.Contains ("Terrace", Find<Label> (d, "lblbtnShowOrdersFromPartnerTags").Text);
				int [] selected = null;
				AnswerNext (chooser => {
					selected = Find<ListView> (chooser, "grid").Selection.ToArray ();
					Find<Button> (chooser, "btnOK").Click ();
				});
				Find<Button> (d, "btnShowOrdersFromPartnerTags").Click ();
				Assert.Equal (new [] { 0 }, selected);

				Find<CheckButton> (d, "chkShowFinishedOrdersToo").Active = true;
				Find<ComboBox> (d, "cboFinishedOrdersMaxAge").SetSelection (90);
				Find<Entry> (d, "txtCustomReadyLabel").Text = "Pick up here";
				Find<Button> (d, "btnOK").Click ();
				T Get<T> (string getter) => (T) dialog.GetType ().GetMethod (getter).Invoke (dialog, null);
				Assert.Equal (tag, Get<long> ("GetPartnersTagId"));
				Assert.Equal (0L, Get<long> ("GetUsersTagId"));
				Assert.True (Get<bool> ("GetShowFinishedOrders"));
				Assert.Equal (90, Get<int> ("GetFinishedOrdersMaxAge"));
				Assert.Equal ("Pick up here", Get<string> ("GetCustomReadyLabel"));
				Assert.Equal (string.Empty, Get<string> ("GetCustomPreparingLabel"));
			}
		}
	}
}
