using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Hardware.Obrarix.Tanzania;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's FDMP driver (ObrarixTanzaniaDriver, a sales data controller) on the stand-in CashAPI. Its
    /// connect builds the service's address with hidden strings and stops there, so the test hands the
    /// driver its client and the registration the service answers, as the connect would.
    /// </summary>
    public class ObrarixTanzaniaDriverTests : UnlicensedTests
    {
        [Fact]
        public void ASaleIsSentToTheCashApiWithItsSaleTypeAndTaxCodesARefusedOneFailsAndTheDayReportIsPrinted ()
        {
            database = PresentationTests.ConnectNewDatabase ("obrarix-tanzania");
            Type type = typeof (BusinessDomain).Assembly.GetType ("ObrarixTanzaniaDriver");
            var driver = (ISalesDataController) Activator.CreateInstance (type, true);
            using (var service = new CashApiStub ("cashier", "secret")) {
                Assert.ThrowsAny<Exception> (() => driver.Connect (new ConnectParametersCollection { [ConnectParameters.Address] = "127.0.0.1",
                    [ConnectParameters.Port] = new Uri (service.Url).Port, [ConnectParameters.Username] = "cashier", [ConnectParameters.Password] = "secret", [ConnectParameters.Path] = "" }));
                object client = Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("DeviceHttpClient"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object [] { service.Url, "cashier", "secret" }, null);
                type.GetField ("_client", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (driver, client);
                string info = (string) client.GetType ().GetMethod ("GetText").Invoke (client, null);
                type.GetField ("_registrationInfo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (driver, JsonConvert.DeserializeObject<RegistrationResponse> (info));
                try {
                    VATGroup vat = new VATGroup { Name = "18%", Code = "A", VatValue = 18 }.CommitChanges ();
                    Item coffee = new Item { Name = "Coffee", RetailPrice = 10, VatGroupId = vat.Id }.CommitChanges ();
                    var sale = new Sale ();
                    sale.AddNewDetail ().ItemEvaluate (coffee);
                    sale.Details [0].Quantity = 2;
                    sale.Commit ();
                    PaymentType mobile = new PaymentType { Name = "M-Pesa", BaseType = BasePaymentType.PBT_Odd }.CommitChanges ();
                    var payments = new BindList<Payment> { new Payment (sale, PaymentMode.Paid) { Quantity = 5, TypeId = (int) BasePaymentType.Cash },
                        new Payment (sale, PaymentMode.Paid) { Quantity = 15, TypeId = (int) mobile.Id } };
                    driver.SignSale (sale, payments);

                    // the largest payment names the sale type; each line carries its VAT group's code
                    var receipt = service.Receipts.Single ();
                    Assert.Equal (("mobilemoney", "A", "Coffee", 2m), ((string) receipt ["paymentType"], (string) receipt ["salesItems"] [0] ["taxCode"],
                        (string) receipt ["salesItems"] [0] ["name"], (decimal) receipt ["salesItems"] [0] ["qty"]));
                    Assert.Equal (sale.Id.ToString (), (string) receipt ["traderInvoiceNo"]);
                    Assert.Equal ((1L, "10TZ200", "200"), (sale.Signature.ReceiptId, sale.Signature.DeviceId, sale.Signature.CompanyNumber));

                    // a line whose VAT group has a code the service does not know is refused, and the sale keeps its signature
                    vat.Code = "Z";
                    vat.CommitChanges ();
                    sale.Details [0].VatGroup = vat;
                    Assert.Throws<HardwareErrorException> (() => driver.SignSale (sale, payments));
                    Assert.Single (service.Receipts);
                    Assert.Equal (1L, sale.Signature.ReceiptId);

                    ((ICashReceiptPrinterController) driver).DailyZReport (true, out string zNumber, out var sums);
                    Assert.Equal (1, service.Printed);
                } finally {
                    driver.Disconnect ();
                }
            }
        }
    }
}
