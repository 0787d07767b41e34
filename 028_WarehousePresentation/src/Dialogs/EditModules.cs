/*
 * Lets the user switch add-in modules on or off and stores the set of disabled modules in the
 * database. When the dialog is built, savedDisabled takes the stored set, passed through
 * AddinModules.Expand against the loaded modules, and the switch list starts from it. Save stays
 * disabled unless the configuration tables exist and the switches differ from that set. Saving
 * passes the chosen set through Expand, stores it and asks about a restart. If the user agrees and
 * every open page closes, the database state is applied and a restart is queued; otherwise the
 * dialog just closes with Ok.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
    public class EditModules : DialogBase
    {
        Gtk.Dialog dlgEditModules;
        Gtk.Label lblInfo;
        Gtk.Button btnSave;
        Gtk.Button btnCancel;

        Gtk.Label lblSave;
        Gtk.Label lblCancel;

        private ModuleSwitchList moduleList;
        /// <summary>The set that is in the database now, to know whether anything changed.</summary>
        private HashSet<string> savedDisabled;

        public override Gtk.Dialog DialogControl { get { return dlgEditModules; } }

        public EditModules()
        {
            Initialize();
        }

        protected override void InitializeForm()
        {
            // The modules the binaries actually load; a switch nothing listens to would disable nothing.
            moduleList = new ModuleSwitchList(AddinModules.GetModules());
            // Read before any widget exists, so the starting switches and the later comparison use
            // the same set.
            savedDisabled = AddinModules.Expand(AddinModules.GetDisabled(), moduleList.Modules);

            dlgEditModules = new Dialog
            {
                Modal = true,
                TransientFor = PresentationDomain.MainForm?.Window,
                DefaultWidth = 640,
                DefaultHeight = 600,
            };

            var main = new Gtk.Box(Gtk.Orientation.Vertical, 8) { MarginTop = 12, MarginBottom = 12, MarginStart = 12, MarginEnd = 12, Vexpand = true };

            lblInfo = new Label { Xalign = 0, Wrap = true };
            lblInfo.AddCssClass("axis-muted");
            main.Append(lblInfo);

            main.Append(moduleList.Widget);

            var footer = new Gtk.Box(Gtk.Orientation.Horizontal, 6);
            footer.Append(new Gtk.Box(Gtk.Orientation.Horizontal, 0) { Hexpand = true });

            btnSave = CreateButton("Ok.png", out lblSave);
            btnSave.Clicked += btnSave_Clicked;
            footer.Append(btnSave);

            btnCancel = CreateButton("Cancel.png", out lblCancel);
            btnCancel.Clicked += (o, e) => dlgEditModules.Respond(ResponseType.Cancel);
            footer.Append(btnCancel);

            main.Append(footer);
            dlgEditModules.ContentArea.Append(main);

            base.InitializeForm();
            InitializeFormStrings();

            // The Changed handler is attached after this first assignment, and UpdateSaveButton is
            // called once directly to set Save's starting state.
            moduleList.Disabled = savedDisabled;
            // Without the configuration tables the switches stay visible but cannot be changed.
            moduleList.Sensitive = AddinModules.IsAvailable;
            moduleList.Changed += (o, e) => UpdateSaveButton();
            UpdateSaveButton();
        }

        /// <summary>
        /// The label is handed back through out, so InitializeFormStrings can set its text
        /// separately from building the button.
        /// </summary>
        private static Gtk.Button CreateButton(string image, out Label label)
        {
            var box = new Gtk.Box(Gtk.Orientation.Horizontal, 4) { Halign = Align.Center };
            box.Append(FormHelper.LoadImage(image, 24, 24));
            label = new Label();
            box.Append(label);
            return new Button { Child = box, WidthRequest = 120, HeightRequest = 34 };
        }

        protected override void InitializeFormStrings()
        {
            dlgEditModules.Title = Translator.GetString("Modules");
            lblInfo.SetText(AddinModules.IsAvailable
                ? string.Format(Translator.GetString("Turn off what this business does not use: its menus, screens and settings disappear. The choice is saved in the database, so every {0} that works with it applies it when it starts."), DataHelper.ProductName)
                : Translator.GetString("This database has no tables for the configuration, so the modules cannot be changed."));
            lblSave.SetText(Translator.GetString("Save"));
            lblCancel.SetText(Translator.GetString("Cancel"));
        }

        private void UpdateSaveButton()
        {
            // SetEquals ignores order, so toggling a switch off and on again disables Save once
            // more.
            btnSave.Sensitive = AddinModules.IsAvailable && !moduleList.Disabled.SetEquals(savedDisabled);
        }

        private void btnSave_Clicked(object o, EventArgs args)
        {
            // The chosen set goes through Expand again before saving, the same way the stored set
            // was when loaded.
            var disabled = AddinModules.Expand(moduleList.Disabled, moduleList.Modules);
            AddinModules.SaveDisabled(disabled);
            BusinessDomain.FeedbackProvider.TrackEvent("Modules", "Changed");

            // CloseAllPages runs only after the user picks Apply. If it returns false, the else
            // branch runs: the change stays saved but no restart is queued.
            if (Message.ShowDialog(Translator.GetString("Restart now?"), null,
                    string.Format(Translator.GetString("In order for the change to take effect you need to restart {0}. Do you want to restart {0} now?"), DataHelper.ProductName),
                    "Question.png", MessageButtons.Apply | MessageButtons.Cancel) == ResponseType.Apply
                && PresentationDomain.MainForm.CloseAllPages(false))
            {
                // The database state is applied and the dialog closed before the restart is
                // queued.
                AddinModules.ApplyDatabaseState();
                dlgEditModules.Respond(ResponseType.Ok);
                PresentationDomain.QueueRestart();
            }
            else
                dlgEditModules.Respond(ResponseType.Ok);
        }
    }
}
