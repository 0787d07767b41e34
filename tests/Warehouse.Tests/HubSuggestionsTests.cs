using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Suggestion;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The Hub's cloud lookups offered where an item or partner is not found, read at
	/// /Warehouse/Business/Suggestion/* (BusinessDomain.SuggestionProviders and
	/// SuggestionPropertyProviders).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class HubSuggestionsTests : IDisposable
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;
		readonly ConfigurationHolder formerConfiguration = BusinessDomain.AppConfiguration;

		public HubSuggestionsTests ()
		{
			BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "hub-suggestions-addins"));
			// the notice presenter the Hub's start registers as the lookups' icon provider
			warehouse.GetType ("LimitationNoticePresenter").GetMethod ("Register").Invoke (null, null);
		}

		public void Dispose () => BusinessDomain.AppConfiguration = formerConfiguration;

		[Fact]
		public void ThePartnerLookupIsOfferedForATaxNumberOrCompanyIdAndWithoutAReplicaFindsNothing ()
		{
			SuggestionPropertyProvider lookup = BusinessDomain.SuggestionPropertyProviders.Single (p => p.GetType ().Name == "PartnerSuggestionProvider");
			Assert.True (lookup.CheckAvailableForProperty ("TaxNumber", SuggestionEntityType.Partner));
			Assert.True (lookup.CheckAvailableForProperty ("Bulstat", SuggestionEntityType.Partner));
			Assert.False (lookup.CheckAvailableForProperty ("Name", SuggestionEntityType.Partner));
			Assert.False (lookup.CheckAvailableForProperty ("TaxNumber", SuggestionEntityType.Item));

			// no Hub replica: no lookup is made and nothing is handed back
			object found = null;
			lookup.GetSuggestedEntityByProperty ("BG123456789", entity => found = entity);
			Assert.Null (found);
		}

		[Fact]
		public void TheCompanyLookupStopsAtItsHiddenPropertyNames ()
		{
			SuggestionPropertyProvider lookup = BusinessDomain.SuggestionPropertyProviders.Single (p => p.GetType ().Name == "CompanyByPropertyProvider");
			Assert.False (lookup.CheckAvailableForProperty ("TaxNumber", SuggestionEntityType.Partner));
			Assert.Contains ("StringResources", Assert.ThrowsAny<Exception> (() => lookup.CheckAvailableForProperty ("TaxNumber", SuggestionEntityType.Client)).StackTrace);
		}

		[Fact]
		public void ThePartnerLookupByCodeIsOfferedForAMostlyDigitsTextAndWithoutAReplicaAddsNoEntry ()
		{
			SuggestionProvider lookup = BusinessDomain.SuggestionProviders.Single (p => p.GetType ().Name == "FindMissingPartnerSuggestion");
			Assert.True (lookup.CheckAvailableFor ("BG204567890", null, SuggestionEntityType.Partner));
			Assert.False (lookup.CheckAvailableFor ("Trade Ltd 5", null, SuggestionEntityType.Partner));
			Assert.False (lookup.CheckAvailableFor ("204567890", null, SuggestionEntityType.Item));
			Assert.DoesNotContain (lookup.GetSuggestions ("204567890", null, null, Warehouse.Data.OperationType.Purchase, Warehouse.Business.Entities.PriceGroup.RetailPrice), e => e.OnAutoImport != null);
		}

		[Fact]
		public void TheItemLookupIsOfferedForA13Or14DigitBarcodeAndWithoutAReplicaOffersTheHub ()
		{
			SuggestionProvider lookup = BusinessDomain.SuggestionProviders.Single (p => p.GetType ().Name == "FindMissingEntitySuggestion");
			Assert.True (lookup.CheckAvailableFor ("4006381333931", null, SuggestionEntityType.Item));
			Assert.False (lookup.CheckAvailableFor ("400638133393", null, SuggestionEntityType.Item));
			Assert.False (lookup.CheckAvailableFor ("4006381333931", null, SuggestionEntityType.Partner));

			// no Hub replica: one entry, which tells of the Hub and hands nothing on
			SuggestionEntity entry = Assert.Single (lookup.GetSuggestions ("4006381333931", null, null, Warehouse.Data.OperationType.Sale, Warehouse.Business.Entities.PriceGroup.RetailPrice));
			Assert.Equal ("Sync.PendingData.NoLicense", entry.Title);
			Assert.StartsWith ("Install ", entry.LongValue);
			Assert.False (entry.BeforeSuggested (entry));
			Assert.Null (entry.OnSuggestedArgs);
		}
	}
}
