using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Item = Warehouse.Business.Entities.Item;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The exchange with the POS terminals: the WbpImport page starts the server, and a TcpClient
    /// acts as a terminal, sending frames as Server.cs lays them out.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class PosExchangeTests
    {
        static PosExchangeTests ()
        {
            Application.Init ();
        }

        /// <summary>Connects a new database with the program's first records, project 1, a terminal "T1" printing to cash register 1 (project 1, location 1), and the exchange's port.</summary>
        static DataProvider Connect (string kind)
        {
            if (BusinessDomain.AppConfiguration == null)
                BusinessDomain.InitAppConfiguration ();
            DataProvider provider = ModulesDatabaseCollection.Connect (kind);
            if (provider == null)
                return null;
            BusinessDomain.OnDatabaseCreated ();
            BusinessDomain.LoggedUser = User.GetById (1);
            new Proekt { Code = "1", Name = "Shop" }.CommitChanges ();
            var register = new Kassa { Code = "K1", Name = "Register", IdSklad = 1, Proekts = new byte [20] { 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 } }.CommitChanges ();
            new POSterm { IdPOS = "T1", Name = "Terminal 1", IdFkassa = (int) register.Id }.CommitChanges ();
            var listener = new TcpListener (IPAddress.Loopback, 0);
            listener.Start ();
            BusinessDomain.AppConfiguration.PosPort = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop ();
            return provider;
        }

        /// <summary>Runs <paramref name="test"/> on a database connected by Connect with the exchange page open, then closes both.</summary>
        static void Run (string kind, Action<DataProvider> test)
        {
            DataProvider provider = Connect (kind);
            if (provider == null)
                return;
            var page = new WbpImport ();
            try {
                test (provider);
            } finally {
                page.RequestClose ();
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        /// <summary>The exchange's own CRC16 (PrepiParseData is internal to the library).</summary>
        static readonly Func<byte [], int, int, ushort> CRC16 = (Func<byte [], int, int, ushort>) Delegate.CreateDelegate (typeof (Func<byte [], int, int, ushort>),
            typeof (WbpImport).Assembly.GetType ("Warehouse.Presentation.PrepiParseData").GetMethod ("CRC16"));

        static byte [] Frame (byte command, byte [] data, string terminal = "T1")
        {
            byte [] code = System.Text.Encoding.ASCII.GetBytes (terminal);
            var frame = new byte [8 + 1 + code.Length + data.Length + 2];
            frame [3] = command;
            BitConverter.GetBytes (1 + code.Length + data.Length).CopyTo (frame, 4);
            frame [8] = (byte) code.Length;
            code.CopyTo (frame, 9);
            data.CopyTo (frame, 9 + code.Length);
            BitConverter.GetBytes (CRC16 (frame, 0, frame.Length - 2)).CopyTo (frame, frame.Length - 2);
            return frame;
        }

        /// <summary>Sends the frame to the page's server and reads the answer, whose CRC must hold.</summary>
        static byte [] Exchange (byte [] frame)
        {
            using (var client = new TcpClient ("127.0.0.1", BusinessDomain.AppConfiguration.PosPort)) {
                NetworkStream stream = client.GetStream ();
                stream.ReadTimeout = 10000;
                stream.Write (frame, 0, frame.Length);
                var reader = new BinaryReader (stream);
                byte [] header = reader.ReadBytes (8);
                byte [] answer = header.Concat (reader.ReadBytes (BitConverter.ToInt32 (header, 4) + 2)).ToArray ();
                Assert.Equal (CRC16 (answer, 0, answer.Length - 2), BitConverter.ToUInt16 (answer, answer.Length - 2));
                return answer;
            }
        }

        [Fact]
        public void PageListensOnThePortOfTheSettingShowsTheExchangeAndStopsWhenClosed ()
        {
            DataProvider provider = Connect ("SQLite");
            try {
                var page = new WbpImport ();
                Assert.NotNull (Find<TextView> (page, "txtvImport"));
                Assert.Equal ("Обмен с POS", page.PageTitle);
                new POSterm { IdPOS = "T2", Name = "Terminal 2" }.CommitChanges ();
                Assert.Equal (3, Exchange (Frame (3, new byte [0])) [3]);
                Exchange (Frame (3, new byte [0], "T2"));
                while (Application.EventsPending ())
                    Application.RunIteration ();
                TextView view = Find<TextView> (page, "txtvImport");
                Assert.Contains ("Terminal 1 : команда 3", view.Buffer.Text);
                Assert.Contains ("Terminal 2 : команда 3", view.Buffer.Text);
                ComboBox terminals = Find<ComboBox> (page, "cmbImport");
                Assert.Equal (3, terminals.Model.IterNChildren ());
                terminals.Active = 2;
                Assert.Contains ("Terminal 2", view.Buffer.Text);
                Assert.DoesNotContain ("Terminal 1", view.Buffer.Text);

                Assert.True (page.RequestClose ());
                Assert.Throws<SocketException> (() => new TcpClient ("127.0.0.1", BusinessDomain.AppConfiguration.PosPort));
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void RevisionListNamesTheTablesNewerThanTheTerminalsAndKeepsItsRevisions (string kind)
        {
            Run (kind, provider => {
                provider.ExecuteNonQuery ("INSERT INTO goodsgroups (Code, Name, Nomrev) VALUES ('1', 'Food', 3)");
                provider.ExecuteNonQuery ("UPDATE partners SET Nomrev = 2");
                var revisions = new byte [400];
                BitConverter.GetBytes (5).CopyTo (revisions, 0);

                byte [] answer = Exchange (Frame (3, revisions));

                Assert.Equal (3, answer [3]);
                Assert.Equal (new byte [] { 1, 32 }, answer.Skip (8).Take (BitConverter.ToInt32 (answer, 4)).ToArray ());
                Assert.Equal (5, BitConverter.ToInt32 (POSterm.GetByCode ("T1").TabReviz, 0));
            });
        }

        [Fact]
        public void FrameWithAWrongCrcOrFromAnUnknownTerminalIsRefused ()
        {
            Run ("SQLite", provider => {
                byte [] frame = Frame (3, new byte [0]);
                frame [frame.Length - 1] ^= 0xFF;
                byte [] answer = Exchange (frame);
                Assert.Equal (228, answer [3]);
                Assert.Equal (10, answer.Length);

                Assert.Equal (228, Exchange (Frame (3, new byte [0], "T9")) [3]);
            });
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void ReceiptsFromTheTerminalAreStoredAsASaleToTheCardsOwnerAndAReturnWithTheirPayments (string kind)
        {
            Run (kind, provider => {
                var bread = new Item { Name = "Bread", RetailPrice = 1.5 }.CommitChanges ();
                Partner owner = new Partner { Name = "Card owner" }.CommitChanges ();
                InfKart card = new InfKart { CodKart = "C1", IdVlad = (int) owner.Id }.CommitChanges ();
                var data = new MemoryStream ();
                var w = new BinaryWriter (data);
                w.Write (0u); w.Write ((byte) 0); w.Write (2);                   // bonus, time, two receipts
                foreach (uint isReturn in new [] { 0u, 1u }) {
                    w.Write (new byte [16]); w.Write (7u + isReturn); w.Write (0u); w.Write (0u); w.Write (isReturn); // number, times, a sale then a return
                    w.Write (300u); w.Write (300u); w.Write (new byte [16]);      // sums, seller
                    w.Write (isReturn == 0 ? card.Id : 0); w.Write (new byte [12]); // the sale with the card, the return without
                    w.Write ((byte) 0); w.Write (1u); w.Write ((ushort) 0); w.Write ((byte) 0); // kind, key, text, not deleted
                    w.Write ((byte) 1); w.Write ((byte) 0);                      // cash register 1, no name
                    w.Write (0u); w.Write ((byte) 0); w.Write (1);               // one line: 2 at 1.50
                    w.Write (1u); w.Write ((int) bread.Id); w.Write (new byte [12]); w.Write (2u); w.Write ((byte) 0);
                    w.Write (150u); w.Write ((byte) 0); w.Write (0u); w.Write (300u); w.Write (0u); w.Write ((byte) 0);
                    w.Write (1u); w.Write (0u); w.Write (new byte [16]);
                    w.Write (0u); w.Write ((byte) 0); w.Write (1u);              // one payment: 3.00 by card
                    w.Write (1u); w.Write (2); w.Write (new byte [12]); w.Write (300u);
                }

                Assert.Equal (5, Exchange (Frame (5, data.ToArray ())) [3]);

                Sale sale = Sale.GetById (provider.ExecuteScalar<long> ("SELECT MAX(Acct) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Sale)));
                SaleDetail line = Assert.Single (sale.Details);
                Assert.Equal (bread.Id, line.ItemId);
                Assert.Equal (2, line.Quantity);
                Assert.Equal (1.5, line.PriceOut);
                Assert.Equal (1, sale.LocationId);
                Assert.Equal (owner.Id, sale.PartnerId);
                Assert.Equal (300, InfKart.GetById (card.Id).SumPokup);
                Payment payment = Assert.Single (Payment.GetForOperation (sale, PaymentMode.Paid));
                Assert.Equal (2, payment.TypeId);
                Assert.Equal (3, payment.Quantity);

                RetSale ret = RetSale.GetById (provider.ExecuteScalar<long> ("SELECT MAX(Acct) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Return)));
                Assert.Equal (2, Assert.Single (ret.Details).Quantity);
                Assert.Equal (Partner.GetDefaultId (), ret.PartnerId);
                Assert.Equal (3, Assert.Single (Payment.GetForOperation (ret, PaymentMode.Paid)).Quantity);
                Assert.Equal (0, Item.GetAvailability (bread.Id, 1));
            });
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void TablesHoldTheRowsNewerThanTheTerminalsRevisionOfItsProjects (string kind)
        {
            Run (kind, provider => {
                var bread = new Item { Name = "Bread", ProektId = 1 }.CommitChanges ();
                new Item { Name = "Milk", ProektId = 2 }.CommitChanges ();
                provider.ExecuteNonQuery ("UPDATE goods SET Nomrev = 4");

                byte [] answer = Exchange (Frame (1, new byte [] { 2 }));
                Assert.Equal (2, answer [12]);
                Assert.Equal (4, BitConverter.ToInt32 (answer, 13));
                Assert.Equal (1, BitConverter.ToInt32 (answer, 17));
                Assert.Equal (bread.Id, BitConverter.ToInt32 (answer, 25));
                Assert.Equal ("Bread", System.Text.Encoding.ASCII.GetString (answer, 46, answer [45]));

                Assert.Equal (0, BitConverter.ToInt32 (Exchange (Frame (1, new byte [] { 2 })), 17));
                Exchange (Frame (3, new byte [400]));
                Assert.Equal (1, BitConverter.ToInt32 (Exchange (Frame (1, new byte [] { 2 })), 17));

                new CenaGoods { Id = (int) bread.Id, RegularPrice = 2, Nomrev = 3 }.CommitChanges ();
                Exchange (Frame (3, new byte [400]));
                answer = Exchange (Frame (1, new byte [] { 20 }));
                Assert.Equal (2, BitConverter.ToInt32 (answer, 17));
                Assert.Equal (200u, BitConverter.ToUInt32 (answer, 69));
                Assert.Equal (0, BitConverter.ToInt32 (Exchange (Frame (1, new byte [] { 20 })), 17));

                provider.ExecuteNonQuery ("UPDATE paymenttypes SET Nomrev = 2 WHERE Name = 'Card'");
                answer = Exchange (Frame (1, new byte [] { 5 }));
                Assert.Equal (2, BitConverter.ToInt32 (answer, 13));
                Assert.Equal ("Card", System.Text.Encoding.ASCII.GetString (answer, 42, answer [41]));
                Assert.Equal (1, BitConverter.ToInt32 (answer, 17));
                Assert.Equal (answer.Length, 21 + BitConverter.ToInt32 (answer, 21) + 4 + 2);
            });
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void IncomingFromTheTerminalIsStoredAsAPurchasePaidInCash (string kind)
        {
            Run (kind, provider => {
                var bread = new Item { Name = "Bread" }.CommitChanges ();
                var data = new MemoryStream ();
                var w = new BinaryWriter (data);
                w.Write (1); w.Write (new byte [12]); w.Write (new byte [16]);   // supplier 1, group
                w.Write ((byte) 0); w.Write ((byte) 0); w.Write ((byte) 1);       // an incoming, prices with VAT
                w.Write ((byte) 0); w.Write (0u); w.Write (0u); w.Write (0); w.Write ((byte) 0); w.Write (1); // one line
                w.Write (1u); w.Write ((int) bread.Id); w.Write (new byte [12]); w.Write ((byte) 0);
                w.Write (1u); w.Write (0u); w.Write (80u); w.Write (5u); w.Write (0u); w.Write (150u); // 5 at 0.80

                Assert.Equal (18, Exchange (Frame (18, data.ToArray ())) [3]);

                long number = provider.ExecuteScalar<long> ("SELECT MAX(Acct) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Purchase));
                Purchase purchase = Purchase.GetById (number);
                PurchaseDetail line = Assert.Single (purchase.Details);
                Assert.Equal (5, line.Quantity);
                Assert.Equal (0.8, line.PriceIn);
                Assert.Equal (5, Item.GetAvailability (bread.Id, 1));
                Payment payment = Assert.Single (Payment.GetForOperation (purchase, PaymentMode.Paid));
                Assert.Equal (1, payment.TypeId);
                Assert.Equal (4, payment.Quantity);
            });
        }

        [Fact]
        public void FileFromTheTerminalIsKeptInItsFolderAndSentBackOnRequest ()
        {
            DataProvider provider = Connect ("SQLite");
            var page = new WbpImport ();
            string name = Guid.NewGuid ().ToString ("N") + ".txt";
            try {
                byte [] Upload (string file) => new [] { (byte) file.Length }.Concat (System.Text.Encoding.ASCII.GetBytes (file))
                    .Concat (BitConverter.GetBytes (1)).Concat (System.Text.Encoding.ASCII.GetBytes ("h")).ToArray ();
                Assert.Equal (11, Exchange (Frame (11, Upload (name))) [3]);
                Assert.Equal (233, Exchange (Frame (11, Upload ("../" + name))) [3]);

                string kept = "UploadedFiles/T1/" + name;
                byte [] answer = Exchange (Frame (10, new [] { (byte) kept.Length }.Concat (System.Text.Encoding.ASCII.GetBytes (kept)).Concat (new byte [] { 1 }).ToArray ()));
                Assert.Equal (9, answer [3]);
                Assert.Equal ("h", System.Text.Encoding.ASCII.GetString (answer, 9 + kept.Length + 4, 1));
            } finally {
                page.RequestClose ();
                ModulesDatabaseCollection.Drop (provider);
                File.Delete (Path.Combine (StoragePaths.AppFolder, "ServerFiles", "UploadedFiles", "T1", name));
            }
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void InventoryFromTheTerminalSetsTheStockThatItIsSentBack (string kind)
        {
            Run (kind, provider => {
                var bread = new Item { Name = "Bread" }.CommitChanges ();
                var data = new MemoryStream ();
                var w = new BinaryWriter (data);
                w.Write (0u); w.Write (new byte [16]); w.Write (0u); w.Write (0); w.Write ((byte) 0); w.Write (1); // one line: 3 counted
                w.Write (1u); w.Write ((int) bread.Id); w.Write (new byte [12]); w.Write ((byte) 0); w.Write (1u); w.Write (0u); w.Write (3u);

                Assert.Equal (21, Exchange (Frame (21, data.ToArray ())) [3]);
                Assert.Equal (3, Item.GetAvailability (bread.Id, 1));

                byte [] stock = new byte [] { 0, 0, 0, 0, 0, 1, 0, 0, 0 }.Concat (BitConverter.GetBytes (1))
                    .Concat (BitConverter.GetBytes ((int) bread.Id)).Concat (new byte [12]).ToArray ();
                byte [] answer = Exchange (Frame (14, stock));
                Assert.Equal (14, answer [3]);
                Assert.Equal (3000u, BitConverter.ToUInt32 (answer, 25));
            });
        }

        [Fact]
        public void StockOfAnItemOutsideTheRegistersProjectsIsSentFromTheRegistersLocation ()
        {
            Run ("SQLite", provider => {
                var milk = new Item { Name = "Milk", ProektId = 2 }.CommitChanges ();
                byte [] stock = new byte [] { 0, 0, 0, 0, 0, 1, 0, 0, 0 }.Concat (BitConverter.GetBytes (1))
                    .Concat (BitConverter.GetBytes ((int) milk.Id)).Concat (new byte [12]).ToArray ();
                Assert.Equal (14, Exchange (Frame (14, stock)) [3]);
            });
        }

        [Fact]
        public void FirmwareNewerThanTheTerminalsIsSent ()
        {
            DataProvider provider = Connect ("SQLite");
            var page = new WbpImport ();
            string firmware = Path.Combine (StoragePaths.AppFolder, "ServerFiles", "FirmwareUpdate", "resposFront_2026-01-02_03-04-05.tar.gz");
            try {
                File.WriteAllText (firmware, "fw");
                byte [] answer = Exchange (Frame (9, new byte [] { 0, 0, 0, 0, 1 }));
                Assert.Equal (9, answer [3]);
                Assert.Equal ("resposFront_2026-01-02_03-04-05.tar.gz", System.Text.Encoding.ASCII.GetString (answer, 9, answer [8]));
                Assert.Equal ("fw", System.Text.Encoding.ASCII.GetString (answer, 9 + answer [8] + 4, 2));

                uint later = (uint) (new DateTime (2027, 1, 1) - new DateTime (1970, 1, 1)).TotalSeconds;
                answer = Exchange (Frame (9, BitConverter.GetBytes (later).Concat (new byte [] { 1 }).ToArray ()));
                Assert.Equal (15, answer.Length);
            } finally {
                page.RequestClose ();
                ModulesDatabaseCollection.Drop (provider);
                File.Delete (firmware);
            }
        }
    }
}
