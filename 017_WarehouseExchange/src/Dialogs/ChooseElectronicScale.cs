/*
 * Shows a dialog for picking one electronic scale from a given device list, plus a sale price
 * group and an option to send to all scales. The constructor turns the devices into device/name
 * pairs that back a single-column, single-select ListView, and the public properties read the
 * focused row, the price combo and the checkbox after the dialog closes. Arrow keys, row
 * activation and the first-row focus on realize keep selection and focus together on one row. Only
 * OK writes the "all scales" choice back to the stored add-in setting; Cancel leaves it as it was.
 */
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation;

namespace Warehouse.Exchange.Dialogs
{
    internal class ChooseElectronicScale : DialogBase
    {
        private readonly List<KeyValuePair<Device, string>> _devices;

        public ChooseElectronicScale(IEnumerable<Device> devices)
            :base()
        {
            // Each device is paired with its Name for display; the list is built before Initialize
            // so the grid has data when it is bound to it.
            _devices = devices.Select(item => new KeyValuePair<Device, string>(item, item.Name)).ToList();
            Initialize();
        }

        [Widget] private Dialog dlgChooseElectronicScale = null;
        [Widget] private Label lblPriceGroup = null;
        [Widget] private ComboBox cboPriceGroup = null;
        [Widget] private CheckButton chkAllElectronicScales = null;
        [Widget] private ScrolledWindow scwGrid = null;
        [Widget] private Button btnOK = null;
        [Widget] private Button btnCancel = null;

        private ListView _grid;

        public override Dialog DialogControl
        {
            get { return dlgChooseElectronicScale; }
        }
        
        public Device SelectedDevice
        {
            // Reads the cell in the focused row at the column index given by DataField.DeviceId
            // and casts it to Device, so the result follows focus rather than selection.
            get { return (Device)((BindingListModel)_grid.Model)[_grid.FocusedRow, (int)Data.DataField.DeviceId]; }
        }
        
        public PriceGroup SelectedPriceGroup
        {
            get { return (PriceGroup)cboPriceGroup.GetSelectedValue(); }
        }

        public bool AllDevices
        {
            get { return chkAllElectronicScales.Active; }
        }

        protected override void InitializeForm()
        {
            ComponentHelper.LoadLocalGlade(this, "ChooseElectronicScale.glade", "dlgChooseElectronicScale");
            base.InitializeForm();
            InitializeFormStrings();
            CreateGrid();
            // The combo binds its display and value to the Key and Value members of the sale price
            // groups and starts on the retail price.
            cboPriceGroup.Load(Currency.GetAllSalePriceGroups(), "Key", "Value", (int)PriceGroup.RetailPrice);
            // The checkbox starts from the last value saved by OK, so the user's previous choice
            // carries over.
            chkAllElectronicScales.Active = ExchangeConfiguration.Addin.ChooseAllElectronicScales;
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();
            dlgChooseElectronicScale.Title = Translator.GetString("Choose electronic scale");
            lblPriceGroup.SetText(Translator.GetString("Price list:"));
            chkAllElectronicScales.Label = Translator.GetString("Send to all electronic scales");
            btnOK.SetChildLabelText(Translator.GetString("OK"));
            btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
        }

        private void CreateGrid()
        {
            _grid = new ListView { Name = "gridDevices" };
            scwGrid.Add(_grid);
            _grid.Show();
            _grid.WidthRequest = 300;
            _grid.HeightRequest = 200;
            ColumnController cc = new ColumnController();
            // The one non-editable column is the only thing shown, since the header is hidden
            // below.
            cc.Add(new Column(null, "Name", 0.2, null) { MinWidth = 70, ListCell = { IsEditable = false } });
            _grid.ColumnController = cc;
            _grid.Model = new BindingListModel(_devices);
            // Single selection matches SelectedDevice, which reads just one row.
            _grid.AllowSelect = true;
            _grid.AllowMultipleSelect = false;
            _grid.CellsFucusable = false;
            _grid.RulesHint = true;
            _grid.HeaderVisible = false;
            // Selecting the first row waits for Realized, because focusing and selecting need a
            // realized widget.
            _grid.Realized += OnGridRealized;
            _grid.CellKeyPressEvent += OnGridCellKeyPressEvent;
            _grid.RowActivated += OnGridRowActivated;
        }

        private void SelectFirstRow()
        {
            // Focus is taken even with no devices; the selection steps are skipped because row 0
            // does not exist then.
            _grid.GrabFocus();
            if (_devices.Count <= 0)
            {
                return;
            }
            _grid.Selection.Select(0);
            _grid.FocusRow(0, true);
        }
  
        private void OnGridCellKeyPressEvent(object sender, CellKeyPressEventArgs e)
        {
            switch (e.GdkKey)
            {
                case Gdk.Key.Up:
                case Gdk.Key.KP_Up:
                {
                    // At the top row the key is ignored, so the selection never moves to index -1.
                    if (_grid.FocusedRow <= 0)
                    {
                        return;
                    }
                    // Clearing quietly before Select keeps a single selected row that moves with
                    // the focus.
                    _grid.Selection.QuietClear();
                    _grid.Selection.Select(_grid.FocusedRow - 1);
                    break;
                }
                case Gdk.Key.Down:
                case Gdk.Key.KP_Down:
                {
                    // With 3 rows and focus on row 2, 2 >= 3 - 1, so Down does nothing at the last
                    // row.
                    if (_grid.FocusedRow >= _grid.Model.Count - 1)
                    {
                        return;
                    }
                    _grid.Selection.QuietClear();
                    _grid.Selection.Select(_grid.FocusedRow + 1);
                    break;
                }
            }
        }

        private void btnOK_Clicked(object sender, System.EventArgs e)
        {
            // The checkbox state is saved only here, so a cancelled dialog does not change the
            // stored setting.
            ExchangeConfiguration.Addin.ChooseAllElectronicScales = chkAllElectronicScales.Active;
            dlgChooseElectronicScale.Respond(ResponseType.Ok);
        }

        private void btnCancel_Clicked(object sender, System.EventArgs e)
        {
            dlgChooseElectronicScale.Respond(ResponseType.Cancel);
        }

        private void OnGridRealized(object sender, System.EventArgs e)
        {
            SelectFirstRow();
        }

        private void OnGridRowActivated(object sender, Warehouse.Data.RowActivatedArgs e)
        {
            // Activating a row (for example a double-click or Enter) follows the same path as
            // pressing OK, including saving the checkbox.
            btnOK.Click();
        }
    }
}
