using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Hardware.Obrarix.Tanzania;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's Tanzanian online fiscal device (TanzaniaVfdDriver) on the stand-in tax service, which the
    /// TanzaniaVFDServiceUrl setting points it at. The device is known by its certificate, found in the
    /// user's store by its thumbprint; Mono's store keeps no private key, so the receipts and reports it
    /// signs itself are not sent here, and the test hands it a kept registration and a kept signed report.
    /// </summary>
    public class TanzaniaVfdDriverTests : UnlicensedTests
    {
        // a self-signed certificate of the test's own (public part only)
        const string Certificate = "MIIBfTCCASOgAwIBAgIULH2+NRhlWmSnOkN/AZGxaAw5gCswCgYIKoZIzj0EAwIwEzERMA8GA1UEAwwIVkZEIHRlc3QwIBcNMjYxMjE0MjEzNDA4WhgPMjEyNjExMjAyMTM0MDhaMBMxETAPBgNVBAMMCFZGRCB0ZXN0MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEQcXTuqVBecTZ7T5ujTxQvjhAVyoUzTDmOZS48hU5RgFkNybo0vG2UHSJxrJvbqTETU9M3LtOI3eIf9xt5wGDcKNTMFEwHQYDVR0OBBYEFGtXzbDTTfTVUhnkhkO9CMroAXjiMB8GA1UdIwQYMBaAFGtXzbDTTfTVUhnkhkO9CMroAXjiMA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSAAwRQIhAPsevjIgZauXhdL+YkLepnflP0+kLqMG+8nmlSCYiAeFAiBWOT+7qU3Pyofh724OZOb5njkOBh0HcEXX2RS1eLoAcA==";

        [Fact]
        public void ASaleIsSignedAndQueuedTheKeptZReportsAreConfirmedUntilOneIsRefusedAndDeletingTheDeviceDropsItsRegistration ()
        {
            database = PresentationTests.ConnectNewDatabase ("tanzania-vfd");
            var certificate = new X509Certificate2 (Convert.FromBase64String (Certificate));
            var store = new X509Store (StoreName.My, StoreLocation.CurrentUser);
            store.Open (OpenFlags.ReadWrite);
            store.Add (certificate);
            var messages = new List<string> ();
            EventHandler<MessageEventArgs> collect = (sender, args) => messages.Add (args.Message);
            BusinessDomain.ErrorMessage += collect;
            IConnectableDevice driver = null;
            using (var service = new TanzaniaVfdServiceStub ()) {
                try {
                    BusinessDomain.AppConfiguration.TanzaniaVFDServiceUrl = service.Url;
                    service.AddUser ("vfd100", "secret");
                    new RegistrationResponse { AckCode = "0", Serial = "10TZ100", ReceiptCode = "RC", TIN = "100", UserName = "vfd100", Password = "secret" }
                        .CommitChanges (certificate.Thumbprint);
                    // two reports the driver signed before: the service takes the first and refuses the unsigned second
                    InternalLogEntry.AddNew ("Z report #10TZ100/20261212/" + certificate.SerialNumber + "/<EFDMS><Z><EFDSerial>10TZ100</EFDSerial><EFDSeq>20261212</EFDSeq></Z><EFDMS_SIGNATURE>c2ln</EFDMS_SIGNATURE></EFDMS>");
                    InternalLogEntry.AddNew ("Z report #10TZ100/20261213/" + certificate.SerialNumber + "/<EFDMS><Z><EFDSerial>10TZ100</EFDSerial><EFDSeq>20261213</EFDSeq></Z><EFDMS_SIGNATURE /></EFDMS>");

                    var device = new Device { Name = "VFD", Enabled = true, Driver = "TanzaniaVfdDriver", Purpose = DevicePurpose.SalesDataController,
                        Parameters = { [ConnectParameters.DeviceSerial] = certificate.Thumbprint, [ConnectParameters.ManufacturerPSSerial] = "M1", [ConnectParameters.ProviderPSSerial] = "100" } };
                    device.CommitChanges ();
                    driver = BusinessDomain.DeviceManager.ConnectDevice (device);

                    for (int i = 0; i < 100 && service.ZReports.Count == 0; i++)
                        Thread.Sleep (100);
                    Assert.Equal ("20261212", (string) service.ZReports.Single ().Element ("Z").Element ("EFDSeq"));
                    Thread.Sleep (500);
                    Assert.Equal (new [] { "20261213" }, InternalLogEntry.GetAll ("Z report #10TZ100/").Select (e => e.Message.Split ('/') [1]));
                    Assert.NotNull (Counters.Load (RegistrationResponse.Load (certificate.Thumbprint)).LastZReportSent);

                    new VATGroup { Name = "18%", VatValue = 18 }.CommitChanges ();
                    Item coffee = new Item { Name = "Coffee", RetailPrice = 10, VatGroupId = 2 }.CommitChanges ();
                    var sale = new Sale ();
                    sale.AddNewDetail ().ItemEvaluate (coffee);
                    sale.Details [0].Quantity = 2;
                    sale.Commit ();
                    var payments = new BindList<Payment> { new Payment (sale, PaymentMode.Paid) { Quantity = 30, TypeId = (int) BasePaymentType.Cash } };
                    sale.Payments.AddRange (payments);
                    ((ISalesDataController) driver).SignSale (sale, payments);

                    // the change is taken out of the payment; the receipt waits for the worker as approved under the device's next number
                    Assert.Equal (23.6, payments [0].Quantity, 2);
                    ECRReceipt receipt = ECRReceipt.Get (null, null, "10TZ100", "APPROVED", null, null, null).Single ();
                    Assert.Equal ((1L, "RC1", sale.Id), (receipt.ReceiptId, receipt.ECRReceiptID, receipt.OperationId));
                    // its description gives back the daily number and the time that its upload is built from
                    Assert.True (Counters.TryGetReceiptCounters (receipt, out string daily, out _, out DateTime time), receipt.Description);
                    Assert.Equal (("1", sale.TimeStamp.ToString ("s")), (daily, time.ToString ("s")));
                    Assert.Equal (("RC1", 1L), (sale.Signature.ReceiptVerificationCode, sale.Signature.DailyReceiptId));
                    Assert.Equal (2, Operation.CreateNewFiscalSaleId ("10TZ100"));

                    ((ICashReceiptPrinterController) driver).GetStatus ();
                    Assert.Contains ("Device status = AVAIL", messages.Single ());
                    Assert.Contains ("Count of approved receipts = 1", messages.Single ());

                    // deleting the device removes the registration the driver kept for it
                    BusinessDomain.DeviceManager.DisconnectDevice (driver);
                    driver = null;
                    Device.Delete (device.Id);
                    Assert.Null (RegistrationResponse.Load (certificate.Thumbprint));
                } finally {
                    if (driver != null)
                        BusinessDomain.DeviceManager.DisconnectDevice (driver);
                    BusinessDomain.ErrorMessage -= collect;
                    BusinessDomain.AppConfiguration.TanzaniaVFDServiceUrl = string.Empty;
                    store.Remove (certificate);
                    store.Close ();
                }
            }
        }
    }
}
