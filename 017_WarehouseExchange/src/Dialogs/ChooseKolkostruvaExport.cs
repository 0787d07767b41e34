/*
 * Edits the settings for exporting locations: one main item tag and a list of location rows, each
 * linking a local location to a city and store name. The settings are read as JSON from a
 * per-workstation custom config record, edited through a table that is rebuilt from the _locations
 * list, and written back when OK passes validation. _locations holds the LocationConfig objects,
 * and _locationItems pairs each one with its row widgets. Every rebuild first copies the entry
 * texts back into those objects so that typed text is not lost. A toggle switches the table into a
 * remove mode that adds a delete button to each row.
 */
using System;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Exchange.Dialogs
{
    internal class ChooseKolkostruvaExport: DialogBase
    {
        public ChooseKolkostruvaExport()
        {
            Initialize();
        }

        [Widget] private Dialog dlgChooseKolkostruvaExport = null;
        [Widget] private Label lblMainTag = null;
        [Widget] private Entry txtMainTag = null;
        [Widget] private Button btnChooseMainTag = null;
        [Widget] private Label lblLocations = null;
        [Widget] private Table tblLocations = null;
        [Widget] private Button btnAdd = null;
        [Widget] private ToggleButton btnRemove = null;
        [Widget] private Button btnOK = null;
        [Widget] private Button btnCancel = null;

        /// <summary>
        /// Set either by the chooser beside txtMainTag or from the saved tag id; stays null until
        /// one of them succeeds, and OK requires it.
        /// </summary>
        private ItemsTag _mainCategoryTag;
        private List<LocationConfig> _locations;
        /// <summary>
        /// Each entry holds the LocationConfig, its local-name entry, chooser button, city entry,
        /// store entry and autocomplete, in that order (Value1 to Value6).
        /// </summary>
        private List<ObjectsContainer<LocationConfig, Entry, Button, Entry, Entry, EntryAutoComplete<Location>>> _locationItems;
        /// <summary>
        /// Location list for autocomplete, loaded on first request by GetLocationSource and then
        /// reused by every row.
        /// </summary>
        private IManageableListModel<Location> _locationSource;
        private KolkostruvaExportConfig _configuration;
        /// <summary>
        /// Lets non-forced LoadLocations calls return once the table has been built.
        /// </summary>
        private bool _isTableLocationsInitialized;

        public override Dialog DialogControl
        {
            get { return dlgChooseKolkostruvaExport; }
        }

        public KolkostruvaExportConfig Configuration
        {
            // Stays null until OK succeeds, because only SaveConfiguration sets it.
            get { return _configuration; }
        }

        private void SetConfiguration(KolkostruvaExportConfig value)
        {
            _configuration = value;
        }

        protected override void InitializeForm()
        {
            ComponentHelper.LoadLocalGlade(this, "Warehouse.Exchange", "Warehouse.Exchange.Dialogs.ChooseKolkostruvaExport.glade");
            dlgChooseKolkostruvaExport.Icon = FormHelper.LoadImage("Warehouse.Presentation.stock-first-24.png").Pixbuf;
            btnAdd.SetChildImage(FormHelper.LoadImage("Warehouse.Presentation.stock-list-add-16.png"));
            btnAdd.TooltipText = "Add location";
            btnRemove.SetChildImage(FormHelper.LoadImage("Warehouse.Presentation.stock-list-remove-16.png"));
            btnRemove.TooltipText = "Remove mode";
            btnOK.SetChildImage(FormHelper.LoadImage("Warehouse.Presentation.stock-quit-24.png"));
            btnCancel.SetChildImage(FormHelper.LoadImage("Warehouse.Presentation.stock-cancel-24.png"));
            // Choosing a tag through the button stores the chosen ItemsTag; text typed by hand
            // alone does not set _mainCategoryTag.
            ChooseFieldHelper.AttachHandlers(txtMainTag, btnChooseMainTag, DataField.ItemsTagName, (control, value) =>
            {
                _mainCategoryTag = (ItemsTag)control;
            });
            btnAdd.Clicked += OnBtnAddClicked;
            // Each toggle rebuilds the table so that row remove buttons appear or disappear with
            // the mode.
            btnRemove.Toggled += (sender,args )=>LoadLocations(true);
            btnOK.Clicked += btnOK_Clicked;
            btnCancel.Clicked += btnCancel_Clicked;
            base.InitializeForm();
            // LoadConfiguration must run before LoadLocations, which iterates _locations.
            LoadConfiguration();
            LoadLocations(false);
            InitializeFormStrings();
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();
            dlgChooseKolkostruvaExport.Title = "Exchange of locations";
            lblMainTag.SetText("Main tag");
            lblLocations.SetText("Stores");
            btnOK.SetChildLabelText(Translator.GetString("OK"));
            btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
        }

        private void LoadConfiguration()
        {
            // The record is looked up by fixed keys, the current workstation id and the config
            // version; when it holds no JSON, a default config is used.
            var configuration = CustomConfig.GetOrNew("Kolkostruva ; Export configuration", string.Empty,
                "kolkostruva_export_configuration", string.Empty, null, BusinessDomain.CurrentWorkstation.Id,
                KolkostruvaExportConfig.CurrentConfigurationVersion, false).GetJsonData<KolkostruvaExportConfig>() ??
                                    new KolkostruvaExportConfig();

            // A non-positive id means no tag was saved; when the saved id no longer resolves to a
            // tag, the field stays empty and OK will ask for one.
            if (configuration.MainCategoryTagId > 0)
            {
                _mainCategoryTag = ItemsTag.GetById(configuration.MainCategoryTagId);
                if (_mainCategoryTag != null)
                {
                    txtMainTag.Text = _mainCategoryTag.Name;
                }
            }
            _locations = configuration.Locations ?? new List<LocationConfig>();           
        }

        private void SaveConfiguration()
        {
            // Locations is the same _locations list that the table edits, so the saved JSON
            // reflects the row objects as they stand after validation.
            KolkostruvaExportConfig configuration = new KolkostruvaExportConfig
            {
                MainCategoryTagId = _mainCategoryTag?.Id ?? 0,
                Locations = _locations
            };
            // The same keys as LoadConfiguration are used, so the data overwrites this
            // workstation's record and does not create a second one.
            var entity = CustomConfig.GetOrNew("Kolkostruva ; Export configuration", string.Empty,
                "kolkostruva_export_configuration", string.Empty, null, BusinessDomain.CurrentWorkstation.Id,
                KolkostruvaExportConfig.CurrentConfigurationVersion, false);
            entity.SetJsonData(configuration);
            entity.CommitChanges();
            // Published only after the commit, so callers see a configuration that has been
            // stored.
            SetConfiguration(configuration);
        }

        private void LoadLocations(bool forceUpdate)
        {
            if (_isTableLocationsInitialized && !forceUpdate)
            {
                return;
            }
            // Before the old widgets are destroyed, their texts are copied into the row objects so
            // edits survive the rebuild; LocationId is set only by the selection callbacks.
            if (_locationItems != null)
            {
                foreach (var locationItem in _locationItems)
                {
                    locationItem.Value1.LocationName = locationItem.Value2.Text;
                    locationItem.Value1.Settlement = locationItem.Value4.Text;
                    locationItem.Value1.StoreName = locationItem.Value5.Text;
                }
            }
            tblLocations.DestroyChildren();
            _locationItems = new List<ObjectsContainer<LocationConfig, Entry, Button, Entry, Entry, EntryAutoComplete<Location>>>();
            var i = 0;
            foreach (var sourceLocation in _locations)
            {
                var locationName = new Entry { Text = sourceLocation.LocationName ?? string.Empty };
                // SourceModel may still be null here; OnModelRequested lets the autocomplete load
                // the shared list when it first needs it.
                EntryAutoComplete<Location> txtLocationNameCompletion = new EntryAutoComplete<Location>("txtLocationNameCompletion")
                {
                    Entry = locationName,
                    SourceModel = _locationSource,
                    OnModelRequested = GetLocationSource
                };
                // Picking a suggestion links the row to that location by id; typing a name by hand
                // leaves LocationId unchanged.
                txtLocationNameCompletion.Selected +=(sender, args ) =>
                {
                    sourceLocation.LocationId = args.SelectedEntity.Id;
                    sourceLocation.LocationName = args.SelectedEntity.Name;
                };
                Button btnChooseLocationName = new Button { Label = "..." };
                ChooseFieldHelper.AttachHandlers(locationName, btnChooseLocationName, DataField.LocationName, (control, value) =>
                {
                    Location location = (Location)control;
                    sourceLocation.LocationId = location.Id;
                    sourceLocation.LocationName = location.Name;
                });

                var settlement = new Entry { Text = sourceLocation.Settlement ?? string.Empty };
                var storeName = new Entry { Text = sourceLocation.StoreName ?? string.Empty };

                ObjectsContainer<LocationConfig, Entry, Button, Entry, Entry, EntryAutoComplete<Location>> item = new ObjectsContainer<LocationConfig, Entry, Button, Entry, Entry, EntryAutoComplete<Location>>(sourceLocation, locationName, btnChooseLocationName, settlement, storeName, txtLocationNameCompletion);
                _locationItems.Add(item);
                // Rows are placed in list order, so row index i matches the position in
                // _locations.
                Attach((uint)i++, item);
            }
            tblLocations.ShowAll();
            // Remove mode is available only when there is at least one row to remove.
            btnRemove.Sensitive = _locationItems.Count > 0;
            _isTableLocationsInitialized = true;
        }
        
        private IManageableListModel<Location> GetLocationSource()
        {
            return _locationSource ?? (_locationSource = Location.GetForAutoComplete());
        } 

        /// <summary>
        /// Lays out one table row across columns 0 to 9: the "Local Name:" label, name entry,
        /// chooser button, spacer, "City:" label, city entry, spacer, "Store:" label, store entry,
        /// and in remove mode a delete button; only the three entries expand.
        /// </summary>
        private void Attach(uint row, ObjectsContainer<LocationConfig, Entry, Button, Entry, Entry> item)
        {          
            tblLocations.Attach(new Label{Text="Local Name:"}, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4,0);
            tblLocations.Attach(item.Value2, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            tblLocations.Attach(item.Value3, 2, 3, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            tblLocations.Attach(new Label { WidthRequest = 4 }, 3, 4, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            tblLocations.Attach(new Label { Text = "City:" }, 4, 5, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);
            tblLocations.Attach(item.Value4, 5, 6, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            tblLocations.Attach(new Label { WidthRequest = 4 }, 6, 7, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            tblLocations.Attach(new Label { Text = "Store:" }, 7, 8, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);
            tblLocations.Attach(item.Value5, 8, 9, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            if (btnRemove.Active)
            {
                Button btnRemove = new Button(FormHelper.LoadImage("Warehouse.Presentation.stock-list-remove-16.png"));
                // The button carries its row's LocationConfig, so the click handler can remove it
                // by reference without knowing the row index.
                btnRemove.Data["location"] = item.Value1;
                btnRemove.Clicked += OnBtnRemoveClicked;
                btnRemove.ShowAll();
                tblLocations.Attach(btnRemove, 9, 10, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 4, 0);
            }
        }

        private void OnBtnRemoveClicked(object sender, System.EventArgs e)
        {
            var location = (LocationConfig)((Button) sender).Data["location"];
            // Removal is by object reference, so only this row goes even if another row has
            // identical values.
            _locations.Remove(location);
            LoadLocations(true);
        }

        private void OnBtnAddClicked(object sender, System.EventArgs e)
        {
            // A blank LocationConfig becomes a new empty row after the rebuild.
            _locations.Add(new LocationConfig());
            if (btnRemove.Active)
            {
                // Turning the toggle off fires its Toggled handler, which already rebuilds the
                // table, so returning here avoids a second rebuild.
                btnRemove.Active = false;
                return;
            }
            LoadLocations(true);
        }

        private void btnOK_Clicked(object sender, System.EventArgs e)
        {
            // Checks run in order (tag, at least one row, then each row's name, link, city and
            // store), and the first failure shows a message, focuses the field and returns without
            // saving.
            if (_mainCategoryTag == null)
            {
                MessageError.ShowDialog("Main tag not selected", buttons: MessageButtons.Ok);
                txtMainTag.GrabFocus();
                return;
            }
            if (_locationItems == null || _locationItems.Count == 0)
            {
                MessageError.ShowDialog("No locations to export", buttons: MessageButtons.Ok);
                btnAdd.GrabFocus();
                return;
            }
            foreach (var locationItem in _locationItems)
            {
                if (string.IsNullOrWhiteSpace(locationItem.Value2.Text))
                {
                    MessageError.ShowDialog(Translator.GetString("Select local name for location"), buttons: MessageButtons.Ok);
                    locationItem.Value2.GrabFocus();
                    return;
                }
                // A row whose name was typed but never chosen from the list has LocationId 0 and
                // stops the save here.
                if (locationItem.Value1.LocationId <= 0)
                {
                    MessageError.ShowDialog(@"Location """ + locationItem.Value2.Text + @""" is not linked to local location. Export will create a new location in the service. Continue?", buttons: MessageButtons.Ok);
                    locationItem.Value2.GrabFocus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(locationItem.Value4.Text))
                {
                    MessageError.ShowDialog("City is empty", buttons: MessageButtons.Ok);
                    locationItem.Value4.GrabFocus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(locationItem.Value5.Text))
                {
                    MessageError.ShowDialog("Store is empty", buttons: MessageButtons.Ok);
                    locationItem.Value5.GrabFocus();
                    return;
                }

                // Texts are copied only for rows that pass the checks; an earlier row may already
                // be updated when a later row fails.
                locationItem.Value1.LocationName = locationItem.Value2.Text;
                locationItem.Value1.Settlement = locationItem.Value4.Text;
                locationItem.Value1.StoreName = locationItem.Value5.Text;
            }
            // Saved before the dialog responds, so Configuration is set by the time the caller
            // sees Ok.
            SaveConfiguration();
            dlgChooseKolkostruvaExport.Respond(ResponseType.Ok);
        }

        private void btnCancel_Clicked(object sender, System.EventArgs e)
        {
            dlgChooseKolkostruvaExport.Respond(ResponseType.Cancel);
        }
    }
}
