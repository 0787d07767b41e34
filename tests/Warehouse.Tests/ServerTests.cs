using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web.Http;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Server;
using Warehouse.Server.Authentication;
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

                Assert.Equal (HttpStatusCode.Unauthorized, Get ("registration", null));
                Assert.Equal (HttpStatusCode.Unauthorized, Get ("registration", "vfd:wrong"));
                Assert.Equal (HttpStatusCode.OK, Get ("registration", "vfd:user-pw"));
                Assert.Equal (HttpStatusCode.Unauthorized, Get ("invoices/5", "vfd:user-pw"));
                Assert.Equal (HttpStatusCode.OK, Get ("invoices/5", "vfd:admin-pw"));
                Assert.Equal (HttpStatusCode.Unauthorized, Get ("invoices/5", "no colon"));
            }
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

    /// <summary>Two of the REST API's routes, answering whom the filter let in.</summary>
    public class ServerAuthProbeController : ApiController
    {
        [HttpGet, Route ("registration")]
        public IHttpActionResult Registration () => Ok (User.Identity.Name);

        [HttpGet, Route ("invoices/{id}")]
        public IHttpActionResult Invoice (long id) => Ok (User.Identity.Name);
    }
}
