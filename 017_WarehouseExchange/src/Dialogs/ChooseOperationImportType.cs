/*
 * Shows a dialog where the user picks one operation type to import and whether to create the
 * imported operations as drafts. The constructor calls Initialize. InitializeForm loads the Glade
 * layout, restores the draft flag from the application configuration and builds the list in
 * SetFormColumns. Once the list is realized, the first row is focused. OK, or activating a row,
 * saves the draft flag back to the configuration only when a valid row is focused. Callers then
 * read SelectedItem and CreateOperationsAsDrafts.
 */
using System;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using ListView = Warehouse.Component.ListView.ListView;

namespace Warehouse.Exchange.Dialogs
{
    /// <summary>
    /// Form namijenjeno odabiru tipa operacije koji se uvozi.
    /// </summary>
    class ChooseOperationImportType : DialogBase
    {
        #region Private types 
        /// <summary>
        /// Created in code by SetFormColumns rather than taken from the Glade file, so it is null
        /// until that method runs.
        /// </summary>
        private ListView m_listView;

        /// <summary>
        /// Each row pairs an OperationType (column "Key") with its translated name (column
        /// "Value"). SelectedItem reads a row of this model by index.
        /// </summary>
        private IManageableListModel<KeyValuePair<OperationType, string>> m_model;

        /// <summary>
        /// These fields are matched by name to widgets in the Glade layout loaded in
        /// InitializeForm. Renaming a field therefore requires renaming the widget as well.
        /// </summary>
        [Widget] private Dialog dlgChooseOperationImportType;
        [Widget] private Button btnOK;
        [Widget] private Button btnCancel;
        [Widget] private Alignment algDialogIcon;
        [Widget] private ScrolledWindow scwGrid;
        /// <summary>
        /// Its initial state comes from the last saved choice. It is forced off and disabled while
        /// ProductionOrder is focused.
        /// </summary>
        [Widget] private CheckButton chkCreateOperationsAsDrafts;
        #endregion

        #region Constructors
        /// <summary>
        /// Konstruktor koji inicijalizira formu.
        /// </summary>
        public ChooseOperationImportType() : base()
        {
            this.Initialize();
        }

        /// <summary>
        /// Builds a new list of twelve types on each call, each paired with its global translated
        /// name. The list is then sorted by that name with a culture-aware string.Compare, so the
        /// order depends on the current translation.
        /// </summary>
        private static IList<KeyValuePair<OperationType, string>> GetAvailableImportTypes()
        {
            var operationTypesAvailable = new List<KeyValuePair<OperationType, string>> {
                                                                                            new KeyValuePair<OperationType, string>(OperationType.PurchaseOrder, Translator.GetOperationTypeGlobalName(OperationType.PurchaseOrder)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Purchase, Translator.GetOperationTypeGlobalName(OperationType.Purchase)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Return, Translator.GetOperationTypeGlobalName(OperationType.Return)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.ProductionOrder, Translator.GetOperationTypeGlobalName(OperationType.ProductionOrder)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Crm, Translator.GetOperationTypeGlobalName(OperationType.Crm)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Warranty, Translator.GetOperationTypeGlobalName(OperationType.Warranty)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Request, Translator.GetOperationTypeGlobalName(OperationType.Request)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Resolution, Translator.GetOperationTypeGlobalName(OperationType.Resolution)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Rent, Translator.GetOperationTypeGlobalName(OperationType.Rent)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.ItemJoin, Translator.GetOperationTypeGlobalName(OperationType.ItemJoin)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Project, Translator.GetOperationTypeGlobalName(OperationType.Project)),
                                                                                            new KeyValuePair<OperationType, string>(OperationType.Offer, Translator.GetOperationTypeGlobalName(OperationType.Offer))
                                                                                        };
            operationTypesAvailable.Sort((x, y) => string.Compare(x.Value, y.Value));

            return operationTypesAvailable;
        }

        /// <summary>
        /// Vraća odabrani tip operacije.
        /// </summary>
        public OperationType SelectedItem
        {
            get
            {
                // Any focus outside the model's rows yields the sentinel (OperationType)(-1).
                // OnButtonSelectClicked tests for it before closing the dialog.
                if (this.m_listView.FocusedRow < 0 || this.m_listView.FocusedRow >= this.m_model.Count)
                    return (OperationType)(-1);

                // The index refers to the model's sorted order, not to the order of entries in
                // GetAvailableImportTypes.
                return (OperationType)this.m_model[this.m_listView.FocusedRow, "Key"];
            }
        }

        /// <summary>
        /// Returns whether operations should be imported as drafts (applies to auto mode only).
        /// </summary>
        public bool CreateOperationsAsDrafts
        {
            // Reads the live checkbox, so after a cancel it can differ from the value saved in the
            // configuration.
            get { return this.chkCreateOperationsAsDrafts.Active; }
        }

        /// <summary>
        /// Vraća datoteku sa opisom kako koristiti formu.
        /// </summary>
        public override string HelpFile => "ChooseOperationImportType.html";

        /// <summary>
        /// Vraća dijalog koji prikazuje formu.
        /// </summary>
        public override Dialog DialogControl => this.dlgChooseOperationImportType;
        #endregion

        #region Form initialization

        /// <summary>
        /// Inicijalizira formu i postavlja joj resurse i inicijalne vrijednosti.
        /// </summary>
        protected override void InitializeForm()
        {
            // Must run before anything else here, because every Widget field used below is null
            // until the layout is loaded.
            ComponentHelper.LoadLocalGlade(this, "ChooseOperationImportType.glade", "dlgChooseOperationImportType");

            this.btnOK.SetChildImage(FormHelper.LoadImage("OK.png"));
            this.btnCancel.SetChildImage(FormHelper.LoadImage("Cancel.png"));

            // Two separate images are loaded: one is packed into the alignment, while the other's
            // pixbuf becomes the window icon.
            Image dialogIcon = FormHelper.LoadImage("ImportExportOperation32.ico");
            dialogIcon.Show();
            this.algDialogIcon.Add(dialogIcon);
            this.dlgChooseOperationImportType.Icon = FormHelper.LoadImage("ImportExportOperation32.ico").Pixbuf;

            this.dlgChooseOperationImportType.HeightRequest = 250;
            this.dlgChooseOperationImportType.WidthRequest = 500;

            // Restores the choice saved by the last confirmed import.
            this.chkCreateOperationsAsDrafts.Active = BusinessDomain.AppConfiguration.LastImportOperationsAsDrafts;

            this.btnOK.Clicked += this.OnButtonSelectClicked;
            this.btnCancel.Clicked += this.OnButtonCancelClicked;


            base.InitializeForm();

            this.InitializeFormStrings();

            // Runs after the layout exists, because the new list is added into scwGrid.
            this.SetFormColumns();

        }

        /// <summary>
        /// Inicijalizira tekstove forme.
        /// </summary>
        protected override void InitializeFormStrings()
        {
            this.dlgChooseOperationImportType.Title = Translator.GetString("Select operations type");
            this.chkCreateOperationsAsDrafts.Label = Translator.GetString("Create operations as drafts");

            // confirm buttons
            this.btnOK.SetChildLabelText(Translator.GetString("OK"));

            // cancel buttons
            this.btnCancel.SetChildLabelText(Translator.GetString("Cancel"));

            base.InitializeFormStrings();
        }

        /// <summary>
        /// Отвара таблицу одабира врсте промета.
        /// </summary>
        private void SetFormColumns()
        {
            this.m_listView = new ListView { Name = "lstvImportType" };

            this.scwGrid.Add(this.m_listView);
            this.m_listView.Show();

            this.m_listView.AllowSelect = true;
            this.m_listView.AllowMultipleSelect = false;
            this.m_listView.CellsFucusable = false;
            this.m_listView.RulesHint = true;
            this.m_listView.SortColumnsHint = true;
            // Activating a row takes the same path as OK, so the focus check and the saving of the
            // draft flag also apply to a double-click.
            this.m_listView.RowActivated += (s, ea) =>
                                            { this.OnButtonSelectClicked(null, null); };
            // The handler runs after the model below has been assigned, so SetFirstSelection sees
            // the full list of types.
            this.m_listView.Realized += this.OnListShowing;

            // Whenever a cell gains focus, the checkbox is disabled and unchecked for
            // ProductionOrder. Other types only re-enable it. For example, moving focus from
            // ProductionOrder to Purchase leaves the checkbox enabled but unchecked.
            this.m_listView.CellFocusIn += delegate 
                                           {
                                               if (this.SelectedItem == OperationType.ProductionOrder)
                                               {
                                                   this.chkCreateOperationsAsDrafts.Sensitive = false;
                                                   this.chkCreateOperationsAsDrafts.Active = false;
                                               }
                                               else
                                               {
                                                   this.chkCreateOperationsAsDrafts.Sensitive = true;
                                               }
                                           };

            #region columns
            this.m_listView.GrabFocus();

            // A single column shows the translated name bound to "Value".
            this.m_listView.ColumnController = new ColumnController
                                               {
                                                    new Column(Translator.GetString("Operation name"), "Value", 0.20, "Value")
                                                        {
                                                            MinWidth = 70
                                                        }
                                               };

            m_model = new BindingListModel<KeyValuePair<OperationType, string>>(GetAvailableImportTypes(), true);
            // Sorts by name again inside the model. Row indexes used by SelectedItem follow this
            // order.
            m_model.Sort("Value", SortDirection.Ascending);
            this.m_listView.Model = m_model;
            #endregion
        }

        /// <summary>
        /// Sets selection of the first item in list.
        /// </summary>
        private void SetFirstSelection()
        {
            this.m_listView.Selection.Clear();
            // With an empty model nothing is focused, so SelectedItem returns -1 and OK does
            // nothing.
            if (this.m_listView.Model.Count <= 0)
                return;

            this.m_listView.Selection.Select(0);
            // SelectedItem reads FocusedRow rather than the selection, so focusing row 0 is what
            // makes the first type the default result.
            this.m_listView.FocusRow(0, true);
        }

        /// <summary>
        /// Methode wich occurs when the Select button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonSelectClicked(object sender, EventArgs e)
        {
            // With no valid row focused, the dialog stays open and nothing is saved.
            if ((int) this.SelectedItem == -1)
                return;

            // The draft flag is persisted only on confirmation. Cancelling leaves the stored value
            // unchanged.
            BusinessDomain.AppConfiguration.LastImportOperationsAsDrafts = this.chkCreateOperationsAsDrafts.Active;
            BusinessDomain.FeedbackProvider.TrackEvent("Operation", "Select type of import", null);
            this.dlgChooseOperationImportType.Respond(ResponseType.Ok);
        }

        /// <summary>
        /// Methode wich occurs when the Cancel button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonCancelClicked(object sender, EventArgs e)
        {
            this.dlgChooseOperationImportType.Respond(ResponseType.Cancel);
        }

        /// <summary>
        /// Methode wich occurs when the ListView is ready to be shown.
        /// </summary>
        /// <param name="o">Sender</param>
        /// <param name="args">Event args</param>
        private void OnListShowing(object o, EventArgs args)
        {
            this.SetFirstSelection();
        }

        #endregion

    }
}
