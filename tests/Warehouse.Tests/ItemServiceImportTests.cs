using System.Linq;
using Warehouse.Business;
using Item = Warehouse.Business.Entities.Item;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The items brought from RS.GE waybills and METRO invoices (RsGeWaybillImporter, MetroMarsDataImporter at
	/// /Warehouse/Business/Exchange), over a SQLite database, unlicensed.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class ItemServiceImportTests
	{
		// unlicensed, the import is refused before it asks its period, its refusal's message stopping at a hidden string
		[Theory]
		[InlineData ("RsGeWaybillImporter")]
		[InlineData ("MetroMarsDataImporter")]
		public void TheItemsImportIsRefusedUnlicensedBeforeItAsksItsPeriod (string importerClass) => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "item-service-import-addins"));
			var importer = BusinessDomain.DataImporters.Single (i => i.GetType ().Name == importerClass);
			Assert.True (importer.SupportsType (typeof (Item)));
			string error = Assert.ThrowsAny<System.Exception> (() => importer.Import (new ImportSettings (), out object [] none)).ToString ();
			Assert.Contains ("ResourceStrings", error);
			Assert.DoesNotContain ("MessageComboBox", error);
			Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM goods"));
		});
	}
}
