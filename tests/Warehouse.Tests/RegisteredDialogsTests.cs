using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The dialogs and pages the add-ins register, opened from the running program's own paths.
    /// </summary>
    public class RegisteredDialogsTests
    {
        static RegisteredDialogsTests ()
        {
            Application.Init ();
        }

        internal static IEnumerable<Widget> Descendants (Widget widget)
        {
            yield return widget;
            if (widget is Container container)
                foreach (Widget child in container.Children)
                    foreach (Widget descendant in Descendants (child))
                        yield return descendant;
        }

        /// <summary>Calls <paramref name="answer"/> with the first visible dialog named <paramref name="name"/> once it shows.</summary>
        internal static void WhenShown (string name, System.Action<Dialog> answer)
        {
            GLib.Timeout.Add (100, () => {
                Dialog dialog = Window.ListToplevels ().OfType<Dialog> ().FirstOrDefault (d => d.Visible && d.Name == name);
                if (dialog == null)
                    return true;
                answer (dialog);
                return false;
            });
        }

        [Fact]
        public void TheFirstStartRunsTheSetupAssistantWithTheRegisteredPurposesAndSteps ()
        {
            var config = new InMemoryConfigurationHolder ();
            BusinessDomain.AppConfiguration = config;
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            // the database choice searches for a server on a worker: this thread is the one that shows its choices
            Warehouse.Component.ComponentHelper.SetUIThread ();
            var purposes = new List<string> ();
            var titles = new List<string> ();
            WhenShown ("dlgAssistant", dialog => {
                List<RadioButton> choices = Descendants (dialog).OfType<RadioButton> ().ToList ();
                purposes.AddRange (choices.Select (choice => Descendants (choice).OfType<Label> ().Single ().Text));
                choices.Single (choice => Descendants (choice).OfType<Label> ().Single ().Text == "Barcode and label printing").Active = true;
                Button next = Descendants (dialog).OfType<Button> ().Single (b => b.Name == "btnNext");
                titles.Add (dialog.Title);
                next.Click ();
                titles.Add (dialog.Title);
                // the database choice offers its choices once its search for a server on the Internet is over; the embedded database finishes the setup
                GLib.Timeout.Add (100, () => {
                    RadioButton sqlite = Descendants (dialog).OfType<RadioButton> ().FirstOrDefault (r => Descendants (r).OfType<Label> ().Any (l => l.Text == "Embedded SQLite database"));
                    if (sqlite == null)
                        return true;
                    sqlite.Active = true;
                    next.Click ();
                    return false;
                });
            });

            PresentationDomain.RunSetupAssistant ();

            Assert.Equal (new [] { "Панель управления.", "Advanced operations app I want to configure all operations", "Serving", "Quick invoices generation", "Barcode and label printing" }, purposes);
            Assert.Equal (new [] { "Purpose", "Install new or alternate version of Warehouse" }, titles);
            Assert.Equal ("SalePage", config.StartupPageClass);
            Assert.True (config.AppSetupFinished);
        }

        [Fact]
        public void TheSetupAssistantComesBackAtEachStartUntilItIsFinished ()
        {
            var config = new InMemoryConfigurationHolder ();
            BusinessDomain.AppConfiguration = config;
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            int shown = 0;
            System.EventHandler cancel = (sender, e) => {
                shown++;
                GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Cancel); return false; });
            };
            DialogBase.DialogShown += cancel;
            try {
                PresentationDomain.RunSetupAssistant ();
                Assert.Equal (1, shown);
                Assert.False (config.AppSetupFinished);

                config.AppSetupFinished = true;
                PresentationDomain.RunSetupAssistant ();
                Assert.Equal (1, shown);
            } finally {
                DialogBase.DialogShown -= cancel;
            }
        }

        [Fact]
        public void TheToolsSettingsItemOfTheMainWindowOpensTheSettingsDialog ()
        {
            BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            FrmMain main = new FrmMain ();
            bool opened = false;
            WhenShown ("dlgSettings", dialog => {
                opened = true;
                dialog.Respond (ResponseType.Cancel);
            });

            main.MainMenu.FindMenuItem ("mnuToolsSetup", true).Item.Activate ();

            Assert.True (opened);
            main.Window.Destroy ();
        }

        [Fact]
        public void TheEditMenuOpensTheListTheItemIsNamedFor ()
        {
            BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            PresentationTests.ConnectNewDatabase ("registered-dialogs-edit-menu");
            FrmMain main = new FrmMain ();
            string title = null;
            WhenShown ("dlgChooseEdit", dialog => {
                title = dialog.Title;
                dialog.Respond (ResponseType.Cancel);
            });

            main.MainMenu.FindMenuItem ("mnuEditPartners", true).Item.Activate ();

            Assert.Equal ("Partners", title);
            main.Window.Destroy ();
        }

        [Fact]
        public void TheSettingsDialogShowsTheTelemetryPageAndStoresItsSetting ()
        {
            var config = new InMemoryConfigurationHolder ();
            BusinessDomain.AppConfiguration = config;
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            FrmMain main = new FrmMain ();
            List<string> tabs = null;
            WhenShown ("dlgSettings", dialog => {
                Notebook pages = Descendants (dialog).OfType<Notebook> ().Single (n => n.Name == "nbkMain");
                tabs = pages.Children.Select (page => pages.GetTabLabelText (page)).ToList ();
                Descendants (dialog).OfType<CheckButton> ().Single (c => c.Label == "Send telemetry information").Active = true;
                Descendants (dialog).OfType<Button> ().Single (b => b.Name == "btnOK").Click ();
            });

            main.MainMenu.FindMenuItem ("mnuToolsSetup", true).Item.Activate ();

            Assert.Contains ("Telemetry", tabs);
            Assert.True ((bool) SettingsPagesTests.Get (SettingsPagesTests.Addin (config, "SyncConfiguration"), "SendTelemetry"));
            main.Window.Destroy ();
        }
    }
}
