using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation.Dialogs;
using Warehouse.Stubs;
using Xunit;
using Item = Warehouse.Business.Entities.Item;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's kiosk weight validation: the scale and rules chosen in the kiosk profile's
	/// WeightValidationDialog, and the order screen (RestaurantOrderLayout) weighing each line on that
	/// scale (the serial scale stand-in) through the device manager. Where the screen accepts a weight
	/// it keeps it under a hidden property name, so an accepted line stops there.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class WeightValidationTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;
		static readonly Type configType = warehouse.GetType ("KioskConfiguration");
		readonly List<object> screens = new List<object> ();

		public WeightValidationTests ()
		{
			Application.Init ();
			database = PresentationTests.ConnectNewDatabase ("weight-validation");
			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) Activator.CreateInstance (configType, true);
			ItemProperty.Cache.ClearRequest (true);
		}

		public override void Dispose ()
		{
			foreach (object screen in screens)
				if (screen.GetType ().GetField ("validationScale", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (screen) is IConnectableDevice scale)
					BusinessDomain.DeviceManager.DisconnectDevice (scale);
			BusinessDomain.DeviceManager.DisconnectDevices ();
			BusinessDomain.AppConfiguration.Addins.Remove (configType);
			base.Dispose ();
		}

		static void Set (object target, string property, object value) => target.GetType ().GetProperty (property).SetValue (target, value);

		static object Profile (long? scaleId, bool acceptItemsWithoutWeight = true, double minimalWeight = 0.01)
		{
			object profile = Activator.CreateInstance (warehouse.GetType ("KioskSettings"), true);
			Set (profile, "EnableWeightValidation", true);
			Set (profile, "ValidationScaleId", scaleId);
			Set (profile, "AcceptItemsWithoutWeight", acceptItemsWithoutWeight);
			Set (profile, "MinimalAcceptedItemWeight", minimalWeight);
			return profile;
		}

		static RestaurantOrderDetail Line (string name, double quantity, double? weight = null, int tolerance = 0)
		{
			Item item = new Item { Name = name, MUnit = "pcs" }.CommitChanges ();
			if (weight.HasValue)
				new ItemWeightProperty { ItemId = item.Id, Weight = weight.Value, Tolerance = tolerance }.CommitChanges ();
			return new RestaurantOrderDetail { ItemId = item.Id, ItemName = name, MUnitName = "pcs", Quantity = quantity };
		}

		/// <summary>
		/// The order screen stops in its constructor at its watermark's hidden text (TouchScreenMenuTests),
		/// so it is made without it, with the fields its weight check uses, on the profile and an order of
		/// the lines; it connects its validation scale as it does when shown.
		/// </summary>
		object OrderScreen (object profile, params RestaurantOrderDetail [] lines)
		{
			Type type = warehouse.GetType ("RestaurantOrderLayout");
			object screen = FormatterServices.GetUninitializedObject (type);
			GC.SuppressFinalize (screen);
			object session = FormatterServices.GetUninitializedObject (warehouse.GetType ("OrderSession"));
			var order = new RestaurantOrder ();
			foreach (RestaurantOrderDetail line in lines)
				order.Details.Add (line);
			session.GetType ().GetMethod ("SetOrder").Invoke (session, new object [] { order });
			foreach (var field in new (string, object) [] { ("settings", profile), ("session", session), ("scaleReady", new ManualResetEvent (false)), ("scaleLock", new object ()) })
				type.GetField (field.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue (screen, field.Item2);
			screens.Add (screen);
			Call (screen, "ConnectValidationScale");
			return screen;
		}

		static object Call (object target, string method, params object [] args)
		{
			try {
				return target.GetType ().GetMethod (method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke (target, args);
			} catch (TargetInvocationException error) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error.InnerException).Throw ();
				throw;
			}
		}

		static bool Check (object screen, RestaurantOrderDetail line) => (bool) Call (screen, "CheckDetailWeight", line);

		/// <summary>An accepted weight is kept on the line under a hidden property name, where the check stops.</summary>
		static void AssertAccepted (object screen, RestaurantOrderDetail line)
		{
			Exception stop = Assert.ThrowsAny<Exception> (() => Check (screen, line));
			Assert.Contains ("StringDecoder.Decode", stop.StackTrace);
			Assert.Contains ("CheckDetailWeight", stop.StackTrace);
		}

		static void ChooseScale (Dialog dialog, string name, Action<Dialog> thenAnswer = null)
		{
			AnswerNext (chooser => {
				Find<Entry> (chooser, "txtFilter").Text = name;
				Find<Button> (chooser, "btnOK").Click ();
			});
			if (thenAnswer != null)
				AnswerNext (thenAnswer);
			Find<Button> (dialog, "btnWeightValidationScale").Click ();
		}

		// the scale picked in the kiosk profile's weight validation settings is kept with the profile; the order screen weighs a line on it: 4 pieces of 0.25 kg are accepted at 1 kg and refused at 0.5 kg
		[Fact]
		public void TheScaleChosenInTheKioskProfileWeighsTheItemsSold ()
		{
			using (var scale = new FakeScale ()) {
				Device device = DeviceManagerTests.AddDevice ("SerialScaleDriver4", DevicePurpose.ElectronicScale, scale.PortSetting);
				long profileId;
				using (var dialog = (DialogBase) Activator.CreateInstance (warehouse.GetType ("SettingsDialog2"), true)) {
					Widget page = RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Notebook> ().Single ().GetNthPage (0);
					Find<CheckButton> (page, "chkEnableWeightValidation").Active = true;
					AnswerNext (settings => {
						ChooseScale (settings, device.Name);
						Find<Button> (settings, "btnOK").Click ();
					});
					Find<Button> (page, "btnWeightValidationSettings").Click ();
					// OK saves the profile, then stops at the kiosk's configuration, whose settings' names are hidden: at its licence consumer, which the add-in host could not make without it, or at the setting that makes the profile the current one
					Exception stop = Assert.ThrowsAny<Exception> (() => Call (dialog, "btnOK_Click", null, EventArgs.Empty));
					Assert.Contains ("SettingsDialog2.btnOK_Click", stop.StackTrace);
					object saved = Call (page, "GetProfile");
					profileId = (long) saved.GetType ().GetProperty ("Id").GetValue (saved);
				}
				object profile = warehouse.GetType ("KioskSettings").GetMethod ("FindById").Invoke (null, new object [] { profileId });
				Assert.Equal (device.Id, profile.GetType ().GetProperty ("ValidationScaleId").GetValue (profile));

				RestaurantOrderDetail cake = Line ("Cake", 4, 0.25, 5);
				object screen = OrderScreen (profile, cake);
				scale.Weight = 0.5;
				Assert.False (Check (screen, cake));
				scale.Weight = 1;
				AssertAccepted (screen, cake);
				Assert.Equal (2, scale.Polls);
			}
		}

		// the chooser takes only an enabled electronic scale that weighs no items: a disabled scale, one that weighs the items sold and a printer are each refused with a message, and the scale chosen before is dropped
		[Fact]
		public void OnlyAnEnabledScaleThatWeighsNoItemsIsTakenForValidation ()
		{
			Device scale = DeviceManagerTests.AddDevice ("SerialScaleDriver4", DevicePurpose.ElectronicScale, "/dev/ttyS1");
			foreach (var (name, driver, change) in new (string, string, Action<Device>) [] {
				("Off", "SerialScaleDriver4", d => d.Enabled = false), ("Weighing", "SerialScaleDriver4", d => d.MeasureWeight = true), ("Printer", "NarrowPaperDriver", d => { }) }) {
				Device device = DeviceManagerTests.AddDevice (driver, DevicePurpose.ElectronicScale, "/dev/ttyS1");
				device.Name = name;
				change (device);
				device.CommitChanges ();
			}
			object profile = Profile (scale.Id);
			var shown = new List<string> ();
			EventHandler record = (sender, args) => shown.Add (sender.GetType ().Name);
			DialogBase.DialogShown += record;
			try {
				using (var dialog = (DialogBase) Activator.CreateInstance (warehouse.GetType ("WeightValidationDialog"), profile)) {
					foreach (string name in new [] { "Off", "Weighing", "Printer" }) {
						ChooseScale (dialog.DialogControl, name, message => message.Respond (ResponseType.Ok));
					}
					Find<Button> (dialog.DialogControl, "btnOK").Click ();
				}
			} finally {
				DialogBase.DialogShown -= record;
			}
			Assert.Equal (Enumerable.Repeat (new [] { nameof (ChooseEditDevice), nameof (MessageError) }, 3).SelectMany (pair => pair), shown);
			Assert.Null (profile.GetType ().GetProperty ("ValidationScaleId").GetValue (profile));
		}

		// a line of an item of known weight is accepted within the item's tolerance, in percent of the weight expected: 5% of 4 x 0.25 kg takes 1.04 kg and refuses 1.2 kg
		[Fact]
		public void AKnownWeightIsAcceptedWithinTheItemsToleranceInPercent ()
		{
			using (var scale = new FakeScale ()) {
				Device device = DeviceManagerTests.AddDevice ("SerialScaleDriver4", DevicePurpose.ElectronicScale, scale.PortSetting);
				RestaurantOrderDetail cake = Line ("Cake", 4, 0.25, 5);
				object screen = OrderScreen (Profile (device.Id), cake);
				scale.Weight = 1.2;
				Assert.False (Check (screen, cake));
				scale.Weight = 1.04;
				AssertAccepted (screen, cake);
			}
		}

		// an item of no known weight is refused when the profile does not allow its sale, else accepted only above the profile's minimal weight
		[Fact]
		public void AnItemOfNoKnownWeightFollowsTheProfilesChoice ()
		{
			using (var scale = new FakeScale { Weight = 0.3 }) {
				Device device = DeviceManagerTests.AddDevice ("SerialScaleDriver4", DevicePurpose.ElectronicScale, scale.PortSetting);
				RestaurantOrderDetail bread = Line ("Bread", 1);
				object profile = Profile (device.Id, acceptItemsWithoutWeight: false);
				object screen = OrderScreen (profile, bread);
				Assert.False (Check (screen, bread));

				Set (profile, "AcceptItemsWithoutWeight", true);
				Set (profile, "MinimalAcceptedItemWeight", 0.5);
				Assert.False (Check (screen, bread));
				scale.Weight = 0.8;
				AssertAccepted (screen, bread);
			}
		}

		// the whole order (checked when the screen is shown) passes only with nothing else on the scale; with no validation scale every check passes
		[Fact]
		public void TheOrderPassesOnlyWithNothingElseOnTheScale ()
		{
			using (var scale = new FakeScale ()) {
				Device device = DeviceManagerTests.AddDevice ("SerialScaleDriver4", DevicePurpose.ElectronicScale, scale.PortSetting);
				object screen = OrderScreen (Profile (device.Id));
				Assert.True ((bool) Call (screen, "CheckTotalWeight"));
				scale.Weight = 0.2;
				Assert.False ((bool) Call (screen, "CheckTotalWeight"));
			}
			RestaurantOrderDetail cake = Line ("Cake", 1, 0.25, 5);
			Assert.True (Check (OrderScreen (Profile (null), cake), cake));
		}

		// a check still failing when the screen is closed (its Dispose lets go of its refresh first) ends once the scale is cleared, without an error on its thread
		[Fact]
		public void ACheckThatPassesWhileTheScreenClosesEndsWithoutAnError ()
		{
			using (var scale = new FakeScale { Weight = 0.2 }) {
				Device device = DeviceManagerTests.AddDevice ("SerialScaleDriver4", DevicePurpose.ElectronicScale, scale.PortSetting);
				object screen = OrderScreen (Profile (device.Id));
				Type type = screen.GetType ();
				FieldInfo Field (string name) => type.GetField (name, BindingFlags.NonPublic | BindingFlags.Instance);
				Field ("orderList").SetValue (screen, FormatterServices.GetUninitializedObject (Field ("orderList").FieldType));
				Field ("validationSignal").SetValue (screen, new ManualResetEvent (false));
				Field ("refreshDebounce").SetValue (screen, new DebounceHelper (() => { }, 100));
				Call (screen, "ValidateTotalWeight");
				var thread = (Thread) Field ("weightValidationThread").GetValue (screen);
				while (scale.Polls < 1)
					Thread.Sleep (10);
				Field ("refreshDebounce").SetValue (screen, null);
				scale.Weight = 0;
				for (int i = 0; i < 100 && thread.IsAlive && (bool) Field ("isValidatingWeight").GetValue (screen); i++)
					Thread.Sleep (50);
				Assert.True (thread.IsAlive);
				Assert.False ((bool) Field ("isValidatingWeight").GetValue (screen));
				Field ("stopWeightValidation").SetValue (screen, true);
				((ManualResetEvent) Field ("validationSignal").GetValue (screen)).Set ();
				thread.Join ();
			}
		}
	}
}
