using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's loyalty provider (LoyaltyDiscountProvider) against the stand-in loyalty service that
	/// its address setting points it at: a member's card, the discount it offers, and the rule it
	/// gives the sale.
	/// </summary>
	public class LoyaltyDiscountProviderTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static object Call (object target, string name, params object [] args) =>
			target.GetType ().GetMethod (name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke (target, args);

		// a member's card is the loyalty partner's; the member's discount is offered, applied and lowers the sale's lines
		[Fact]
		public void AMembersCardGivesTheLoyaltyPartnerAndItsDiscountLowersTheSale ()
		{
			database = PresentationTests.ConnectNewDatabase ("loyalty-provider");
			BusinessDomain.AppConfiguration = new ConfigurationProvider (); // the add-in's settings are read off the program's provider
			using var service = new LoyaltyServiceStub ("till-1", "a-password-of-the-first-till-of-the-shop");
			service.AddMember ("CARD-7", "M-7", 120, new { name = "Ten off", discountCode = "D10", category = "PayWithPoints", value = 10, loyaltyPoints = 50 });
			Partner member = new Partner { Name = "Loyalty members" }.CommitChanges ();
			Item coffee = new Item { Name = "Coffee", RetailPrice = 20 }.CommitChanges ();
			Type configType = warehouse.GetType ("TouchScreenConfig");
			object config = Activator.CreateInstance (configType, true);
			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) config;
			foreach ((string name, object value) in new (string, object) [] { ("LoyaltyProviderUrl", service.Url), ("LoyaltyProviderUserName", "till-1"),
				("LoyaltyProviderPassword", "a-password-of-the-first-till-of-the-shop"), ("LoyaltyProviderPartnerId", member.Id) })
				configType.GetProperty (name).SetValue (config, value);

			object loyalty = Activator.CreateInstance (warehouse.GetType ("LoyaltyDiscountProvider"), true);
			Call (loyalty, "Initialize");
			try {
				Assert.Null (Call (loyalty, "FindPartnerByCard", "CARD-0"));
				var partner = (Partner) Call (loyalty, "FindPartnerByCard", "CARD-7");
				Assert.Equal (member.Id, partner.Id);

				var sale = new Sale { PartnerId = member.Id, Date = BusinessDomain.Today };
				SaleDetail line = sale.AddNewDetail ();
				line.ItemEvaluate (coffee);
				line.Quantity = 1;
				Call (loyalty, "ApplyPartner", sale, partner);
				Assert.Equal ("M-7", (string) JObject.Parse (sale.GetStringPropertyValue ("LoyaltyProperty")) ["Id"]);

				// the offered discount's label is made with a hidden string, so the list stops there; the option is the discount's code
				var hidden = Assert.Throws<TargetInvocationException> (() => Call (loyalty, "GetLoyaltyLines", sale));
				Assert.Contains ("StringDecoder.Decode", hidden.InnerException.StackTrace);
				object option = Activator.CreateInstance (warehouse.GetType ("LoyaltyOption"), true);
				Call (option, "SetCode", "D10");
				Call (loyalty, "AddLoyaltyLine", sale, option);
				Assert.Equal (new [] { "D10" }, JObject.Parse (sale.GetStringPropertyValue ("LoyaltyProperty")) ["AppliedDiscounts"].ToObject<string []> ());

				// the discount's rule comes through PriceRule's rules for the operation: 10 percent off the line
				Assert.True (PriceRule.ApplyBeforeOperationSaved (sale, null, false, null));
				Assert.Equal (18, line.PriceOut, 2);
			} finally {
				Call (loyalty, "Release");
				BusinessDomain.AppConfiguration.Addins.Remove (configType);
			}
			// nothing stays subscribed: the sale's lines keep their price
			var other = new Sale { PartnerId = member.Id, Date = BusinessDomain.Today };
			other.AddNewDetail ().ItemEvaluate (coffee);
			other.SetPropertyValue ("LoyaltyProperty", "{\"Id\":\"M-7\",\"AppliedDiscounts\":[\"D10\"]}");
			Assert.False (PriceRule.ApplyBeforeOperationSaved (other, null, false, null));
		}

		// the card of a member whose sale of the day was finalized with no discount is applied again: the new sale takes the member
		[Fact]
		public void AMembersCardIsAppliedAfterTheDaysSaleWithNoDiscount ()
		{
			database = PresentationTests.ConnectNewDatabase ("loyalty-provider-again");
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			using var service = new LoyaltyServiceStub ("till-1", "a-password-of-the-first-till-of-the-shop");
			service.AddMember ("CARD-7", "M-7", 120, new { name = "Ten off", discountCode = "D10", category = "PayWithPoints", value = 10, loyaltyPoints = 50 });
			Partner member = new Partner { Name = "Loyalty members" }.CommitChanges ();
			new OperationProperty { OperationType = Warehouse.Data.OperationType.Sale, OperationNumber = 1, Key = "LoyaltyProperty",
				StringValue = "{\"Id\":\"M-7\",\"Status\":\"Finalize\",\"AppliedDiscounts\":null,\"AppliedCoupons\":null}" }.CommitChanges ();
			Type configType = warehouse.GetType ("TouchScreenConfig");
			object config = Activator.CreateInstance (configType, true);
			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) config;
			foreach ((string name, object value) in new (string, object) [] { ("LoyaltyProviderUrl", service.Url), ("LoyaltyProviderUserName", "till-1"),
				("LoyaltyProviderPassword", "a-password-of-the-first-till-of-the-shop"), ("LoyaltyProviderPartnerId", member.Id) })
				configType.GetProperty (name).SetValue (config, value);

			object loyalty = Activator.CreateInstance (warehouse.GetType ("LoyaltyDiscountProvider"), true);
			Call (loyalty, "Initialize");
			try {
				var sale = new Sale { PartnerId = member.Id, Date = BusinessDomain.Today };
				Call (loyalty, "ApplyPartner", sale, (Partner) Call (loyalty, "FindPartnerByCard", "CARD-7"));
				Assert.Equal ("M-7", (string) JObject.Parse (sale.GetStringPropertyValue ("LoyaltyProperty")) ["Id"]);
			} finally {
				Call (loyalty, "Release");
				BusinessDomain.AppConfiguration.Addins.Remove (configType);
			}
		}
	}
}
