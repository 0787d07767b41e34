using System.Reflection;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Fina;
using Warehouse.Sync.Common.Navision;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The Hub's feed services the start-up launcher subscribes: committed sales marked pending
	/// for this workstation and sent by a background worker to the outside system's stand-in on
	/// 127.0.0.1, on SQLite.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class SyncFeedServicesTests : IDisposable
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;
		readonly string database = PresentationTests.ConnectNewDatabase ("sync-feeds");

		public void Dispose ()
		{
			// the services stop their workers when the program leaves the database
			DatabaseTests.Leave (database);
		}

		static Sale CommitSale ()
		{
			Partner partner = new Partner { Code = "C-1", Name = "Buyer" }.CommitChanges ();
			Item soap = new Item { Code = "A-1", Name = "Soap" }.CommitChanges ();
			var sale = new Sale { PartnerId = partner.Id };
			sale.Details.Add (new SaleDetail { ItemId = soap.Id, ItemName = "Soap", Quantity = 2, PriceOut = 5 });
			sale.Payments.Add (new Payment { Mode = PaymentMode.Due, Quantity = 10, TypeId = 1 });
			// saved as the sale page saves it: the sale, then its payments
			sale.CommitChanges ();
			return sale;
		}

		static bool WaitFor (Func<bool> done)
		{
			for (int i = 0; i < 200 && !done (); i++)
				Thread.Sleep (100);
			return done ();
		}

		[Fact]
		public void TheNavisionFeedSendsACommittedSaleOnceAndMarksItSent ()
		{
			using var stub = new NavisionStub ("nav", "secret");
			ServiceHelper.SetServiceEnabled (ServiceType.NavisionConnector, true);
			ServiceHelper.SetServiceConfigured (ServiceType.NavisionConnector, true);
			new NavisionConnectorSettings { EndpointUrl = stub.Url + "/", Username = "nav", Password = "secret" }.SetInLocalConfig ();
			warehouse.GetType ("NavisionSyncService").GetMethod ("Subscribe").Invoke (null, null);
			// the worker starts once the workstation is set up on the database
			Assert.True (BusinessDomain.OnDatabaseConnected ());

			Sale sale = CommitSale ();
			Assert.True (WaitFor (() => sale.GetStringPropertyValue (OperationProperty.SectionNameNav) != null));
			Assert.Equal (sale.FormattedOperationNumber, (string) stub.Headers.Values.Single () ["No"]);
			Assert.Equal ("A-1", (string) stub.Lines.Values.Single () ["No"]);
			// pending for this workstation, and sent
			Assert.Equal (BusinessDomain.CurrentWorkstation.Id, sale.GetIntPropertyValue (OperationProperty.SectionNameSync));
		}

		[Fact]
		public void TheFinaFeedPostsACommittedSaleWithItsCustomerProductAndPayments ()
		{
			using var stub = new FinaStub ("fina", "secret", "Cashier", "Register 1");
			ServiceHelper.SetServiceEnabled (ServiceType.FinaConnector, true);
			ServiceHelper.SetServiceConfigured (ServiceType.FinaConnector, true);
			Warehouse.Data.DataHelper.ProductName ??= "MineLor";
			new FinaConnectorSettings { ApiUrl = stub.Url, Username = "fina", Password = "secret" }.SetInLocalConfig ();
			warehouse.GetType ("FinaSyncService").GetMethod ("SubscribeEvents").Invoke (null, null);
			Assert.True (BusinessDomain.OnDatabaseConnected ());

			Sale sale = CommitSale ();
			Assert.True (WaitFor (() => sale.GetStringPropertyValue ("Status") == FinaConnector.SENT_STATUS));
			var document = stub.Posted ["sale_documents"].Single ();
			Assert.Equal ((sale.Id, 10m), ((long) document ["num"], (decimal) document ["amount"]));
			// the customer and the product are added first, under the partner's and the item's codes
			Assert.Equal ((int) stub.Posted ["customers"].Single () ["id"], (int) document ["customer"]);
			Assert.Equal ("A-1", (string) stub.Posted ["products"].Single () ["code"]);
			// the cash payment is posted against the document, to the first cash register
			var payment = stub.Posted ["payments"].Single ();
			Assert.Equal (((int) document ["id"], 10m, (int) stub.Posted ["cashes"].Single () ["id"]), ((int) payment ["ref_id"], (decimal) payment ["amount"], (int) payment ["pay_type_id"]));
			Assert.Equal ((long) document ["id"], sale.GetIntPropertyValue ("FinaDocId"));
		}
	}
}
