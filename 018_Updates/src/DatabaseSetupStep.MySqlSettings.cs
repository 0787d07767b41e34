using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;

/// <summary>
/// The other half of the database choice step (DatabaseSetupStep.cs): the background job that, when MySQL
/// was chosen and no server was found on the Internet, asks for the password of the configured
/// user of the configured server (this computer's, by default), checks that it connects, and with
/// "Configure the database server now" makes the program's database there (CreateDb). The
/// settings are kept only when all of that works; else the step fails.
/// </summary>
sealed partial class DatabaseSetupStep
{
	private void AskForMySqlSettings ()
	{
		ConfigurationHolder appConfig = BusinessDomain.AppConfiguration;
		string provider = typeof (Warehouse.Data.MySQL.DataProvider).FullName;
		string password = null;
		ComponentHelper.Invoke (() => {
			using (var entry = new MessageEntry (Title, null, string.Format (Translator.GetString ("Password of the user \"{0}\" of the database server {1}:"), appConfig.DbUser, appConfig.DbServer)))
				if (entry.Run () == ResponseType.Ok)
					password = entry.Text;
		});

		dbServer = appConfig.DbServer;
		dbPort = appConfig.DbServerPort;
		dbUser = appConfig.DbUser;
		dbPassword = password;
		bool ready = password != null && BusinessDomain.TryConnect (provider, dbServer, dbPort, dbUser, dbPassword, string.Empty) &&
			(!configureMySqlNow || CreateDb (DataHelper.ProductName));
		ComponentHelper.Invoke (() => {
			if (!ready) {
				if (password != null)
					MessageError.ShowDialog (string.Format (Translator.GetString ("Cannot connect to the database server {0}!"), dbServer));
				ChangeStatus (StepStatus.Failed);
				return;
			}
			appConfig.DbProvider = provider;
			appConfig.DbPassword = dbPassword;
		});
	}
}
