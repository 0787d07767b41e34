using Warehouse.Business;
using Warehouse.Sync.Common;

/// <summary>
/// The names the group's services table gives its pictures, texts and buttons.
/// </summary>
sealed partial class ServiceGroupTable
{
	/// <summary>The access at or above which a user may open and switch the group's services.</summary>
	static class LicenseLevel
	{
		public const GroupAccessLevel Limited = GroupAccessLevel.Manager;
	}

	const string imageExchangers = "Icons.Exchangers";
	const string imageMessage = "Icons.Message";
	const string resolveClass = "question.png";
	const string formatBold = "{0}";
	const string dataName = "Service";
	const string Category = "Hub";
	static readonly string beta = " " + Translator.GetString("(beta)");
}
