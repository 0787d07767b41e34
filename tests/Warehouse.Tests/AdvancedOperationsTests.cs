using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The advanced operations add-in (025) as the program joins it: its licence consumer and key
	/// shortcuts, read at their paths; unlicensed, with no licence file.
	/// </summary>
	public class AdvancedOperationsTests : UnlicensedTests
	{
		static readonly System.Reflection.Assembly warehouse = typeof (BusinessDomain).Assembly;

		static AdvancedOperationsTests ()
		{
			Application.Init ();
		}

		[Fact]
		public void TheLicenceConsumersAreReadAtTheirPathAndGrantNothingUnlicensed ()
		{
			ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "LicenseStatusConsumer");
			ILicenseConsumer product = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "ProductLicenseConsumer");
			consumer.Reinit ();
			product.Reinit ();

			Assert.Equal (LicenseConsumerStatus.Invalid, consumer.Status);
			Assert.Equal (LicenseConsumerStatus.Invalid, consumer.GetType ().GetMethod ("GetSecondaryStatus").Invoke (consumer, null));
			Assert.Equal (LicenseConsumerStatus.Invalid, product.Status);
			// The access control settings ask the same consumer.
			Assert.Same (product, typeof (BusinessDomain).Assembly.GetType ("AccessControlConfiguration").GetProperty ("Consumer").GetValue (null));
		}

		static object HotelLinkSettings () =>
			new InMemoryConfigurationHolder ().Addins [typeof (BusinessDomain).Assembly.GetType ("HotelLinkConfiguration")];

		static IDictionary VatGroupMap (object settings) => (IDictionary) settings.GetType ().GetMethod ("BuildVatGroupMap").Invoke (settings, null);

		[Fact]
		public void TheHotelLinkSettingsMapTheHotelsTaxTagsToTheVatGroupsByCodeAndAreStored ()
		{
			database = PresentationTests.ConnectNewDatabase ("advancedoperations-hotellink");
			VATGroup.Cache.Clear ();
			foreach (string code in new [] { "A", "B", "C" })
				new VATGroup { Code = code, Name = code }.CommitChanges ();

			// By default the tags 1 to 4 stand for the groups A to D; no group has the code D.
			IDictionary map = VatGroupMap (HotelLinkSettings ());
			Assert.Equal (new [] { "A", "B", "C" }, new [] { "1", "2", "3" }.Select (tag => ((VATGroup) map [tag]).Code));
			Assert.False (map.Contains ("4"));

			object settings = HotelLinkSettings ();
			settings.GetType ().GetProperty ("VATGroupAMapping").SetValue (settings, "x, 4");
			settings.GetType ().GetProperty ("VATGroupCMapping").SetValue (settings, "x");

			// A tag under several groups keeps the later one.
			map = VatGroupMap (HotelLinkSettings ());
			Assert.Equal ("C", ((VATGroup) map ["x"]).Code);
			Assert.Equal ("A", ((VATGroup) map ["4"]).Code);
			Assert.False (map.Contains ("1"));
		}

		[Fact]
		public void ASavedOperationIsPrintedAndOpenedByTheAddinsRegisteredForItsType ()
		{
			database = PresentationTests.ConnectNewDatabase ("advancedoperations-editor");
			Assert.True (EntityPrinter.PrintOperations (OperationType.Work, 4, 5));
			Assert.Equal (new long [] { 4, 5 }, WorkOrderPrinter.Printed);
			Assert.False (EntityPrinter.PrintOperations (OperationType.RestaurantOrder, 4));

			FrmMain main = new FrmMain ();
			typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { main });
			try {
				Assert.False (EntityEditor.EditOperation (OperationType.Work, 2));
				Assert.False (EntityEditor.EditOperation (OperationType.Work, 3));
				Assert.False (EntityEditor.EditOperation (OperationType.RestaurantOrder, 1));
				Assert.Equal (0, main.WorkBook.PagesCount);

				Assert.True (EntityEditor.EditOperation (OperationType.Work, 1));
				Assert.IsType<WbpSale> (main.WorkBook.CurrentPage);
			} finally {
				typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { null });
				main.Window.Destroy ();
			}
		}

		[Fact]
		public void TheNewLocationChoiceTellsWhichKindWasClicked ()
		{
			var type = typeof (BusinessDomain).Assembly.GetType ("LocationTypeChooseDialog");
			using (var dialog = (DialogBase) System.Activator.CreateInstance (type)) {
				Assert.Contains ("Location group", RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Label> ().Select (label => label.Text));
				GLib.Idle.Add (() => {
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Single (button => button.Name == "btnLocationsGroup").Click ();
					return false;
				});

				Assert.Equal (ResponseType.Ok, dialog.Run ());
				Assert.Equal ("LocationsGroup", type.GetMethod ("GetChoice").Invoke (dialog, null).ToString ());
			}
		}

		static object Reservation (string room, string first, string last, double balance)
		{
			object record = System.Activator.CreateInstance (warehouse.GetType ("CustomerRecord"));
			void Set (string name, object value) => record.GetType ().GetMethod ("Set" + name).Invoke (record, new [] { value });
			Set ("Description", room);
			Set ("FirstName", first);
			Set ("LastName", last);
			Set ("IsActive", true);
			Set ("Balance", (double?) balance);
			return record;
		}

		[Fact]
		public void TheHotelReservationChoiceSearchesThroughItsHandlerAndReturnsTheClickedGuestWhoseBalanceCoversThePayment ()
		{
			database = PresentationTests.ConnectNewDatabase ("advancedoperations-reservation");
			System.Type searchType = warehouse.GetType ("Warehouse.AdvancedOperations.HotelLink.HotelReservationSearchType");
			System.Array types = System.Array.CreateInstance (searchType, 2);
			types.SetValue (System.Enum.Parse (searchType, "Room"), 0);
			types.SetValue (System.Enum.Parse (searchType, "Guest"), 1);
			System.Type dialogType = warehouse.GetType ("HotelReservationDialog");
			using (var dialog = (DialogBase) System.Activator.CreateInstance (dialogType, new Payment { Quantity = 80 }, types)) {
				string asked = null;
				System.Type argsType = warehouse.GetType ("HotelSearchEventArgs");
				var answer = System.Delegate.CreateDelegate (typeof (System.EventHandler<>).MakeGenericType (argsType), this, GetType ().GetMethod (nameof (AnswerSearch), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod (argsType));
				dialogType.GetMethod ("AddSearchRequested").Invoke (dialog, new object [] { answer });
				GLib.Idle.Add (() => {
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Entry> ().Single ().Text = "10";
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Single (b => b.Name == "btnSearch").Click ();
					List<Button> found = RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Where (b => b.Data.ContainsKey ("ReservationInfo")).ToList ();
					asked = found.Count + ":" + found.Count (b => b.Sensitive);
					found.First (b => b.Sensitive).Click ();
					return false;
				});

				Assert.Equal (ResponseType.Ok, dialog.Run ());
				// Bob's balance of 50 does not cover the payment of 80: his button is disabled.
				Assert.Equal ("10/Room:2:1", lastSearch + ":" + asked);
				object chosen = dialogType.GetMethod ("GetSelectedReservation").Invoke (dialog, null);
				Assert.Equal ("Ann Lee", chosen.GetType ().GetMethod ("GetFullName").Invoke (chosen, null));
			}
		}

		string lastSearch;

		void AnswerSearch<T> (object sender, T args)
		{
			lastSearch = args.GetType ().GetMethod ("GetSearchText").Invoke (args, null) + "/" + args.GetType ().GetMethod ("GetSearchType").Invoke (args, null);
			var found = System.Array.CreateInstance (warehouse.GetType ("CustomerRecord"), 2);
			found.SetValue (Reservation ("10", "Bob", "Ray", 50), 0);
			found.SetValue (Reservation ("10", "Ann", "Lee", 120), 1);
			args.GetType ().GetMethod ("SetSearchFilters").Invoke (args, new object [] { found });
		}

		[Fact]
		public void TheAddinsShortcutsEnterTheAcceleratorMapWithTheirDefaultKeys ()
		{
			KeyShortcuts.LoadCustomShortcuts ();

			var entries = new System.Collections.Generic.Dictionary<string, (uint, Gdk.ModifierType)> ();
			AccelMap.ForeachUnfiltered (System.IntPtr.Zero, (data, path, key, mods, changed) => entries [path] = (key, mods));
			Assert.Equal (((uint) Gdk.Key.F6, KeyShortcuts.AltModifier), entries ["<Warehouse>/MainWindow/CustomizeToolbar"]);
			// A path that starts with a slash is entered without it.
			Assert.Equal (((uint) Gdk.Key.F7, Gdk.ModifierType.ShiftMask | KeyShortcuts.ControlModifier), entries ["<Warehouse>/Operation/Service"]);
		}
	}

	/// <summary>The printer and editor these tests register for work orders, which no add-in of the program prints or edits.</summary>
	[Mono.Addins.Extension ("/Warehouse/Presentation/OperationPrinter")]
	public class WorkOrderPrinter : IOperationPrinter
	{
		public static readonly List<long> Printed = new List<long> ();

		public OperationType SupportedType => OperationType.Work;

		public bool PrintOperations (IEnumerable<long> ids)
		{
			Printed.AddRange (ids);
			return true;
		}
	}

	[Mono.Addins.Extension ("/Warehouse/Presentation/OperationEditor")]
	public class WorkOrderEditor : IOperationEditor
	{
		public OperationType SupportedType => OperationType.Work;

		public bool CanEditOperation (long id) => id != 2;

		public WbpOperationBase GetEditorPage (object id) => (long) id == 1 ? new WbpSale () : null;
	}
}
