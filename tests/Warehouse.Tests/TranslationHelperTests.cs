using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using TranslationHelper;
using Xunit;

namespace Warehouse.Tests
{
    public class TranslationHelperTests
    {
        static string NewFolder ()
        {
            string folder = Path.Combine (Path.GetTempPath (), "th-" + Guid.NewGuid ().ToString ("N"));
            Directory.CreateDirectory (folder);
            return folder;
        }

        [Fact]
        public void CommandLineWritesPotWithGetStringCalls ()
        {
            string folder = NewFolder ();
            string dll = Path.Combine (folder, "Demo.dll"), pot = Path.Combine (folder, "out.pot");
            const string source = @"namespace Demo {
  public static class Translator { public static string GetString (string message, string context = null) { return message; } }
  public class Page {
    public string Title = Translator.GetString (""Page title"");
    public string Open () { return Translator.GetString (""Open"", ""File menu"") + Translator.GetString (Title); }
    public System.Func<string> Later (string who) { return () => who + Translator.GetString (""Say \""hi\"""", ""Greeting""); }
  }
}";
            CompilerResults built = CodeDomProvider.CreateProvider ("CSharp").CompileAssemblyFromSource (
                new CompilerParameters { OutputAssembly = dll }, source);
            Assert.Empty (built.Errors);

            string exe = new Uri (typeof (FrmMain).Assembly.CodeBase).LocalPath;
            using (Process process = Process.Start (new ProcessStartInfo ("mono", $"\"{exe}\" -a \"{dll}\" -p Demo -pot \"{pot}\"") { UseShellExecute = false, RedirectStandardError = true })) {
                string errors = process.StandardError.ReadToEnd ();
                bool exited = process.WaitForExit (60000);
                if (!exited)
                    process.Kill ();
                Assert.True (exited, "the tool opened its window instead of writing the pot file");
                Assert.True (File.Exists (pot), exe + errors);
            }

            string text = File.ReadAllText (pot).Replace ("\r", "");
            Assert.StartsWith ("# LANGUAGE translation of Demo.", text);
            Assert.Contains ("#: System.Void Demo.Page::.ctor()\nmsgid \"Page title\"\nmsgstr \"\"", text);
            Assert.Contains ("#: System.String Demo.Page::Open()\nmsgctxt \"File menu\"\nmsgid \"Open\"\nmsgstr \"\"", text);
            // A capturing lambda lives in a type nested in Page.
            Assert.Matches ("#: System.String Demo.Page/\\S+\nmsgctxt \"Greeting\"\nmsgid \"Say \\\\\"hi\\\\\"\"", text);
            Assert.Equal (4, text.Split (new [] { "msgid " }, StringSplitOptions.None).Length - 1);
        }

        static Type RunMainAndClose (bool closeWithCancel)
        {
            MethodInfo main = typeof (FrmMain).Assembly.EntryPoint;
            Exception failure = null;
            var thread = new Thread (() => { try { main.Invoke (null, new object [] { new string [0] }); } catch (Exception e) { failure = e; } });
            thread.SetApartmentState (ApartmentState.STA);
            thread.Start ();
            Form shown = null;
            for (int i = 0; i < 300 && shown == null; i++) {
                Thread.Sleep (100);
                shown = Application.OpenForms.Cast<Form> ().FirstOrDefault (f => f.Visible);
            }
            Assert.True (shown != null, failure?.ToString ());
            shown.Invoke (new Action (() => {
                if (closeWithCancel)
                    shown.DialogResult = DialogResult.Cancel;
                else
                    shown.Close ();
            }));
            Assert.True (thread.Join (30000));
            return shown.GetType ();
        }

        [Fact]
        public void SetupIsAskedWhenPotLocaleOrProjectIsUnusable ()
        {
            string folder = NewFolder ();
            string pot = Path.Combine (folder, "Demo.pot");
            // Header only: entries would need the tool's own exe as the entry assembly (MessageValue's icons).
            File.WriteAllText (pot, "msgid \"\"\nmsgstr \"\"\n");
            string locales = Path.Combine (folder, "locale");
            Directory.CreateDirectory (Path.Combine (locales, "pt_BR"));

            var unusable = new Action [] {
                () => LocalConfig.PotFile = pot + ".missing",
                () => LocalConfig.LocaleFolder = locales + "-missing",
                () => LocalConfig.ProjectName = string.Empty,
                () => LocalConfig.AskForSetupOnStartup = true,
            };
            foreach (Action spoil in unusable) {
                LocalConfig.PotFile = pot;
                LocalConfig.LocaleFolder = locales;
                LocalConfig.ProjectName = "Demo";
                LocalConfig.AskForSetupOnStartup = false;
                spoil ();
                Assert.Equal (typeof (DlgSetup), RunMainAndClose (true));
            }

            LocalConfig.AskForSetupOnStartup = false;
            Assert.Equal (typeof (FrmMain), RunMainAndClose (false));
        }
    }
}
