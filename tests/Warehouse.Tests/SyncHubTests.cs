using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The Hub add-in (003): the support information of the group's dealer, from the sync
	/// settings.
	/// </summary>
	public class SyncHubTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static SyncHubTests ()
		{
			Application.Init ();
		}

		static T Field<T> (object dialog, string name) =>
			(T) dialog.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (dialog);

		static object SyncSettings (params (string name, object value) [] values)
		{
			var config = new InMemoryConfigurationHolder ();
			BusinessDomain.AppConfiguration = config;
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "sync-hub-addins"));
			object settings = config.Addins [warehouse.GetType ("SyncConfiguration")];
			foreach (var (name, value) in values)
				settings.GetType ().GetProperty (name).SetValue (settings, value);
			return settings;
		}

		[Fact]
		public void SupportInformationShowsTheDealersContactsAndHidesTheButtonsOfThoseNotSet ()
		{
			SyncSettings (("ICSupportCompany", "Dealer Ltd"), ("ICSupportTelephone", "+359 2 123"), ("ICSupportEmail", ""),
				("ICSupportCoordsLat", 42.69), ("ICSupportCoordsLon", 23.32));

			var dialog = (IDisposable) Activator.CreateInstance (warehouse.GetType ("SupportInformationDialog"));
			using (dialog) {
				Assert.Equal ("Support Information", Field<Dialog> (dialog, "dlgSupportInformation").Title);
				Assert.Contains ("Dealer Ltd", ((WrapLabel) Field<Alignment> (dialog, "algCompanyName").Child).Markup);
				Assert.Equal ("+359 2 123", Field<Label> (dialog, "lblTelephoneValue").Text);
				Assert.False (Field<Button> (dialog, "btnEmail").Visible);
				// no address: the coordinates stand in its place, and the button opens the map at them
				Assert.Contains ("Lat: 42.69, Lon: 23.32", ((WrapLabel) Field<Alignment> (dialog, "algAddressValue").Child).Markup);
				Assert.True (Field<Button> (dialog, "btnAddress").Visible);
			}
		}
	}
}
