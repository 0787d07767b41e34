using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Server;
using Warehouse.Server.Authentication;
using Warehouse.Server.Helpers;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The servers add-in (002): the upload queue of the bureau-de-change receipts against the FTP
    /// stand-in, the servers kept per workstation and started by ServerDomain, as the program
    /// joins them; then the rules they rest on.
    /// </summary>
    public class ServerTests : UnlicensedTests
    {
        static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;
        // a self-signed certificate of the test's own, valid from 2024-03-15 (public part only)
        const string Certificate = "MIIBWTCB/6ADAgECAhRqejTj5yTLSQnpnsywd2iZU1wNFDAKBggqhkjOPQQDAjAaMRgwFgYDVQQDDA9WRkQgc2VydmVyIHRlc3QwIBcNMjQwMzE1MTIwMDAwWhgPMjEyNDAzMTUxMjAwMDBaMBoxGDAWBgNVBAMMD1ZGRCBzZXJ2ZXIgdGVzdDBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABDpGFTi0XJGssjt7y3hsV3TS+RVkuQi3z5wr4iCQc8A9J9HXcaCFSlV59MfA1aKjTB4xdTVGWjOyViX9yvIGyAWjITAfMB0GA1UdDgQWBBSRYnQfq2QTeNDtiq0MINeUGSLN9jAKBggqhkjOPQQDAgNJADBGAiEAtz+UVXK+PNlcUE0iW1S4G8OJ6nvv7gDLcX1g0RP0N88CIQDr/xwNIzkUSGW57RIRrhQ27HaPCtvNWIzhUESkWag3lw==";

        static void Call (string type, string method, params object [] args)
        {
            warehouse.GetType (type).GetMethod (method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke (null, args);
        }

        static ServerEntity [] ReadServers ()
        {
            typeof (ServerEntity).BaseType.GetMethod ("FlushCache", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke (typeof (ServerEntity).GetField ("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null), null);
            return ServerEntity.GetAll ().ToArray ();
        }

        [Fact]
        public void TheMainMenuGetsTheServerItem ()
        {
            BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
            FrmMain main = new FrmMain ();
            foreach (IMenuLauncher launcher in AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu", false)
                .Where (l => l.GetType ().Name == "ServerMainMenuLauncher"))
                launcher.Initialize (main);

            Assert.NotNull (main.MainMenu.FindMenuItem ("TZVFDServer", true));
            main.Window.Destroy ();
        }

        [Fact]
        public void AtTheStartEachEnabledServerIsCreatedAndSkippedUnlicensedWithALogLine ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-start");
            string [] types = { "tzvfd_rest", "bureau", "LanleRen-Router-2" };
            foreach (string type in types)
                new ServerEntity { Name = "Start " + type, Enabled = true, TypeName = type, Port = 9031, InputFolder = folder }.CommitChanges ();
            AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp", false)
                .Single (l => l.GetType ().Name == "ServerStartupLauncher").Launch (status => { });

            BusinessDomain.OnDatabaseConnected ();
            Assert.False (ServerDomain.HasRunningServers);
            string log = File.ReadAllText (ErrorHandling.ErrLogFileName);
            foreach (string type in types)
                Assert.Contains ("Server 'Start " + type + "' skipped", log);
        }

        [Fact]
        public void TheServersAreKeptForThisWorkstationAndCheckedForAFreeName ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-entities");
            new CustomConfig { Category = "output", Key = "1", Format = "json", WorkstationId = BusinessDomain.CurrentWorkstation.Id + 1,
                Data = System.Text.Encoding.UTF8.GetBytes ("{\"Name\":\"Another station's\"}") }.CommitChanges ();
            Assert.Empty (ReadServers ());

            var server = new ServerEntity { Name = "VFD", Enabled = true, TypeName = "tzvfd_rest", Port = 9030 }.CommitChanges ();
            new ServerEntity { Name = "Router", TypeName = "LanleRen-Router-2" }.CommitChanges ();
            Assert.Equal (new [] { "VFD", "Router" }, ReadServers ().Select (s => s.Name));
            Assert.Equal (9030, ServerEntity.GetByName ("VFD").Port);
            Assert.Equal (DeletePermission.AllowWithNotify, ServerEntity.RequestDelete (server.Id));

            var codes = new System.Collections.Generic.List<int> ();
            var copy = new ServerEntity { Name = "VFD" };
            Assert.False (copy.Validate (args => { codes.Add (args.FieldIndex); return false; }, null));
            Assert.True (copy.Validate (args => { codes.Add (args.FieldIndex); return true; }, null));
            Assert.False (new ServerEntity { Name = " " }.Validate (args => { codes.Add (args.FieldIndex); return true; }, null));
            Assert.Equal (new [] { ServerEntity.ValidationCodes.NameInUse, ServerEntity.ValidationCodes.NameInUse, ServerEntity.ValidationCodes.NameEmpty },
                codes.Select (c => (ServerEntity.ValidationCodes) c).ToArray ());

            ServerEntity.Delete (server.Id);
            Assert.Equal (new [] { "Router" }, ReadServers ().Select (s => s.Name));
        }

        [Fact]
        public void TheRestApiAsksForTheUsersPasswordAndForTheAdministratorsOnItsInvoiceRoutes ()
        {
            // As the REST server type sets its filter: the user's password everywhere, the
            // administrator's on the invoice routes.
            var config = new HttpConfiguration ();
            config.MapHttpAttributeRoutes ();
            config.Filters.Add (new BasicAuthenticationFilter ((u, p) => u == "vfd" && p == "user-pw",
                (u, p) => u == "vfd" && p == "admin-pw", new [] { "/notifications", "/invoices" }));
            using (var server = new HttpServer (config))
            using (var client = new HttpClient (server)) {
                HttpStatusCode Get (string path, string credentials)
                {
                    var request = new HttpRequestMessage (HttpMethod.Get, "http://localhost/" + path);
                    if (credentials != null)
                        request.Headers.Authorization = new AuthenticationHeaderValue ("Basic", Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (credentials)));
                    using (HttpResponseMessage response = client.SendAsync (request).Result) {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                            Assert.Equal ("Basic", response.Headers.WwwAuthenticate.Single ().Scheme);
                        return response.StatusCode;
                    }
                }

                Assert.Equal (HttpStatusCode.Unauthorized, Get ("probe", null));
                Assert.Equal (HttpStatusCode.Unauthorized, Get ("probe", "vfd:wrong"));
                Assert.Equal (HttpStatusCode.OK, Get ("probe", "vfd:user-pw"));
                Assert.Equal (HttpStatusCode.Unauthorized, Get ("notifications/5", "vfd:user-pw"));
                Assert.Equal (HttpStatusCode.OK, Get ("notifications/5", "vfd:admin-pw"));
                Assert.Equal (HttpStatusCode.Unauthorized, Get ("notifications/5", "no colon"));
            }
        }

        static int FreePort ()
        {
            var listener = new System.Net.Sockets.TcpListener (IPAddress.Loopback, 0);
            listener.Start ();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop ();
            return port;
        }

        static (HttpStatusCode status, string body) Request (HttpMethod method, int port, string path, string credentials = null)
        {
            using (var client = new HttpClient ()) {
                var request = new HttpRequestMessage (method, $"http://localhost:{port}/tzvfd/{path}");
                if (credentials != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue ("Basic", Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (credentials)));
                using (HttpResponseMessage response = client.SendAsync (request).Result)
                    return (response.StatusCode, response.Content.ReadAsStringAsync ().Result);
            }
        }

        /// <summary>The REST server that ServerDomain would start for the record with a licence (unlicensed it skips it).</summary>
        static ServerBase StartRestServer (ServerEntity record)
        {
            record.CommitChanges ();
            ServerDomain.Start ();
            Assert.False (ServerDomain.IsServerRunning (record.Id));
            ServerBase server = ServerEntity.GetById (record.Id).CreateInstance ();
            Assert.Equal ("BasicAuthServerType", server.GetType ().Name);
            server.Start ();
            Assert.True (server.IsRunning, server.LastError);
            return server;
        }

        [Fact]
        public void TheRestServerStartsFromItsSettingsAndAnswersThePeriodicReportFromTheDatabase ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-rest");
            new VATGroup { Name = "18%", VatValue = 18 }.CommitChanges ();
            Item coffee = new Item { Name = "Coffee", RetailPrice = 11.8, VatGroupId = 2 }.CommitChanges ();
            Item bread = new Item { Name = "Bread", RetailPrice = 2 }.CommitChanges ();
            foreach (DateTime date in new [] { new DateTime (2026, 3, 2), new DateTime (2026, 5, 1) }) {
                var sale = new Sale { Date = date };
                sale.AddNewDetail ().ItemEvaluate (coffee);
                sale.AddNewDetail ().ItemEvaluate (bread);
                sale.Details [0].Quantity = 10;
                sale.Details [1].Quantity = 3;
                sale.Commit ();
                new Payment (sale, PaymentMode.Paid) { Quantity = sale.Total, TypeId = (int) BasePaymentType.Cash }.CommitChanges ();
            }

            var certificate = new X509Certificate2 (Convert.FromBase64String (Certificate));
            var store = new X509Store (StoreName.My, StoreLocation.CurrentUser);
            store.Open (OpenFlags.ReadWrite);
            store.Add (certificate);
            int port = FreePort ();
            ServerBase server = StartRestServer (new ServerEntity { Name = "VFD", Enabled = true, TypeName = "tzvfd_rest", Port = port, BasePath = "tzvfd" });
            try {
                var (status, body) = Request (HttpMethod.Get, port, "periodic-reports?from=2026-03-01&to=2026-03-31");
                Assert.True (status == HttpStatusCode.OK, body);
                var data = Newtonsoft.Json.Linq.JObject.Parse (body) ["data"];
                Assert.Equal (1, (int) data ["ticketsFiscal"]);
                Assert.Equal (124m, (decimal) data ["paymentsTypes"] ["cash"]);
                Assert.Equal ("NOT REGISTERED", (string) data ["vrn"]);
                Assert.Equal (new [] { "A", "B", "C", "D", "E" }, data ["vatRateTotals"].Select (v => (string) v ["code"]));
                Assert.Equal ((118m, 18m), ((decimal) data ["vatRateTotals"] [0] ["totalAmount"], (decimal) data ["vatRateTotals"] [0] ["taxAmount"]));
                Assert.Equal (248m, (decimal) data ["gross"]);

                // The registration is the answer kept with the default sales data controller; the
                // device, known by its certificate's thumbprint, was registered when that became valid.
                new Device { Name = "VFD", Enabled = true, Driver = Warehouse.Business.Devices.DriverInfo.GetAll ().First ().DriverType.FullName,
                    Purpose = Warehouse.Business.Devices.DevicePurpose.SalesDataController, Parameters = { [Warehouse.Business.Devices.ConnectParameters.Password] =
                        "<EFDResponse><RegistrationResponse><AckCode>0</AckCode><TIN>101</TIN><VRN>40-0001</VRN><Serial>SER1</Serial></RegistrationResponse></EFDResponse>",
                        [Warehouse.Business.Devices.ConnectParameters.DeviceSerial] = certificate.Thumbprint }
                }.CommitChanges ();
                data = Newtonsoft.Json.Linq.JObject.Parse (Request (HttpMethod.Get, port, "periodic-reports?from=2026-03-01&to=2026-03-31").body) ["data"];
                Assert.Equal (("101", "40-0001", "SER1", "2024-03-15"), ((string) data ["tin"], (string) data ["vrn"], (string) data ["efdSerial"], (string) data ["regDate"]));

                // A day without fiscal receipts of the device has no Z report; a day with them has
                // its report made again from them, then stops at the answer's hidden status texts.
                (status, body) = Request (HttpMethod.Get, port, "zreports?date=2026-03-02");
                Assert.True (status == HttpStatusCode.NotFound && body.Contains ("ZREPORT_NOT_FOUND_20260302"), body);
                BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO ecrreceipts (UserRealTime, ECRID, ReceiptType, OperationId, ReceiptId) VALUES (@time, 'SER1', 1, 1, 7)",
                    new DbParam ("time", new DateTime (2026, 3, 2, 10, 0, 0)));
                Assert.Equal (HttpStatusCode.InternalServerError, Request (HttpMethod.Get, port, "zreports?date=2026-03-02").status);
                Assert.Equal (HttpStatusCode.BadRequest, Request (HttpMethod.Get, port, "zreports?date=someday").status);
                Assert.Equal (HttpStatusCode.BadRequest, Request (HttpMethod.Get, port, "periodic-reports?from=2026-04-01&to=2026-03-01").status);
                // The invoice routes read their codes from hidden strings as the controller is made.
                Assert.Equal (HttpStatusCode.InternalServerError, Request (HttpMethod.Get, port, "registration").status);
            } finally {
                server.Stop ();
                store.Remove (certificate);
                store.Close ();
            }
            Assert.Throws<AggregateException> (() => Request (HttpMethod.Get, port, "periodic-reports"));
        }

        [Fact]
        public void ADaysZReportIsMadeAgainFromItsReceiptsWithTheKeptCountersAndKeptForTheDeviceByItsDay ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-zreport");
            new VATGroup { Name = "18%", VatValue = 18 }.CommitChanges ();
            Item coffee = new Item { Name = "Coffee", RetailPrice = 10, VatGroupId = 2 }.CommitChanges ();
            var sale = new Sale { Date = new DateTime (2026, 3, 2) };
            sale.AddNewDetail ().ItemEvaluate (coffee);
            sale.Details [0].Quantity = 2;
            sale.Commit ();
            sale.Payments.Add (new Payment (sale, PaymentMode.Paid) { Quantity = 23.6, TypeId = (int) BasePaymentType.Cash });
            // The registration is the answer kept with the default sales data controller.
            new Device { Name = "VFD", Enabled = true, Driver = Warehouse.Business.Devices.DriverInfo.GetAll ().First ().DriverType.FullName,
                Purpose = Warehouse.Business.Devices.DevicePurpose.SalesDataController, Parameters = { [Warehouse.Business.Devices.ConnectParameters.Password] =
                    "<EFDResponse><RegistrationResponse><AckCode>0</AckCode><TIN>101</TIN><Serial>SER1</Serial></RegistrationResponse></EFDResponse>" }
            }.CommitChanges ();
            var registration = Warehouse.Hardware.Obrarix.Tanzania.RegistrationResponse.Load ();
            new Warehouse.Hardware.Obrarix.Tanzania.Counters { GrossSales = 500 }.CommitChanges (registration);
            var receipts = new [] { ECRReceiptType.FiscalReceipt, (ECRReceiptType) 0 }.Select (type => new ECRReceipt { OperationId = sale.Id, ReceiptType = type }).ToList ();

            var report = Warehouse.Hardware.Obrarix.Receipts.TanzaniaZReport.RegenerateFromReceipts (registration, new DateTime (2026, 3, 2), receipts, new [] { sale }.ToList ());
            Assert.Equal (("260302", "23.60", "1", "SER1"), (report.ZNumber, report.DailyTotalAmount, report.TicketsFiscal, report.Serial));
            // The cumulative gross comes from the device's kept counters, not from the day.
            Assert.Equal ("500.00", report.Gross);
            Assert.Equal (new [] { "1(A) 18.00", "2(B) 0.00", "3(C) 0.00", "4(D) 0.00", "5(E) 0.00" }, report.TaxDetails.Select (t => t.TaxRate));
            Assert.Equal (("23.60", "20.00", "3.60"), (report.TaxDetails [0].Turnover, report.TaxDetails [0].NetAmount, report.TaxDetails [0].TaxAmount));
            Assert.Equal ("23.6", report.PaymentDetails.Single (p => p.PaymentType == "CASH").Amount);
            Assert.Null (Warehouse.Hardware.Obrarix.Receipts.TanzaniaZReport.Load (registration, "2026-03-02"));

            report.CommitChanges (registration);
            Assert.Equal ("23.60", Warehouse.Hardware.Obrarix.Receipts.TanzaniaZReport.Load (registration, "2026-03-02").DailyTotalAmount);
            Assert.Null (Warehouse.Hardware.Obrarix.Receipts.TanzaniaZReport.Load (registration, "2026-03-03"));
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void TheFiscalReceiptsOfADeviceAreFoundByKindFromTheFirstToTheLastMomentOfTheDays (string kind)
        {
            DataProvider provider = ModulesDatabaseCollection.Connect (kind);
            if (provider == null)
                return;
            try {
                foreach (var (ecr, time, type) in new [] { ("SER1", new DateTime (2026, 3, 2), 1), ("SER1", new DateTime (2026, 3, 2, 23, 59, 59), 1),
                    ("SER1", new DateTime (2026, 3, 3), 1), ("SER2", new DateTime (2026, 3, 2, 12, 0, 0), 1), ("SER1", new DateTime (2026, 3, 2, 12, 0, 0), 0) })
                    provider.ExecuteNonQuery ("INSERT INTO ecrreceipts (ECRID, UserRealTime, ReceiptType, ReceiptId) VALUES (@ecr, @time, @type, @id)",
                        new DbParam ("ecr", ecr), new DbParam ("time", time), new DbParam ("type", type), new DbParam ("id", time.Hour + 100 * time.Day));
                DateTime day = new DateTime (2026, 3, 2, 15, 0, 0);
                Assert.Equal (new long [] { 200, 223, 212 }, ECRReceipt.Get (null, null, "SER1", null, null, day, day).Select (r => r.ReceiptId));
                Assert.Equal (new long [] { 200, 223 }, ECRReceipt.Get (ECRReceiptType.FiscalReceipt, null, "SER1", null, null, day, day).Select (r => r.ReceiptId));
                Assert.Equal (new long [] { 200 }, ECRReceipt.Get (null, 1, "SER1", null, null, null, null).Select (r => r.ReceiptId));
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void TheEslServerServesTheTagImagesOfItsFolderAndRendersAnAssignedTagThroughItsTemplate ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-esl");
            Type esl = warehouse.GetType ("EslTagServer"), labels = warehouse.GetType ("LabelTemplate");
            object template = Activator.CreateInstance (labels);
            labels.GetProperty ("Name").SetValue (template, "Tag");
            labels.GetProperty ("BlankLabel").SetValue (template, "blank");
            labels.GetMethod ("CommitChanges").Invoke (template, null);
            long templateId = (long) labels.GetProperty ("Id").GetValue (template);
            // The tag dialog keeps each tag's template in the tag stamps, which the server reads.
            Call ("EslTagServer", "SetTagStamp", "AA11", templateId);
            Assert.Equal (templateId, ((System.Collections.Generic.Dictionary<string, long>) esl.GetMethod ("LoadTagStamps").Invoke (null, null)) ["AA11"]);

            int port = FreePort ();
            var server = (ServerBase) Activator.CreateInstance (esl, true);
            server.Configure (new ServerParametersCollection { [ServerParameters.Port] = port });
            string image = Path.Combine (StoragePaths.CommonAppDataFolder, "esl", "images", "AA11.bmp");
            Directory.CreateDirectory (Path.GetDirectoryName (image));
            File.WriteAllBytes (image, new byte [] { 66, 77, 1 });
            server.Start ();
            try {
                Assert.True (server.IsRunning, server.LastError);
                using (var client = new HttpClient ()) {
                    HttpResponseMessage response = client.GetAsync ($"http://127.0.0.1:{port}/esl/images/AA11.bmp").Result;
                    Assert.Equal ("image/bmp", response.Content.Headers.ContentType.MediaType);
                    Assert.Equal (new byte [] { 66, 77, 1 }, response.Content.ReadAsByteArrayAsync ().Result);
                    Assert.Equal (HttpStatusCode.NotFound, client.GetAsync ($"http://127.0.0.1:{port}/esl/images/BB22.bmp").Result.StatusCode);
                }
                // Once the inventory state changes, the assigned tag is rendered with its template's
                // blank label, which is read under a hidden category.
                BusinessDomain.DataAccessProvider.SetConfiguration ("INVENTORY_STATE", null, "1");
                var error = Assert.Throws<TargetInvocationException> (() => esl.GetMethod ("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (server, null));
                Assert.Contains ("FormImageRenderer.LoadTemplate", error.InnerException.StackTrace);
                // A tag assigned afterwards is rendered on the next pass, though the inventory state
                // and the template configurations stay as they were.
                Call ("EslTagServer", "SetTagStamp", "BB22", templateId);
                error = Assert.Throws<TargetInvocationException> (() => esl.GetMethod ("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (server, null));
                Assert.Contains ("FormImageRenderer.LoadTemplate", error.InnerException.StackTrace);
            } finally {
                server.Stop ();
                File.Delete (image);
                labels.GetMethod ("Delete").Invoke (template, null);
                labels.GetMethod ("InvalidateCache").Invoke (null, null);
            }
        }

        [Fact]
        public void TheRestServerWithAPasswordLetsInOnlyTheUserWhoGivesIt ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-rest-password");
            int port = FreePort ();
            ServerBase server = StartRestServer (new ServerEntity { Name = "VFD", Enabled = true, TypeName = "tzvfd_rest", Port = port, BasePath = "tzvfd",
                Username = "vfd", Password = "user-pw", AdminPassword = "admin-pw" });
            try {
                Assert.Equal (HttpStatusCode.Unauthorized, Request (HttpMethod.Get, port, "periodic-reports").status);
                Assert.Equal (HttpStatusCode.Unauthorized, Request (HttpMethod.Get, port, "periodic-reports", "vfd:admin").status);
                Assert.Equal (HttpStatusCode.OK, Request (HttpMethod.Get, port, "periodic-reports", "vfd:user-pw").status);
            } finally {
                server.Stop ();
            }
        }

        static object Get (object target, string method) => target.GetType ().GetMethod (method).Invoke (target, null);

        [Fact]
        public void AnExchangeFileIsReadIntoItsLegsItsReferenceAndItsPartyAndAFileWithoutThemIsRefused ()
        {
            string file = Path.Combine (folder, "BDC1.xml");
            File.WriteAllLines (file, new [] { "USD cash 100.50 TZS 2500", "EUR cash 20 TZS 2700.5",
                "E VN REF7 John CRDB Dar*TZ001", "**R-0042", ";START_FLAG_BEGIN_REPORT" });
            var args = new object [] { file, null };
            object transaction = warehouse.GetType ("ForexFileParser").GetMethod ("ParseFile").Invoke (null, args);
            Assert.Null (args [1]);
            Assert.Equal ("Buying", Get (transaction, "GetTransactionType").ToString ());
            Assert.Equal ("R-0042", Get (transaction, "GetReference"));
            Assert.Equal ((true, false), ((bool) Get (transaction, "GetIsSettled"), (bool) Get (transaction, "GetIsCancelled")));
            var legs = ((System.Collections.IEnumerable) Get (transaction, "GetLegs")).Cast<object> ()
                .Select (leg => (Get (leg, "GetCurrency"), (double) Get (leg, "GetAmount"), (double) Get (leg, "GetRate"))).ToArray ();
            Assert.Equal (new [] { ("USD", 100.5, 2500d), ("EUR", 20d, 2700.5) }, legs.Select (l => ((string) l.Item1, l.Item2, l.Item3)));
            object party = Get (transaction, "GetParty");
            Assert.Equal (PartnerDocumentProperty.DocumentType.DriverLicense, Get (party, "GetDocumentType"));
            Assert.Equal ("Card", Get (party, "GetPaymentType").ToString ());
            Assert.Equal (("John", "Dar", "TZ001"), ((string) Get (party, "GetBeneficiary"), (string) Get (party, "GetBankAddress"), (string) Get (party, "GetSwiftCode")));

            File.WriteAllLines (file, new [] { "I P REF7 John CRDB Dar", "**R-0043" });
            args = new object [] { file, null };
            Assert.Null (warehouse.GetType ("ForexFileParser").GetMethod ("ParseFile").Invoke (null, args));
            Assert.Equal ("Invalid or empty file: no transactions", args [1]);
        }

        [Fact]
        public void APartnerIsFoundByPhoneNameAndDocumentOrMadeWithItsDocument ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-partners");
            Partner made = PartnerMatchingHelper.FindOrCreateStrictMatch ("Ann", "555", "4", "P123");
            Assert.Equal (PartnerDocumentProperty.DocumentType.Passport, Assert.IsType<PartnerDocumentProperty> (Assert.Single (PartnerProperty.GetAll (made.Id))).Type);
            Assert.Equal (made.Id, PartnerMatchingHelper.FindOrCreateStrictMatch ("Ann", "555", "4", "P123").Id);
            Assert.NotEqual (made.Id, PartnerMatchingHelper.FindOrCreateStrictMatch ("Ann", "555", "4", "P999").Id);
            Assert.Equal (Partner.DefaultId, PartnerMatchingHelper.FindOrCreateStrictMatch (null, " ", "4", null).Id);
        }

        [Fact]
        public void ThePaymentRouterAnswersItsTerminalsRequestsThroughTheInternalLogAndPurgesOldEntries ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-router");
            var record = new ServerEntity { Name = "Router", Enabled = true, TypeName = "LanleRen-Router-2", LogicalAddress = "7" }.CommitChanges ();
            ServerBase router = record.CreateInstance ();
            string Request (string token, DateTime time) => JsonConvert.SerializeObject (new { Token = token, Timestamp = time, TypeId = 1, Quantity = 12.5, Sign = 1, Mode = 1, CurrencyId = 1 });
            Warehouse.Business.EventLog.InternalLogEntry.AddNew ("LanleRen-Router2:T07:Request:" + Request ("t1", BusinessDomain.Now));
            Warehouse.Business.EventLog.InternalLogEntry.AddNew ("LanleRen-Router2:T07:Request:" + Request ("late", BusinessDomain.Now.AddMinutes (-6)));
            Warehouse.Business.EventLog.InternalLogEntry.AddNew ("LanleRen-Router2:T07:Response:" + JsonConvert.SerializeObject (new { Token = "old", Timestamp = BusinessDomain.Now.AddMinutes (-6) }));
            Warehouse.Business.EventLog.InternalLogEntry.AddNew ("LanleRen-Router2:T08:Request:" + Request ("t2", BusinessDomain.Now));
            router.Start ();
            try {
                for (int i = 0; i < 100 && Warehouse.Business.EventLog.InternalLogEntry.GetAll ("LanleRen-Router2:T07:Request:", 10).Count > 0; i++)
                    Thread.Sleep (100);
            } finally {
                router.Stop ();
            }
            var left = Warehouse.Business.EventLog.InternalLogEntry.GetAll ("LanleRen-Router2:", 10).Select (e => e.Message).ToArray ();
            Assert.Equal (2, left.Length);
            Assert.StartsWith ("LanleRen-Router2:T08:Request:", left [0]);
            var answer = Newtonsoft.Json.Linq.JObject.Parse (left [1].Substring ("LanleRen-Router2:T07:Response:".Length));
            Assert.Equal (("t1", 12.5), ((string) answer ["Token"], (double) answer ["Quantity"]));
            Assert.Equal ("Completed", warehouse.GetType ("ResponseStatus").GetEnumName ((int) answer ["Result"]));
        }

        static OperationProperty QueueExport (string fileName, string xml)
        {
            return new OperationProperty {
                OperationType = OperationType.Sale, OperationNumber = 7, Key = "tz_forex_export",
                StringValue = JsonConvert.SerializeObject (new { XmlContent = xml, FileName = fileName, RetryCount = 0 }),
                Status = OperationProperty.StatusType.Pending
            }.CommitChanges ();
        }

        static OperationProperty WaitUntilDone (long id)
        {
            for (int i = 0; i < 100; i++) {
                OperationProperty task = OperationProperty.GetAll (id: id).Single ();
                if (task.Status != OperationProperty.StatusType.Pending)
                    return task;
                Thread.Sleep (100);
            }
            throw new TimeoutException ();
        }

        [Fact]
        public void AQueuedBureauReceiptIsUploadedToTheVfdHostAndMarkedCompleted ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-ftp");
            string root = Path.Combine (folder, "ftp");
            using (var ftp = new FtpStub ("vfd", "secret", root)) {
                OperationProperty task = QueueExport ("BDC_77_SER1_20261214_101500.xml", "<receipt>1</receipt>");
                QueueExport ("BDC_77_OTHER_20261214_101500.xml", "<receipt>other device</receipt>");
                Call ("FtpUploadQueue", "StartUploader", "127.0.0.1", ftp.Port, "vfd", "secret", "inbox", "SER1");
                try {
                    Assert.Equal (OperationProperty.StatusType.Completed, WaitUntilDone (task.Id).Status);
                } finally {
                    Call ("FtpUploadQueue", "StopUploader");
                }
                Assert.Equal ("<receipt>1</receipt>", File.ReadAllText (Path.Combine (root, "inbox", "BDC_77_SER1_20261214_101500.xml")));
                Assert.Single (Directory.GetFiles (Path.Combine (root, "inbox")));
            }
        }

        [Fact]
        public void AReceiptWhoseFileIsOnTheHostAlreadyGoesUnderTheNextMinuteAndAWrongPasswordIsRetried ()
        {
            database = PresentationTests.ConnectNewDatabase ("server-ftp-rules");
            string root = Path.Combine (folder, "ftp");
            Directory.CreateDirectory (root);
            File.WriteAllText (Path.Combine (root, "BDC_77_SER1_20261214_101500.xml"), "earlier");
            using (var ftp = new FtpStub ("vfd", "secret", root)) {
                OperationProperty task = QueueExport ("BDC_77_SER1_20261214_101500.xml", "<receipt>2</receipt>");
                Call ("FtpUploadQueue", "StartUploader", "127.0.0.1", ftp.Port, "vfd", "secret", "/", "SER1");
                try {
                    Assert.Equal (OperationProperty.StatusType.Completed, WaitUntilDone (task.Id).Status);
                } finally {
                    Call ("FtpUploadQueue", "StopUploader");
                }
                Assert.Equal ("<receipt>2</receipt>", File.ReadAllText (Path.Combine (root, "BDC_77_SER1_20261214_101600.xml")));

                OperationProperty refused = QueueExport ("BDC_77_SER2_20261214_101500.xml", "<receipt>3</receipt>");
                Call ("FtpUploadQueue", "StartUploader", "127.0.0.1", ftp.Port, "vfd", "wrong", "/", "SER2");
                try {
                    for (int i = 0; i < 100 && !OperationProperty.GetAll (id: refused.Id).Single ().StringValue.Contains ("LastError"); i++)
                        Thread.Sleep (100);
                } finally {
                    Call ("FtpUploadQueue", "StopUploader");
                }
                OperationProperty retried = OperationProperty.GetAll (id: refused.Id).Single ();
                Assert.Equal (OperationProperty.StatusType.Pending, retried.Status);
                Assert.Contains ("\"RetryCount\":1", retried.StringValue);
                Assert.False (File.Exists (Path.Combine (root, "BDC_77_SER2_20261214_101500.xml")));
            }
        }
    }

    /// <summary>A route of the user's and one of the administrator's, answering whom the filter let in.</summary>
    public class ServerAuthProbeController : ApiController
    {
        [HttpGet, Route ("probe")]
        public IHttpActionResult Registration () => Ok (User.Identity.Name);

        [HttpGet, Route ("notifications/{id}")]
        public IHttpActionResult Invoice (long id) => Ok (User.Identity.Name);
    }
}
