using System;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's kiosk screens on their profile (KioskSettings): the card screen's messages in the guest's
	/// language, and the kiosk's licence consumer, which without a licence allows no finishing.
	/// </summary>
	public class KioskLayoutsTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		// the card screen asks for the card in the guest's language where the profile has a text for it, else in its own text
		[Fact]
		public void TheCardScreenAsksForTheCardInTheGuestsLanguage ()
		{
			database = PresentationTests.ConnectNewDatabase ("kiosk-card-screen");
			Gtk.Application.Init ();
			Type settingsType = warehouse.GetType ("KioskSettings");
			object settings = Activator.CreateInstance (settingsType, true);
			settingsType.GetProperty ("CustomClientCardMainMessage").SetValue (settings, "Your card, please");
			settingsType.GetProperty ("CustomClientCardLocalizationString").SetValue (settings, "{\"CustomClientCardMainMessage\":{\"de\":\"Ihre Karte, bitte\"}}");
			// a kiosk session starts at a hidden name, so the screen is given one made without it
			Type sessionType = warehouse.GetType ("OrderSession");
			Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (sessionType, settings));
			object session = System.Runtime.Serialization.FormatterServices.GetUninitializedObject (sessionType);
			Type layoutType = warehouse.GetType ("CardPaymentLayout");
			object layout = Activator.CreateInstance (layoutType, settings, session);
			object message = layoutType.GetField ("pedir", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (layout);

			string Shown (string language)
			{
				session.GetType ().GetMethod ("SetLanguage").Invoke (session, new object [] { language });
				// shown as the kiosk shows its screens, and hidden again, so that it stops reading the card reader
				layoutType.GetMethod ("OnLayoutShown").Invoke (layout, null);
				layoutType.GetMethod ("OnLayoutHidden").Invoke (layout, null);
				return (string) message.GetType ().GetProperty ("Text").GetValue (message);
			}
			Assert.Equal ("Ihre Karte, bitte", Shown ("de"));
			Assert.Equal ("Your card, please", Shown ("fr"));
			((IDisposable) layout).Dispose ();
		}

		// the kiosk's licence consumer reads the kiosk's settings, which stop at their hidden names in the program; handed them, without a licence it licenses no way of finishing an order
		[Fact]
		public void WithoutALicenceTheKioskFinishesNoOrder ()
		{
			database = PresentationTests.ConnectNewDatabase ("kiosk-licence");
			Type consumerType = warehouse.GetType ("KioskFinishingLicense");
			Type configType = warehouse.GetType ("KioskConfiguration");
			BusinessDomain.AppConfiguration.Addins.Remove (configType);
			Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (consumerType, true));

			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) Activator.CreateInstance (configType, true);
			try {
				var kiosk = (ILicenseConsumer) Activator.CreateInstance (consumerType, true);
				Assert.Equal (LicenseConsumerStatus.Invalid, kiosk.Status);
				Assert.Equal (LicenseConsumerStatus.Invalid, consumerType.GetMethod ("GetOrderStatus").Invoke (kiosk, null));
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (configType);
			}
		}
	}
}
