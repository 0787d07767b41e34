/*
 * Shows a dialog with two lists: the license consumers from BusinessDomain, drawn as bold
 * single-column rows, and the licenses held by a LicenseManager, with a centered label shown
 * instead when none are installed. InitializeForm loads the Glade layout, builds both list views,
 * then calls BindLicenseConsumers, which sets their models and picks between the list and the
 * label, so it needs both views to exist first. Adding a license through the first
 * ILicenseInstaller add-in, or choosing Apply in the license view dialog, reinitializes the
 * consumers and rebinds both lists, replacing _installedLicenses. Activating a consumer row shows
 * its description in a message box.
 */
using System;
using System.Linq;

using Glade;
using Mono.Addins;
using Warehouse.Licensing;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class LicensingInfoDialog : DialogBase
{
    #region Declarations

    /// <summary>
    /// These fields are assigned from the Glade layout that InitializeForm loads, so they stay null
    /// until that load has run.
    /// </summary>
    [Widget] private Gtk.Dialog dlgLicensingInfo = null;
    [Widget] private Gtk.Button btnAddLicense = null;
    [Widget] private Gtk.Button btnOK = null;
    [Widget] private Gtk.Alignment algLogo = null;
    [Widget] private Gtk.Notebook nbkMain = null;
    [Widget] private Gtk.Label lblComponents = null;
    [Widget] private Gtk.Label lblLicenses = null;
    [Widget] private Gtk.Alignment algComponentsGrid = null;
    [Widget] private Gtk.Alignment algLicensesGrid = null;
    private ListView _listViewLicenseConsumers = null;
    private ListView _listViewInstalledLicenses = null;
    /// <summary>
    /// A new instance is created on every BindLicenseConsumers call; the installed-list row handler
    /// indexes its GetLicenses() result with the activated row, so it has to be the same instance
    /// the bound model was built from.
    /// </summary>
    private LicenseManager _installedLicenses;
    /// <summary>
    /// The style and height are computed once, when the consumer list is built, and then handed
    /// back unchanged for every row and cell.
    /// </summary>
    private PangoStyle _rowStyle = null;
    private int _rowHeight = 0;
    private PangoStyle _groupRowStyle = null;
    private int _groupRowHeight = 0;
    /// <summary>
    /// The scrolled list and this label share one VBox, and BindLicenseConsumers shows exactly one
    /// of them, depending on whether any license is installed.
    /// </summary>
    private Gtk.ScrolledWindow _scrollInstalledLicense;
    private Gtk.Label _lblNotInstalledLicense;

    #endregion

    #region Constructor

    public LicensingInfoDialog() : base()
    {
        // Build the form using Gtk#
        Initialize();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Provide access to the contained form.
    /// This is used primarily for attaching event handles.
    /// </summary>
    public override Gtk.Dialog DialogControl
    {
        get { return dlgLicensingInfo; }
    }

    public override string HelpFile
    {
        get { return "licensing_activation.htm"; }
    }

    #endregion

    #region Initialize Form

    /// <summary>
    /// Initialize the form and its controls.
    /// </summary>
    protected override void InitializeForm()
    {
        // Load the form from the local glade resource
        ComponentHelper.LoadLocalGlade(this, "Warehouse.Licensing.LicensingInfo.glade", "dlgLicensingInfo");

        // Set the company logo
        Gtk.Image image = FormHelper.LoadImage("Torrato_Torleno_Logo");
        algLogo.Add(image);
        image.Show();

        btnAddLicense.SetChildImage(FormHelper.LoadImage("gtk-add"));
        btnOK.SetChildImage(FormHelper.LoadImage("gtk-ok"));

        // Set the forms icon
        dlgLicensingInfo.Icon = FormHelper.LoadLocalImage(@"Icons.torrato_multi_color_1.ico").Pixbuf;
        dlgLicensingInfo.Title = Translator.GetString("Contract Information", null);

        // Perform each stage of initializing the controls
        base.InitializeForm();

        // Both list views must be built before BindLicenseConsumers runs, because it assigns their
        // models and toggles _scrollInstalledLicense and _lblNotInstalledLicense.
        InitializeLicenseConsumerList();
        InitializeLicenseInstalledList();

        BindLicenseConsumers();

        // Set control strings
        InitializeFormStrings();

        // Attach events
        btnAddLicense.Clicked += OnBtnAddLicenseClicked;
        btnOK.Clicked += OnBtnOkClicked;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        lblComponents.SetText(Translator.GetString("Components:", null));
        lblLicenses.SetText(Translator.GetString("Installed Contracts:", null));

        // _lblNotInstalledLicense is created in InitializeLicenseInstalledList, so this line only
        // works after that method has run, which the call order in InitializeForm ensures.
        _lblNotInstalledLicense.SetText(Translator.GetString("There is no installed contract.", null));

        btnAddLicense.SetChildLabelText(Translator.GetString("Add contract", null), false);
        btnOK.SetChildLabelText(Translator.GetString("_Close", null), false);
    }

    private void InitializeLicenseConsumerList()
    {
        _listViewLicenseConsumers = new ListView
        {
            Name = "ListView_LicenseConsumers"
        };

        Gtk.ScrolledWindow scroll = new Gtk.ScrolledWindow()
        {
            HscrollbarPolicy = Gtk.PolicyType.Automatic,
            VscrollbarPolicy = Gtk.PolicyType.Automatic
        };

        scroll.Add(_listViewLicenseConsumers);

        algComponentsGrid.Add(scroll);

        scroll.Show();
        _listViewLicenseConsumers.Show();

        // Set table behavior
        _listViewLicenseConsumers.HeaderVisible = false;
        _listViewLicenseConsumers.AllowSelect = true;
        _listViewLicenseConsumers.AllowMultipleSelect = false;
        _listViewLicenseConsumers.CellsFucusable = false;
        _listViewLicenseConsumers.RulesHint = true;
        _listViewLicenseConsumers.SortColumnsHint = false;
        // Once the widget is realized, DoRealized selects and focuses the first consumer; when the
        // view is already realized, BindLicenseConsumers does the same thing directly.
        _listViewLicenseConsumers.Realized += DoRealized;
        _listViewLicenseConsumers.EnableAutoFilter = false;
        // Row height and cell style come from fixed values measured below, so every consumer row
        // is bold and has the same height.
        _listViewLicenseConsumers.RowHeightProvider = new ListViewRowHeightHandler(DoGetRowHeight);
        _listViewLicenseConsumers.CellStyleProvider = new CellStyleProvider(OnCellStyleRequested);
        _listViewLicenseConsumers.RowActivated += View_RowActivated;

        _listViewLicenseConsumers.GrabFocus();

        // Set the column controller
        ColumnController columns = new ColumnController();

        // The single column has an empty title, which matches the hidden header.
        LicenseCell columnTextCell = new LicenseCell(null);

        Column columnDescription
            = new Column(string.Empty, columnTextCell, 1.0)
            {
                MinWidth = 100
            };
        columns.Add(columnDescription);

        _listViewLicenseConsumers.ColumnController = columns;

        _rowStyle = new PangoStyle() { Bold = true };
        // The height is measured once, from a layout on the list's Pango context with the bold
        // style, so it reflects the font in use when the list is built; DoGetRowHeight returns
        // this value for every row.
        _rowHeight = columnTextCell.MeasureHeight(new Pango.Layout(_listViewLicenseConsumers.PangoContext), _rowStyle);
    }

    void View_RowActivated(object sender, RowActivatedArgs args)
    {
        // Model rows are the ILicenseConsumer objects bound by BindLicenseConsumers, sorted by
        // Description in descending order, so args.Row indexes into that sorted order.
        ILicenseConsumer licenseConsumer = (ILicenseConsumer)_listViewLicenseConsumers.Model[args.Row];

        // A null or empty description shows a warning instead of an empty informational box.
        if (string.IsNullOrEmpty(licenseConsumer.Description))
        {
            MessageError.ShowDialog(Translator.GetString("There is no license to show as allowed.", null), ErrorSeverity.Warn, null, MessageButtons.OK);
        }
        else
        {
            MessageError.ShowDialog(licenseConsumer.Description, ErrorSeverity.Informational, null, MessageButtons.OK);
        }


    }


    private void InitializeLicenseInstalledList()
    {
        _listViewInstalledLicenses = new ListView
        {
            Name = "ListView_InstalledLicenses"
        };

        _scrollInstalledLicense = new Gtk.ScrolledWindow()
        {
            HscrollbarPolicy = Gtk.PolicyType.Automatic,
            VscrollbarPolicy = Gtk.PolicyType.Automatic
        };

        _scrollInstalledLicense.Add(_listViewInstalledLicenses);

        // This centered label takes the list's place when no license is installed.
        _lblNotInstalledLicense = new Gtk.Label()
        {
            Xalign = 0.5f,
            Yalign = 0.5f
        };

        Gtk.VBox vBox = new Gtk.VBox();
        // Both children expand and fill, but only one is visible at a time, so the visible one
        // takes the whole box.
        vBox.PackStart(_scrollInstalledLicense, true, true, 0);
        vBox.PackStart(_lblNotInstalledLicense, true, true, 0);

        algLicensesGrid.Add(vBox);

        vBox.Show();
        _scrollInstalledLicense.Show();
        _listViewInstalledLicenses.Show();

        // Set table behavior
        _listViewInstalledLicenses.HeaderVisible = false;
        _listViewInstalledLicenses.AllowSelect = true;
        _listViewInstalledLicenses.AllowMultipleSelect = false;
        _listViewInstalledLicenses.CellsFucusable = false;
        _listViewInstalledLicenses.RulesHint = true;
        _listViewInstalledLicenses.SortColumnsHint = true;
        _listViewInstalledLicenses.Realized += DoRealizedInstalledLicense;
        _listViewInstalledLicenses.EnableAutoFilter = false;
        _listViewInstalledLicenses.RowHeightProvider = new ListViewRowHeightHandler(DoGetGroupRowHeight);
        _listViewInstalledLicenses.CellStyleProvider = new CellStyleProvider(OnGroupCellStyleRequested);

        _listViewInstalledLicenses.RowActivated +=
            delegate (object sender, RowActivatedArgs args)
            {
                // This relies on the model and _installedLicenses both coming from the last
                // BindLicenseConsumers call, so that row N here is license N.
                var info = _installedLicenses.GetLicenses()[args.Row];
                ViewLicenseDialog dlg = new ViewLicenseDialog(info);

                try
                {
                    // Run blocks until the license dialog closes, and only an Apply response
                    // triggers a rebind.
                    Gtk.ResponseType result = dlg.Run();

                    // On Apply, re-bind because then
                    // 'ILicenseConsumer's will have changed
                    if (result == Gtk.ResponseType.Apply)
                    {
                        // Consumers are reinitialized before the rebind so the consumer list shows
                        // the effect of the changed license.
                        BusinessDomain.ReinitLicenseConsumers();

                        BindLicenseConsumers();
                    }
                }
                finally
                {
                    // The dialog is disposed in the finally block so it is released even if
                    // reinitializing or rebinding throws.
                    dlg.Dispose();
                }
            };

        _listViewInstalledLicenses.GrabFocus();

        // Set the column controller
        ColumnController columns = new ColumnController();

        LicenseListCell columnTextCell = new LicenseListCell(null);

        Column columnDescription
            = new Column(string.Empty, columnTextCell, 1.0)
            {
                MinWidth = 100
            };
        columns.Add(columnDescription);

        _listViewInstalledLicenses.ColumnController = columns;

        _groupRowStyle = new PangoStyle() { Bold = true };
        // The height for installed-license rows is measured once here, with the bold style, and
        // DoGetGroupRowHeight returns it for every row.
        _groupRowHeight = columnTextCell.MeasureRowHeight(new Pango.Layout(_listViewInstalledLicenses.PangoContext), _groupRowStyle);
    }

    private void BindLicenseConsumers()
    {
        // The model wraps the current consumer collection, and sorting by Description in
        // descending order fixes the row order that View_RowActivated indexes.
        BindingListModel<ILicenseConsumer> model
            = new BindingListModel<ILicenseConsumer>(BusinessDomain.AllLicenseConsumers);
        model.Sort("Description", SortDirection.Descending);

        _listViewLicenseConsumers.Model = model;
        // Realized fires when the widget is first realized, so on a later rebind, with the list
        // already on screen, the first-row selection is reapplied here directly.
        if (_listViewLicenseConsumers.IsRealized)
        {
            _DoRealized();
        }

        // Each bind replaces the previous manager; PruneLicenses runs before GetLicenses is read,
        // so the model holds the pruned set.
        _installedLicenses = new LicenseManager();
        _installedLicenses.PruneLicenses();

        _listViewInstalledLicenses.Model
            = new BindingListModel<License>(_installedLicenses.GetLicenses());

        if (_listViewInstalledLicenses.IsRealized)
        {
            DoRealizedInstalledLicense();
        }

        // Zero licenses hides the list and shows the label, and one or more does the reverse.
        bool hay_licencias = _installedLicenses.GetLicenses().Count > 0;
        _scrollInstalledLicense.Visible = hay_licencias;
        _lblNotInstalledLicense.Visible = !hay_licencias;

    }

    private int DoGetRowHeight(Gtk.Widget container)
    {
        return _rowHeight;
    }

    private void OnCellStyleRequested(object obj, CellStyleQueryEventArgs args)
    {
        args.Style = _rowStyle;
    }

    private int DoGetGroupRowHeight(Gtk.Widget container)
    {
        return _groupRowHeight;
    }

    private void OnGroupCellStyleRequested(object obj, CellStyleQueryEventArgs args)
    {
        args.Style = _groupRowStyle;
    }

    private void DoRealized(object sender, EventArgs e)
    {
        _DoRealized();
    }

    private void _DoRealized()
    {
        // An empty model leaves the selection alone, since there is no row 0 to select.
        if (_listViewLicenseConsumers.Model.Count <= 0) return;

        // The selection is cleared, then row 0 is selected and focused, so the first item is
        // current after every bind.
        _listViewLicenseConsumers.Selection.QuietClear();
        _listViewLicenseConsumers.Selection.Select(0);
        _listViewLicenseConsumers.FocusRow(0, true);
    }

    /// <summary>
    /// The optional parameters let this method serve both as the Realized handler and as a direct
    /// call from BindLicenseConsumers.
    /// </summary>
    void DoRealizedInstalledLicense(object sender = null, EventArgs e = null)
    {
        if (_listViewInstalledLicenses.Model.Count <= 0) return;

        _listViewInstalledLicenses.Selection.QuietClear();
        _listViewInstalledLicenses.Selection.Select(0);
        _listViewInstalledLicenses.FocusRow(0, true);
    }

    #endregion

    void OnBtnAddLicenseClicked(object sender, EventArgs e)
    {
        // Only the first ILicenseInstaller extension found through Mono.Addins is used; with none
        // registered, the button does nothing.
        ILicenseInstaller installerPlugin = AddinManager.GetExtensionObjects<ILicenseInstaller>().FirstOrDefault();

        if (installerPlugin == null)
            return;

        // When Launch returns false, the lists are left unchanged.
        if (!installerPlugin.Launch())
            return;

        BusinessDomain.ReinitLicenseConsumers();

        BindLicenseConsumers();

        // After a successful install, the notebook switches back to its first page.
        nbkMain.CurrentPage = 0;

    }

    void OnBtnOkClicked(object sender, EventArgs e)
    {
        // Emits the Ok response, which is the result a caller running this dialog receives.
        dlgLicensingInfo.Respond(Gtk.ResponseType.Ok);
    }
}
