using System;
using System.Reflection;
using Warehouse.Business;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's IconSaveCustomizer at /Warehouse/Business/DBCustomizer, which puts the touch screen's
	/// default layout in each new database.
	/// </summary>
	public class IconSaveCustomizerTests : UnlicensedTests
	{
		// the host finds the customizer among the new database's customizers; its default layout (DatabaseSeeder's entities) is named by hidden strings, so it stops as it is made
		[Fact]
		public void TheNewDatabasesLayoutStopsAtTheSeedersHiddenNames ()
		{
			database = PresentationTests.ConnectNewDatabase ("icon-save-customizer");
			Mono.Addins.ExtensionNode node = null;
			foreach (Mono.Addins.TypeExtensionNode candidate in Mono.Addins.AddinManager.GetExtensionNodes ("/Warehouse/Business/DBCustomizer"))
				if (candidate.Type.Name == "IconSaveCustomizer")
					node = candidate;
			Assert.NotNull (node);

			Exception stop = Assert.ThrowsAny<Exception> (() => ((Mono.Addins.TypeExtensionNode) node).CreateInstance ());
			Assert.Contains ("at DatabaseSeeder..cctor", stop.ToString ());
			Assert.Contains ("StringDecoder.Decode", stop.ToString ());
		}
	}
}
