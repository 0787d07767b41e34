using System.Diagnostics;
using System.Reflection;
using Gtk;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// Runs a program start from its Main in a child process (Gtk# lives once a process), with its
    /// own home folder, and answers the dialogs the way a user would.
    /// </summary>
    public class StartTests : IDisposable
    {
        readonly List<string> homes = new List<string> ();

        public void Dispose ()
        {
            foreach (string home in homes)
                Directory.Delete (home, true);
        }

        static readonly string root = Path.GetFullPath (Path.Combine (AppContext.BaseDirectory, "../../../../.."));

        /// <summary>
        /// Starts <paramref name="program"/> (MineLor or MineLor.SUPTO) in a child process; each
        /// word of <paramref name="answers"/> answers one dialog in turn. Returns what the child
        /// saw, one line a window.
        /// </summary>
        static string RunStart (string program, string home, params string [] answers)
        {
            string driver = Path.Combine (AppContext.BaseDirectory, "StartDriver.exe");
            if (!File.Exists (driver)) {
                string source = Path.Combine (home, "StartDriver.cs");
                File.WriteAllText (source, "class StartDriver { static int Main (string [] a) { return Warehouse.Tests.StartTests.DriveChild (a); } }");
                Run ("mcs", $"-out:\"{driver}\" -r:\"{typeof (StartTests).Assembly.Location}\" \"{source}\"", home);
            }
            string exe = Path.Combine (root, "build", program, "bin", "Debug", "net48", program + ".exe");
            return Run ("mono", $"\"{driver}\" \"{exe}\" {string.Join (" ", answers)}", home);
        }

        static string Run (string file, string arguments, string home)
        {
            var info = new ProcessStartInfo (file, arguments) {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = home
            };
            info.EnvironmentVariables ["HOME"] = home;
            info.EnvironmentVariables ["XDG_CONFIG_HOME"] = Path.Combine (home, ".config");
            info.EnvironmentVariables ["XDG_DATA_HOME"] = Path.Combine (home, ".local/share");
            using (Process process = Process.Start (info)) {
                Task<string> error = process.StandardError.ReadToEndAsync ();
                string output = process.StandardOutput.ReadToEnd ();
                Assert.True (process.WaitForExit (180000), "timed out");
                return output + error.Result;
            }
        }

        [Fact]
        public void MineLorCreatesSqliteDatabaseAndOpensMainWindowAfterLogin ()
        {
            string home = NewHome ();
            string output = RunStart ("MineLor", WriteConfig (home, "MineLor", "MineLor.exe.config"), "wrong", "ok");
            Assert.Contains ("Invalid user name or password!", output);
            Assert.Contains ("main window: Label/_Barcode Printer mnuFile mnuEdit mnuOperations NewTouchScreenSale NewMobileSale PriceChecker mnuReports mnuTools Label/_Barcode Printer ReportsMenu Report mnuHelp", output);
            Assert.True (File.Exists (Path.Combine (home, "db.db3")), output);
        }

        [Fact]
        public void MineLorRefusesDatabaseOfUnknownLocalization ()
        {
            string home = NewHome ();
            using (Data.DataProvider provider = OpenDatabase (home, true))
                provider.SetConfiguration ("LocalizationCode", null, "xx");
            string output = RunStart ("MineLor", WriteConfig (home, "MineLor", "MineLor.exe.config"), "ok");
            Assert.Contains ("This database is not compatible with MineLor Universal", output);
            Assert.DoesNotContain ("dlgUserLogin", output);
            Assert.DoesNotContain ("main window", output);
        }

        [Fact]
        public void SuptoConvertsDatabaseOnlyAfterYesAndOwnerLogin ()
        {
            string home = NewHome ();
            RunStart ("MineLor", WriteConfig (home, "MineLor", "MineLor.exe.config"), "cancel");
            WriteConfig (home, "MineLor SUPTO", "MineLor.SUPTO.exe.config");

            string output = RunStart ("MineLor.SUPTO", home, "no");
            Assert.Contains ("Do you want to convert it?", output);
            Assert.DoesNotContain ("main window", output);
            using (Data.DataProvider provider = OpenDatabase (home, false))
                Assert.NotEqual ("bg", provider.GetConfigurationByKey ("LocalizationCode"));

            output = RunStart ("MineLor.SUPTO", home, "yes", "ok", "ok");
            Assert.Contains ("main window", output);
            using (Data.DataProvider provider = OpenDatabase (home, false))
                Assert.Equal ("bg", provider.GetConfigurationByKey ("LocalizationCode"));
        }

        /// <summary>Points the program's configuration at the SQLite file db.db3 in the home folder.</summary>
        static string WriteConfig (string home, string folder, string file)
        {
            string dir = Path.Combine (home, ".config", folder);
            Directory.CreateDirectory (dir);
            File.WriteAllText (Path.Combine (dir, file), $"<configuration><appSettings><add key=\"DbDatabase\" value=\"{Path.Combine (home, "db.db3")}\" /></appSettings></configuration>");
            return home;
        }

        static Data.DataProvider OpenDatabase (string home, bool create)
        {
            string file = Path.Combine (home, "db.db3");
            var provider = Data.DataProvider.CreateProvider ("Warehouse.Data.SQLite.DataProvider", null, "", 0, "", "");
            if (create)
                provider.CreateDatabase (file);
            provider.Database = file;
            return provider;
        }

        string NewHome ()
        {
            string home = Path.Combine (Path.GetTempPath (), "minelor-" + Guid.NewGuid ().ToString ("N"));
            Directory.CreateDirectory (home);
            homes.Add (home);
            return home;
        }

        /// <summary>
        /// In the child: every half second the newest dialog is answered with the next answer
        /// ("ok", "cancel", "yes", "no"; "wrong" logs in with a wrong password); the main window is reported with its menus and closed.
        /// </summary>
        public static int DriveChild (string [] args)
        {
            var answers = new Queue<string> (args.Skip (1));
            GLib.Timeout.Add (500, () => {
                foreach (Window window in Window.ListToplevels ().Where (w => w.Visible)) {
                    var dialog = window as Dialog;
                    if (dialog != null && dialog.Modal) {
                        Console.WriteLine ("dialog {0}: {1}", dialog.Name, Texts (dialog));
                        string answer = answers.Count > 0 ? answers.Dequeue () : "cancel";
                        if ((answer == "ok" || answer == "wrong") && dialog.Name == "dlgUserLogin") {
                            Descendants (dialog).OfType<Entry> ().First ().Text = answer == "wrong" ? "wrong password" : "";
                            Descendants (dialog).OfType<Button> ().First (b => b.Name == "btnOK").Click ();
                        }
                        else
                            dialog.Respond ((ResponseType) Enum.Parse (typeof (ResponseType), answer, true));
                        return true;
                    }
                    if (window.Name == "frmMain") {
                        var bar = Descendants (window).OfType<MenuBar> ().First ();
                        Console.WriteLine ("main window: {0}", string.Join (" ", bar.Children.Select (c => c.Name)));
                        foreach (MenuItem item in bar.Children.OfType<MenuItem> ().Where (i => i.Submenu != null))
                            Console.WriteLine ("menu {0}: {1}", item.Name, string.Join (" ", ((Menu) item.Submenu).Children.Select (c => c.Name)));
                        Application.Quit ();
                        return false;
                    }
                }
                return true;
            });
            Assembly program = Assembly.LoadFrom (args [0]);
            program.EntryPoint.Invoke (null, new object [] { new string [0] });
            Console.WriteLine ("exit");
            return 0;
        }

        static IEnumerable<Widget> Descendants (Widget widget)
        {
            yield return widget;
            var container = widget as Container;
            if (container != null)
                foreach (Widget child in container.Children)
                    foreach (Widget descendant in Descendants (child))
                        yield return descendant;
        }

        static string Texts (Widget widget)
        {
            return string.Join (" | ", Descendants (widget).OfType<Label> ().Select (l => l.Text).Where (t => t.Length > 0));
        }
    }
}
