using System;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's fiscal device on its REST service (FiscalDeviceDriver, "Obrarix Rest API", a sales data
    /// controller) on the stand-in service, which the device's network address and port point it at.
    /// It works only with a Bulgarian database and, unlicensed, signs documents under 10 only.
    /// </summary>
    public class FiscalDeviceDriverTests : UnlicensedTests
    {
        static readonly FieldInfo workflow = typeof (BusinessDomain).GetField ("workflowManager", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void ASaleIsSignedByTheServiceWithItsItemsRegisteredFirstAndABulgarianDatabaseIsRequired ()
        {
            database = PresentationTests.ConnectNewDatabase ("fiscal-rest");
            var driver = (ISalesDataController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("FiscalDeviceDriver"), true);
            using (var service = new FiscalRestApiStub ("user", "secret")) {
                var parameters = new ConnectParametersCollection { [ConnectParameters.NetworkAddress] = "http://127.0.0.1", [ConnectParameters.Port] = service.Port,
                    [ConnectParameters.Username] = "user", [ConnectParameters.Password] = "secret" };
                Assert.Throws<HardwareErrorException> (() => driver.Connect (parameters));
                try {
                    BusinessDomain.AppConfiguration.LocalizationCode = "bg";
                    workflow.SetValue (null, null);
                    driver.Connect (parameters);

                    Item bread = new Item { Name = "Bread", Name2 = "Хляб", RetailPrice = 1.5, VatGroupId = 1 }.CommitChanges ();
                    var sale = new Sale ();
                    sale.AddNewDetail ().ItemEvaluate (bread);
                    sale.Details [0].Quantity = 2;
                    sale.Commit ();
                    // a second device of this driver that disconnects leaves this one working
                    var other = (ISalesDataController) Activator.CreateInstance (driver.GetType (), true);
                    other.Connect (parameters);
                    other.Disconnect ();
                    driver.SignSale (sale, new BindList<Payment> ());

                    // the item got its code on the service before the receipt named it
                    Assert.Equal ("CAT1", Item.GetById (bread.Id).Catalog3);
                    var receipt = service.Receipts.Single ();
                    Assert.Equal (("SALE" + sale.Id, "CAT1"), ((string) receipt ["traderInvoiceNo"], (string) receipt ["salesItems"] [0] ["itemCode"]));
                    Assert.Equal (("1", "SCDC-127"), (sale.Signature.ReceiptVerificationCode, sale.Signature.DeviceId));

                    // unlicensed, a document of 10 or more is refused before it reaches the service
                    sale.Details [0].Quantity = 10;
                    Assert.Throws<HardwareErrorException> (() => driver.SignSale (sale, new BindList<Payment> ()));
                    Assert.Single (service.Receipts);
                } finally {
                    driver.Disconnect ();
                    BusinessDomain.AppConfiguration.LocalizationCode = string.Empty;
                    workflow.SetValue (null, null);
                }
            }
        }
    }
}
