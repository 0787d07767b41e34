using System;
using Warehouse.Business.Operations;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Suggestion;
using Warehouse.Component.ListView;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation
{
	/// <summary>
	/// A work book page that edits an operation in a grid of its details: the add-ins that add
	/// columns or buttons to the page reach the operation and the grid through it, and learn when
	/// the operation is saved.
	/// </summary>
	public abstract class WbpOperationBase : WbpBase, ITransformTarget
	{
		public abstract Operation Operation { get; }

		/// <summary>The box the add-ins' buttons of the page go in (OperationPropertyEditor.Initialize); null where the page has none.</summary>
		public virtual Box AdditionalButtons => null;
		public virtual bool AdditionalButtonsVisible { get; set; }

		/// <summary>Raised after the page has saved its operation.</summary>
		public event EventHandler<OperationSavedEventArgs> OperationSaved;

		/// <summary>Raised when the operation on the page takes another partner.</summary>
		public event EventHandler PartnerSet;

		protected void OnPartnerSet ()
		{
			PartnerSet?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Starts editing the cell of the details grid at this row and column; false when the cell can't be edited.</summary>
		public abstract bool EditGridCell (int row, int column);

		/// <summary>Takes the value being edited in the current cell of the grid into the operation.</summary>
		public abstract void CurrentColumnEvaluate ();

		/// <summary>The item goes on the row of the details grid; a page that takes no item this way takes none.</summary>
		public virtual bool ItemColumnEvaluate (int row, Item item, bool returnItem) => false;

		/// <summary>Starts editing the cell of the page's second grid; a page with no second grid has none to edit.</summary>
		public virtual bool EditSecondGridCell (int row, int column) => false;

		/// <summary>The item goes on the row of the page's second grid; a page with no second grid takes none.</summary>
		public virtual bool SecondItemColumnEvaluate (int row, Item item, bool returnItem) => false;

		/// <summary>
		/// The item the suggestion providers (/Warehouse/Business/Suggestion/FindMissingEntity) offer for a text no
		/// item has, as chosen from their visible entries; with no entry the page's warning that there is no such item.
		/// A new item handed on is saved; null when none is offered or chosen, or the chosen entry skips itself or hands on no item.
		/// </summary>
		protected Item GetSuggestedItem (string text, OperationDetail detail)
		{
			SuggestionEntity [] entries = BusinessDomain.SuggestionProviders.Where (p => p.CheckAvailableFor (text, detail, SuggestionEntityType.Item))
				.SelectMany (p => p.GetSuggestions (text, Operation, detail, Operation.OperationType, Operation.GetPriceGroup ())).Where (e => e.Visible).ToArray ();
			string message = string.Format (Translator.GetString ("There is no item \"{0}\"!"), text);
			if (entries.Length == 0) {
				MessageError.ShowDialog (message, ErrorSeverity.Warning);
				return null;
			}
			using (var dialog = new MessageComboBox (PageTitle, null, message)) {
				dialog.ComboBox.Load (entries.Select ((e, i) => new KeyValuePair<int, string> (i, string.IsNullOrEmpty (e.LongValue) ? e.Title : e.Title + ": " + e.LongValue)), "Key", "Value", 0);
				if (dialog.Run () != ResponseType.Ok)
					return null;
				SuggestionEntity entry = entries [dialog.ComboBox.GetSelectedValue<int> ()];
				if (entry.BeforeSuggested?.Invoke (entry) == true)
					return null;
				// a new item (one the provider brought from elsewhere) is saved to go on a line
				Item item = entry.OnSuggestedArgs?.Entity as Item;
				return item?.Id < 0 ? item.CommitChanges () : item;
			}
		}

		/// <summary>Called by an add-in after it changed which of the operation's properties the page shows.</summary>
		public virtual void OnAddonPropertiesChanged ()
		{
		}

		/// <summary>Saves the operation, asking first when told to; a page that saves its operation does it here.</summary>
		public virtual void OnOperationSave (bool askConfirmation)
		{
		}

		/// <summary>Takes the partner, location, user, date, note and lines of another operation (one the page is made from).</summary>
		public virtual void LoadOperation (Operation source)
		{
		}

		/// <summary>Sets the operation's partner (an importer that brings its document's partner).</summary>
		public virtual void SetPartner (Partner partner)
		{
		}

		/// <summary>Sets the operation's date (an importer that brings its document's date).</summary>
		public virtual void SetDate (DateTime date)
		{
		}

		protected void OnOperationSaved (Operation saved)
		{
			OperationSaved?.Invoke (this, new OperationSavedEventArgs (saved));
		}

		/// <summary>Whether the operation the page saved is saved at its location: the data workflow extenders wait up to five seconds for one another site still has to save.</summary>
		public bool WaitForPendingOperationCompletion (Operation saved, long locationId)
		{
			return BusinessDomain.WaitForPendingOperationToComplete (saved, 5000);
		}

		/// <summary>
		/// Whether the line may take the discount in percent: one from 0 to 100, and no more than the
		/// logged user may give; warns when it may not.
		/// </summary>
		public bool CheckDiscountPercent (OperationDetail detail, ref double discount)
		{
			if (discount < 0 || discount > 100) {
				MessageError.ShowDialog (Translator.GetString ("The discount must be a percentage from 0 to 100!"), ErrorSeverity.Warning);
				return false;
			}
			double max = BusinessDomain.LoggedUser?.MaxAllowedDiscount ?? 100;
			if (discount <= max)
				return true;
			MessageError.ShowDialog (string.Format (Translator.GetString ("The discount may not be more than {0}!"), Percent.ToString (max)), ErrorSeverity.Warning);
			return false;
		}

		/// <summary>Raised when the operation is about to be saved, with its lines as they are.</summary>
		public event EventHandler<OperationSavedEventArgs> BeforeOperationSave;

		protected void OnBeforeOperationSave (Operation saving)
		{
			BeforeOperationSave?.Invoke (this, new OperationSavedEventArgs (saving));
		}
	}

	/// <summary>
	/// The page of an operation of type TOper: its partner, location, user and date at the top, its
	/// details in a grid (an item typed by its code, barcode or name, its quantity and prices edited
	/// in the grid) and its total, with Save and Clear. A derived page fills <see cref="operation"/>
	/// in ReInitializeForm, leaves out the columns it does not show by overriding their
	/// Initialize...Column, and saves the operation in OnOperationSave.
	/// </summary>
	public abstract class WbpOperationBase<TOper, TDetail> : WbpOperationBase
		where TOper : Operation<TDetail> where TDetail : OperationDetail, new ()
	{
		protected TOper operation;
		protected bool editMode;
		protected bool isReadOnly;
		protected string pageTitle;
		/// <summary>The column of the grid the cursor starts in.</summary>
		protected int cursorAtColumn;
		/// <summary>Set while the page closes: a value refused then shows no message.</summary>
		protected bool pageCloseRequested;
		/// <summary>The operation's partner, as last chosen.</summary>
		protected Partner partner;
		/// <summary>The picture of the page's confirmations.</summary>
		protected const string OK = "Icons.Ok24.png";

		protected readonly EventBox evbIcon = new EventBox { Name = "evbIcon" };
		protected readonly ListView grid = new ListView { Name = "grid" };
		protected Column colItem;
		protected Column colQuantity;
		protected Column colPurchasePrice;
		protected Column colSalePrice;
		protected Column colDiscount;
		protected Column colTotal;
		protected Column colLot;
		protected Column colSerialNo;
		protected Column colExpirationDate;
		protected Column colProductionDate;
		protected Column colLotLocation;
		protected readonly Button btnSave = new Button { Name = "btnSave" };
		protected readonly Button btnClear = new Button { Name = "btnClear" };
		protected readonly Button btnAddDiscount = new Button { Name = "btnAddDiscount", NoShowAll = true };
		protected readonly Button btnAddRemoveVAT = new Button { Name = "btnAddRemoveVAT", NoShowAll = true };
		protected readonly Button btnImport = new Button { Name = "btnImport", NoShowAll = true };

		readonly Table tblHeader = new Table (4, 2, false) { ColumnSpacing = 6, RowSpacing = 4 };
		readonly ComboBox cboPartner = ComboBox.NewText ();
		readonly ComboBox cboLocation = ComboBox.NewText ();
		readonly ComboBox cboUser = ComboBox.NewText ();
		protected readonly Entry txtDate = new Entry { Name = "txtDate", WidthChars = 12 };
		readonly Entry txtNote = new Entry { Name = "txtNote" };
		protected readonly Label lblTotalValue = new Label { Xalign = 1 };
		protected readonly Label lblTotal = new Label ();
		/// <summary>Where a page puts a panel of its own, under the header; hidden until the page shows it.</summary>
		protected readonly Alignment algTopAddonPanel = new Alignment (0, 0, 1, 1) { NoShowAll = true };
		/// <summary>Where a page puts a panel of its own, between the header and the grid.</summary>
		protected readonly Alignment algMiddlePannel = new Alignment (0, 0, 1, 1);
		/// <summary>The amount before tax and the tax beside the total; hidden until a page shows them.</summary>
		protected readonly Table tblTotal = new Table (2, 2, false) { ColumnSpacing = 6, NoShowAll = true };
		protected readonly Label lblAmount = new Label { Xalign = 1 };
		protected readonly Label lblAmountValue = new Label { Xalign = 1 };
		protected readonly CheckButton chkTax = new CheckButton ();
		protected readonly Label lblTaxValue = new Label { Xalign = 1 };
		/// <summary>The page's settings button; hidden until a page shows it.</summary>
		protected readonly Button btnSettings = new Button { Name = "btnSettings", NoShowAll = true };
		/// <summary>The fields of the page's form the cursor can be at, besides the grid.</summary>
		protected enum FormFields { Grid, Date, Time, BookingStatus, DateEnd }
		protected FormFields cursorAtField;
		/// <summary>Whether the line's item was typed as a barcode, and its quantity taken from it, until the next line is evaluated (the booking page clears both).</summary>
		protected bool barcodeUsed;
		protected bool qttyHandled;
		/// <summary>The style of a line whose quantity was taken to zero: it stays, struck through.</summary>
		protected readonly PangoStyle deletedRowHighlight = new PangoStyle { Strikethrough = true };
		/// <summary>The page's own buttons, beside the others.</summary>
		protected readonly VBox vbxAdditionalButtons = new VBox (false, 3);
		protected readonly Alignment algAdditionalButtons = new Alignment (0, 0, 1, 1) { NoShowAll = true };
		/// <summary>The box the add-ins' buttons of the page go in.</summary>
		public override Box AdditionalButtons => vbxAdditionalButtons;
		public override bool AdditionalButtonsVisible { get => algAdditionalButtons.Visible; set => algAdditionalButtons.Visible = value; }
		/// <summary>The pages the add-ins' customizers (IOperationScreenCustomizer) add under the header; hidden while it has none.</summary>
		protected readonly CustomEntityBook addonBook = new CustomEntityBook { NoShowAll = true };
		List<IOperationScreenCustomizer> customizers;

		/// <summary>The customizers at /Warehouse/Presentation/WbpOperationBase/Customizer, one of each for this page, by Order.</summary>
		protected IEnumerable<IOperationScreenCustomizer> Customizers => customizers ?? (customizers = (Mono.Addins.AddinManager.IsInitialized ?
			PresentationDomain.GetAddins<IOperationScreenCustomizer> ("/Warehouse/Presentation/WbpOperationBase/Customizer") : new IOperationScreenCustomizer [0]).OrderBy (c => c.Order).ToList ());
		List<IOperationPageColumnInitializer> columnInitializers;

		/// <summary>The add-ins at /Warehouse/Presentation/WbpOperationBase/InitializeColumn, one of each for this page.</summary>
		protected IEnumerable<IOperationPageColumnInitializer> ColumnInitializers => columnInitializers ?? (columnInitializers = Mono.Addins.AddinManager.IsInitialized ?
			PresentationDomain.GetAddins<IOperationPageColumnInitializer> ("/Warehouse/Presentation/WbpOperationBase/InitializeColumn").ToList () : new List<IOperationPageColumnInitializer> ());

		List<IOperationDetailEditor> detailEditors;

		/// <summary>The add-ins at /Warehouse/TouchScreen/OperationDetailEditors, one of each for this page.</summary>
		protected IEnumerable<IOperationDetailEditor> DetailEditors => detailEditors ?? (detailEditors = Mono.Addins.AddinManager.IsInitialized ?
			PresentationDomain.GetAddins<IOperationDetailEditor> ("/Warehouse/TouchScreen/OperationDetailEditors").ToList () : new List<IOperationDetailEditor> ());

		/// <summary>
		/// A click on a line's cell asks each detail editor to edit the line for the cell's column
		/// (such as taking the item in another measuring unit); one that fails is logged.
		/// </summary>
		void EditDetailProperty (int row, int column)
		{
			if (isReadOnly || operation == null || row < 0 || row >= operation.Details.Count || column < 0 || column >= grid.ColumnController.Count)
				return;
			foreach (IOperationDetailEditor editor in DetailEditors)
				PresentationDomain.RunAddin (() => editor.EditProperty (operation.LocationId, operation.PartnerId, operation.Details [row], grid.ColumnController [column].Name, GetOperationPriceGroup ()));
			SetOperationTotal ();
		}

		/// <summary>Holds the Save button.</summary>
		protected readonly Alignment algSave = new Alignment (0, 0, 1, 1);
		readonly Widget [] headerRows = new Widget [8];

		protected WbpOperationBase ()
		{
			var hboHeader = new HBox (false, 6);
			hboHeader.PackStart (evbIcon, false, false, 0);
			hboHeader.PackStart (tblHeader, true, true, 0);
			AddHeaderRow (0, Translator.GetString ("Partner:"), cboPartner);
			AddHeaderRow (1, Translator.GetString ("Location:"), cboLocation);
			AddHeaderRow (2, Translator.GetString ("User:"), cboUser);
			AddHeaderRow (3, Translator.GetString ("Date:"), txtDate);
			cboPartner.Load (Partner.GetAll (), "Id", "Name", Partner.DefaultId);
			cboLocation.Load (Location.GetAll (), "Id", "Name", Location.DefaultId);
			cboUser.Load (User.GetAll (), "Id", "Name", null);
			cboPartner.Changed += (sender, e) => { if (operation != null) { operation.PartnerId = cboPartner.GetSelectedValue<long> (); OnPartnerSet (); } };
			cboLocation.Changed += (sender, e) => { if (operation != null) { operation.LocationId = cboLocation.GetSelectedValue<long> (); OnLocationChanged (); } };
			cboUser.Changed += (sender, e) => { if (operation != null) operation.UserId = cboUser.GetSelectedValue<long> (); };
			txtDate.Changed += (sender, e) => {
				DateTime date = BusinessDomain.GetDateValue (txtDate.Text);
				if (operation != null && date != DateTime.MinValue)
					operation.Date = date;
			};
			txtNote.Changed += (sender, e) => { if (operation != null) operation.Note = txtNote.Text; };

			grid.CellButtonPressEvent += (sender, args) => {
				EditDetailProperty (args.Cell.Row, args.Cell.Column);
				EditGridCell (args.Cell.Row, args.Cell.Column);
			};
			grid.CellStyleProvider = (sender, args) => GridCellStyleProvider (sender, args);
			GridNavigator = new GridNavigator (grid, EditGridField, rowCreator: () => { operation.AddNewDetail (); return true; });
			var hboFooter = new HBox (false, 6);
			hboFooter.PackStart (new Label (Translator.GetString ("Note:")), false, false, 0);
			hboFooter.PackStart (txtNote, true, true, 0);
			lblTotal.Text = Translator.GetString ("Total:");
			hboFooter.PackStart (lblTotal, false, false, 0);
			hboFooter.PackStart (lblTotalValue, false, false, 0);
			tblTotal.Attach (lblAmount, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			tblTotal.Attach (lblAmountValue, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			tblTotal.Attach (chkTax, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			tblTotal.Attach (lblTaxValue, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			hboFooter.PackStart (tblTotal, false, false, 0);
			var hboButtons = new HBox (false, 6);
			algSave.Add (btnSave);
			hboButtons.PackStart (algSave, false, false, 0);
			foreach ((Button button, string text) in new [] { (btnSave, "Save"), (btnClear, "Clear"), (btnAddDiscount, "Discount"), (btnAddRemoveVAT, "VAT"), (btnImport, "Import") }) {
				button.Label = Translator.GetString (text);
				if (button != btnSave)
					hboButtons.PackStart (button, false, false, 0);
			}
			algAdditionalButtons.Add (vbxAdditionalButtons);
			hboButtons.PackStart (algAdditionalButtons, false, false, 0);
			btnSettings.Add (new Label ());
			hboButtons.PackEnd (btnSettings, false, false, 0);
			btnSave.Clicked += (sender, e) => OnOperationSave (true);
			btnClear.Clicked += (sender, e) => btnClear_Clicked (sender, e);
			btnAddRemoveVAT.Clicked += (sender, e) => { foreach (TDetail detail in operation.Details) detail.VATEvaluate (); SetOperationTotal (); };
			btnAddDiscount.Clicked += btnAddDiscount_Clicked;
			btnImport.Clicked += btnImport_Clicked;

			var vbxRoot = new VBox (false, 6) { BorderWidth = 6 };
			vbxRoot.PackStart (hboHeader, false, true, 0);
			vbxRoot.PackStart (algTopAddonPanel, false, true, 0);
			vbxRoot.PackStart (algMiddlePannel, false, true, 0);
			vbxRoot.PackStart (addonBook, false, true, 0);
			vbxRoot.PackStart (grid, true, true, 0);
			vbxRoot.PackStart (hboFooter, false, true, 0);
			vbxRoot.PackStart (hboButtons, false, true, 0);
			vbxRoot.ShowAll ();
			Add (vbxRoot);
		}

		void AddHeaderRow (uint row, string label, Widget widget)
		{
			var lbl = new Label (label) { Xalign = 0 };
			tblHeader.Attach (lbl, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tblHeader.Attach (widget, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			headerRows [2 * row] = lbl;
			headerRows [2 * row + 1] = widget;
		}

		bool GetRowVisible (int row) => headerRows [2 * row].Visible;

		void SetRowVisible (int row, bool value)
		{
			headerRows [2 * row].Visible = value;
			headerRows [2 * row + 1].Visible = value;
		}

		public bool PartnerVisible { get => GetRowVisible (0); set => SetRowVisible (0, value); }
		public bool LocationVisible { get => GetRowVisible (1); set => SetRowVisible (1, value); }
		public bool UserVisible { get => GetRowVisible (2); set => SetRowVisible (2, value); }
		public bool DateVisible { get => GetRowVisible (3); set => SetRowVisible (3, value); }
		public bool PartnerSensitive { get => cboPartner.Sensitive; set => cboPartner.Sensitive = value; }
		public bool LocationSensitive { get => cboLocation.Sensitive; set => cboLocation.Sensitive = value; }

		/// <summary>Moves through the grid's cells as the keys say (Enter, Tab, the arrows), adding a row after the last one where allowed.</summary>
		protected GridNavigator GridNavigator { get; }

		/// <summary>Puts the focus on the partner; <paramref name="next"/> goes on to the date's next field, the grid.</summary>
		protected void PartnerFocus (bool next = false)
		{
			if (next)
				DateFocusNext ();
			else
				cboPartner.GrabFocus ();
		}

		/// <summary>Puts the focus on the date; <paramref name="next"/> goes on to the date's next field.</summary>
		protected void DateFocus (bool next = false)
		{
			if (next) {
				DateFocusNext ();
				return;
			}
			EditFormField (FormFields.Date);
			txtDate.GrabFocus ();
		}

		/// <summary>Puts the focus on the form's first field, the partner.</summary>
		protected void FocusFirstEntry ()
		{
			PartnerFocus ();
		}

		/// <summary>Starts the edit of the first row of the grid, at the column the cursor starts in.</summary>
		protected bool EditFirstGridField ()
		{
			return EditGridField (0, cursorAtColumn);
		}

		/// <summary>The cursor leaves the grid for the form's field given.</summary>
		protected void EditFormField (FormFields field)
		{
			CancelEditing ();
			cursorAtField = field;
			InitializeHelpStrings ();
		}

		/// <summary>Shows the help of the field the cursor is at.</summary>
		protected virtual void InitializeHelpStrings ()
		{
		}

		/// <summary>Where the focus goes after the date: the item of the last row.</summary>
		protected virtual void DateFocusNext ()
		{
			EditGridField (operation.Details.Count - 1, colItem.Index);
		}

		public virtual string HelpFile => null;

		public override Operation Operation => operation;

		#region Form

		/// <summary>Starts the form over for the operation of the id, or a new one; a derived page then loads or makes it.</summary>
		protected virtual void ReInitializeForm (long? operationId)
		{
			if (grid.EditedCell.IsValid)
				grid.CancelCellEdit ();
			pageTitle = null;
		}

		/// <summary>The lines of the operation given, copied, become the page's lines.</summary>
		protected virtual void LoadOperationDetails (Operation source)
		{
			operation.Details.Clear ();
			foreach (OperationDetail detail in source.DetailsBase) {
				var line = new TDetail ();
				line.PopulateFrom (detail, true);
				operation.Details.Add (line);
			}
		}

		public override void LoadOperation (Operation source)
		{
			operation.PartnerId = source.PartnerId;
			operation.LocationId = source.LocationId;
			operation.UserId = source.UserId;
			operation.Date = source.Date;
			operation.Note = source.Note;
			LoadOperationDetails (source);
			operation.AddNewDetail ();
			SetPartnerName (operation.PartnerId);
			SetLocationName (operation.LocationId);
			SetUserName (operation.UserId);
			SetDate (operation.Date);
			SetNote (operation.Note);
			BindGrid ();
		}

		protected void SetPartnerName (long? partnerId = null)
		{
			cboPartner.SetSelection (partnerId ?? Partner.DefaultId);
			operation.PartnerId = cboPartner.GetSelectedValue<long> ();
			partner = Partner.GetById (operation.PartnerId);
		}

		protected void SetLocationName (long? locationId = null)
		{
			cboLocation.SetSelection (locationId ?? Location.DefaultId);
			operation.LocationId = cboLocation.GetSelectedValue<long> ();
		}

		protected void SetUserName (long userId)
		{
			cboUser.SetSelection (userId);
			operation.UserId = userId;
		}

		protected void SetUser (User user)
		{
			if (user != null)
				SetUserName (user.Id);
		}

		public override void SetPartner (Partner partner)
		{
			SetPartnerName (partner?.Id);
		}

		public override void SetDate (DateTime date)
		{
			operation.Date = date;
			txtDate.Text = BusinessDomain.GetFormattedDate (date);
		}

		/// <summary>Shows the note given, or the operation's own.</summary>
		protected void SetNote (string note = null)
		{
			txtNote.Text = note ?? operation.Note ?? string.Empty;
		}

		protected virtual void SetOperationTotal ()
		{
			lblTotalValue.SetText (Currency.ToString (operation.Total, PriceType.SaleTotal));
			grid.QueueDraw ();
		}

		protected virtual void OperationTotalHide ()
		{
			lblTotalValue.SetText (string.Empty);
		}

		protected virtual void SetOperationTotalAndEditMode ()
		{
			editMode = true;
			SetOperationTotal ();
		}

		protected virtual void SetOperationTotalAndNewMode ()
		{
			editMode = false;
			SetOperationTotal ();
		}

		/// <summary>Opens the operation to view only (true): its grid and Save are left insensitive.</summary>
		public WbpOperationBase SetReadOnly (bool readOnly)
		{
			isReadOnly = readOnly;
			LoadGridsAndPanelsState ();
			if (readOnly)
				foreach (IOperationScreenCustomizer customizer in Customizers)
					PresentationDomain.RunAddin (() => customizer.OnSetReadOnly (this));
			return this;
		}

		/// <summary>Shows the header rows and the grid columns the page asked for.</summary>
		protected void LoadGridsAndPanelsState ()
		{
			tblHeader.Visible = PartnerVisible || LocationVisible || UserVisible || DateVisible;
			grid.Sensitive = !isReadOnly;
			btnSave.Sensitive = !isReadOnly;
		}

		#endregion

		#region Grid

		/// <summary>Sets the grid's columns: the item and quantity, then each column the page does not leave out.</summary>
		protected virtual void InitializeGrid ()
		{
			foreach (IOperationPageColumnInitializer initializer in ColumnInitializers)
				initializer.Deinitialize (grid);
			var columns = new ColumnController ();
			colItem = new Column (Translator.GetString ("Item"), new CellText ("ItemName") { IsEditable = true }, 0.4, "ItemName");
			colItem.CellEditEnd += (sender, args) => ItemColumnEvaluate (args.Cell.Row, args.NewValue as string);
			columns.Add (colItem);
			InitializeQuantityColumn (columns);
			InitializePurchasePriceColumn (columns);
			InitializeSalePriceColumn (columns);
			InitializeDiscountColumn (columns);
			InitializeDiscountValueColumn (columns);
			if (UseLots)
				InitializeLotNameColumn (columns);
			else
				InitializeDisabledLotNameColumn (columns);
			InitializeSerialNumberColumn (columns);
			InitializeExpirationDateColumn (columns);
			InitializeProductionDateColumn (columns);
			if (UseLots)
				InitializeLotLocationColumn (columns);
			else
				InitializeDisabledLotLocationColumn (columns);
			InitializeTotalColumn (columns);
			grid.ColumnController = columns;
			foreach (IOperationPageColumnInitializer initializer in ColumnInitializers)
				foreach (Column column in columns)
					initializer.Initialize (this, grid, column, false);
			foreach (IOperationScreenCustomizer customizer in Customizers)
				PresentationDomain.RunAddin (() => {
					customizer.InitializePanel (this, addonBook);
					customizer.InitializeGrid (this, grid, GridNavigator, null, false);
				});
			addonBook.Visible = addonBook.PagesCount > 0;
		}

		protected virtual void InitializeQuantityColumn (ColumnController columns)
		{
			colQuantity = new Column (Translator.GetString ("Qtty"), new CellTextNumber ("Quantity") { IsEditable = true }, 0.1, "Quantity");
			colQuantity.CellEditEnd += (sender, args) => {
				int row = args.Cell.Row;
				if (row >= 0 && row < operation.Details.Count)
					args.Result = QtyColumnEvaluate (ref row, ToDouble (args.NewValue));
				SetOperationTotal ();
			};
			columns.Add (colQuantity);
		}

		/// <summary>Takes the quantity typed on the row; false keeps the edit in the cell.</summary>
		protected virtual bool QtyColumnEvaluate (ref int row, double value)
		{
			operation.Details [row].Quantity = value;
			return true;
		}

		static double ToDouble (object value) => value is string text ? Number.ParseExpression (text) : Convert.ToDouble (value ?? 0d);

		protected virtual void InitializePurchasePriceColumn (ColumnController columns)
		{
			colPurchasePrice = new Column (Translator.GetString ("Purchase price"), new CellTextCurrency ("PriceIn", PriceType.Purchase) { IsEditable = true }, 0.1, "PriceIn");
			colPurchasePrice.CellEditEnd += (sender, args) => PurchasePriceColumnEvaluate (args.Cell, Convert.ToString (args.NewValue));
			columns.Add (colPurchasePrice);
		}

		protected virtual bool PurchasePriceColumnEvaluate (CellPosition position, string value)
		{
			EvaluateDetail (position.Row, detail => detail.PriceIn = ToDouble (value));
			return true;
		}

		protected virtual void InitializeSalePriceColumn (ColumnController columns)
		{
			colSalePrice = new Column (Translator.GetString ("Price"), new CellTextCurrency ("PriceOut") { IsEditable = true }, 0.1, "PriceOut");
			colSalePrice.CellEditEnd += (sender, args) => SalePriceColumnEvaluate (args.Cell, Convert.ToString (args.NewValue));
			columns.Add (colSalePrice);
		}

		/// <summary>Whether the price typed on the row is a number that is not below zero; warns when it is not.</summary>
		protected bool CheckPurchasePrice (int row, string value) => CheckPrice (row, value, Translator.GetString ("Purchase price"));

		protected bool CheckSalePrice (int row, string value) => CheckPrice (row, value, Translator.GetString ("Price"));

		bool CheckPrice (int row, string value, string column)
		{
			if (row >= 0 && row < operation.Details.Count && Number.TryParseExpression (value, out double price) && price >= 0)
				return true;
			MessageError.ShowDialog (string.Format (Translator.GetString ("The value \"{0}\" is not a valid {1}!"), value, column), ErrorSeverity.Warning);
			return false;
		}

		protected virtual bool SalePriceColumnEvaluate (CellPosition position, string value)
		{
			EvaluateDetail (position.Row, detail => { detail.PriceOut = ToDouble (value); detail.VATEvaluate (); });
			return true;
		}

		protected virtual void InitializeDiscountColumn (ColumnController columns)
		{
			if (!BusinessDomain.AppConfiguration.EnablePercentDiscounts)
				return;
			colDiscount = new Column (Translator.GetString ("Discount %"), new CellTextNumber ("Discount") { IsEditable = true }, 0.1, "Discount");
			colDiscount.CellEditEnd += (sender, args) => EvaluateDetail (args.Cell.Row, detail => detail.Discount = ToDouble (args.NewValue));
			columns.Add (colDiscount);
		}

		/// <summary>The column of discount values: a page that keeps it adds it.</summary>
		protected virtual void InitializeDiscountValueColumn (ColumnController columns)
		{
		}

		/// <summary>The column of the lines' VAT rates: a page that keeps it adds it.</summary>
		protected virtual void InitializeVatRateColumn (ColumnController columns)
		{
		}

		/// <summary>Called when the user picks another location for the operation.</summary>
		protected virtual void OnLocationChanged ()
		{
		}

		/// <summary>
		/// The columns of lots, serial numbers and their dates are made read-only for every page,
		/// so that a page can make them editable; those of serial numbers and dates are shown when
		/// the items are kept in lots.
		/// </summary>
		Column AddLotColumn (ColumnController columns, string header, CellText cell, Action<CellPosition, object> evaluate, bool show)
		{
			var column = new Column (Translator.GetString (header), cell, 0.1, cell.PropertyName);
			column.CellEditEnd += (sender, args) => {
				if (args.Cell.Row >= 0 && args.Cell.Row < operation.Details.Count)
					evaluate (args.Cell, args.NewValue);
				SetOperationTotal ();
			};
			if (show)
				columns.Add (column);
			return column;
		}

		static bool UseLots => BusinessDomain.AppConfiguration.ItemsManagementUseLots;

		static DateTime? ToDate (object value) => value is DateTime date && date != DateTime.MinValue ? date : (DateTime?) null;

		/// <summary>The lot column, where the items are kept in lots; the disabled one, made but not shown, where they are not.</summary>
		protected virtual void InitializeLotNameColumn (ColumnController columns)
		{
			colLot = AddLotNameColumn (columns, true);
		}

		protected virtual void InitializeDisabledLotNameColumn (ColumnController columns)
		{
			colLot = AddLotNameColumn (columns, false);
		}

		Column AddLotNameColumn (ColumnController columns, bool show) =>
			AddLotColumn (columns, "Lot", new CellText ("Lot"), (cell, value) => LotColumnEvaluate (cell, Convert.ToString (value)), show);

		protected virtual bool LotColumnEvaluate (CellPosition position, string value)
		{
			operation.Details [position.Row].Lot = value;
			return true;
		}

		protected virtual void InitializeSerialNumberColumn (ColumnController columns)
		{
			colSerialNo = AddLotColumn (columns, "Serial number", new CellText ("SerialNumber"), (cell, value) => operation.Details [cell.Row].SerialNumber = Convert.ToString (value), UseLots);
		}

		protected virtual void InitializeExpirationDateColumn (ColumnController columns)
		{
			colExpirationDate = AddLotColumn (columns, "Expiration date", new CellTextDate ("ExpirationDate"), (cell, value) => operation.Details [cell.Row].ExpirationDate = ToDate (value), UseLots);
		}

		protected virtual void InitializeProductionDateColumn (ColumnController columns)
		{
			colProductionDate = AddLotColumn (columns, "Production date", new CellTextDate ("ProductionDate"), (cell, value) => operation.Details [cell.Row].ProductionDate = ToDate (value), UseLots);
		}

		/// <summary>The lot location column, where the items are kept in lots; the disabled one, made but not shown, where they are not.</summary>
		protected virtual void InitializeLotLocationColumn (ColumnController columns)
		{
			colLotLocation = AddLotLocationColumn (columns, true);
		}

		protected virtual void InitializeDisabledLotLocationColumn (ColumnController columns)
		{
			colLotLocation = AddLotLocationColumn (columns, false);
		}

		Column AddLotLocationColumn (ColumnController columns, bool show) =>
			AddLotColumn (columns, "Lot location", new CellText ("LotLocation"), (cell, value) => LotLocationColumnEvaluate (cell, Convert.ToString (value)), show);

		protected virtual bool LotLocationColumnEvaluate (CellPosition position, string value)
		{
			operation.Details [position.Row].LotLocation = value;
			return true;
		}

		protected virtual void InitializeTotalColumn (ColumnController columns)
		{
			colTotal = new Column (Translator.GetString ("Amount"), new CellTextCurrency ("Total", PriceType.SaleTotal), 0.1, "Total");
			columns.Add (colTotal);
		}

		/// <summary>Gives every line the percent discount the user enters.</summary>
		void btnAddDiscount_Clicked (object sender, EventArgs e)
		{
			CurrentColumnEvaluate ();
			using (var dialog = new AddDiscount (false, 0))
				if (dialog.Run () == ResponseType.Ok && dialog.PercentDiscount != null)
					foreach (TDetail detail in operation.Details)
						detail.Discount = dialog.PercentDiscount.Value;
			SetOperationTotal ();
		}

		/// <summary>
		/// Adds, before the empty last line, the lines read from a file the user chooses or, where
		/// importers of an operation's lines from an outside service are available (a waybill, an
		/// invoice, a shared document), from the one the user picks.
		/// </summary>
		void btnImport_Clicked (object sender, EventArgs e)
		{
			CurrentColumnEvaluate ();
			if (!ChooseImportService (out IDataImporter service))
				return;
			if (service == null)
				FormHelper.ImportData<TDetail> (null, (o, args) => operation.Details.Insert (Math.Max (operation.Details.Count - 1, 0), args.Entity), new ImportSettings ());
			else
				ImportLines (service);
			SetOperationTotal ();
		}

		/// <summary>The service importer the user picks (one that brings an operation's lines itself, not by a map of a file's columns), null for a file (the only choice when no service importer is available); false when the user cancels.</summary>
		bool ChooseImportService (out IDataImporter service)
		{
			service = null;
			IDataImporter [] services = BusinessDomain.DataImporters.Where (i => !i.UsesPropertyMap && i.SupportsType (typeof (OperationImportDescription)) && ExchangeHelper.IsAvailable (i)).ToArray ();
			if (services.Length == 0)
				return true;

			using (var dialog = new MessageComboBox (Translator.GetString ("Import"), null, Translator.GetString ("Import from:"))) {
				dialog.ComboBox.Load (new [] { new KeyValuePair<int, string> (-1, Translator.GetString ("File")) }
					.Concat (services.Select ((s, i) => new KeyValuePair<int, string> (i, s.ExchangeType))), "Key", "Value", -1);
				if (dialog.Run () != ResponseType.Ok)
					return false;
				int chosen = dialog.ComboBox.GetSelectedValue<int> ();
				service = chosen < 0 ? null : services [chosen];
				return true;
			}
		}

		/// <summary>The lines the importer brings into the operation, each by its item's barcode, code or name (an item none has is made), with its quantity, price, discount and lot.</summary>
		void ImportLines (IDataImporter importer)
		{
			// an importer that reads a file (a document the cloud converts) has the user choose it
			string file = null;
			if (importer.UsesFile && !PresentationDomain.OSIntegration.ChooseFileForOpen (Translator.GetString ("Import"), null, out file,
				new OS.FileChooserFilter { Name = importer.ExchangeType, FileMasks = importer.FileMasks }))
				return;
			object [] lines;
			try {
				importer.Import (new ImportSettings (operation) { Sender = this, FileName = file }, out lines);
			} catch (LicenseLimitationException ex) {
				MessageError.ShowDialog (ex.Message, ErrorSeverity.Warning);
				return;
			}
			foreach (OperationImportDescription line in lines.OfType<OperationImportDescription> ()) {
				Item item = (string.IsNullOrWhiteSpace (line.Barcode) ? null : Item.GetByBarCode (line.Barcode)) ??
					(string.IsNullOrWhiteSpace (line.Code) ? null : Item.GetByCode (line.Code)) ?? Item.GetByName (line.ItemName) ??
					new Item { Name = line.ItemName ?? string.Empty, Code = line.Code ?? string.Empty, BarCode = line.Barcode ?? string.Empty, MUnit = line.MUnit ?? string.Empty,
						VatGroupId = VATGroup.GetAll ().FirstOrDefault (g => g.Name == line.VATGroupName)?.Id ?? VATGroup.DefaultVATGroupId }.CommitChanges ();
				var detail = new TDetail ();
				detail.ItemEvaluate (item);
				detail.Quantity = line.Quantity;
				detail.Discount = line.Discount;
				detail.ImportInfo = new OperationDetailImportInfo { SourceItemCode = line.Code, SourceItemBarcode = line.Barcode };
				if (line.Price != null && detail.GetUsePriceIn ())
					detail.OriginalPriceInEvaluate (line.Price.Value, operation);
				else if (line.Price != null)
					detail.PriceOut = line.Price.Value;
				if (!string.IsNullOrEmpty (line.Lot))
					detail.Lot = line.Lot;
				if (line.ExpirationDate > DateTime.MinValue)
					detail.ExpirationDate = line.ExpirationDate;
				operation.Details.Insert (Math.Max (operation.Details.Count - 1, 0), detail);
			}
		}

		protected virtual void BindGrid ()
		{
			grid.Model = operation.Details;
			SetOperationTotal ();
		}

		public override void OnPageAdded ()
		{
			base.OnPageAdded ();
			if (!isReadOnly && operation != null && operation.Details.Count > 0 && cursorAtColumn >= 0 && cursorAtColumn < grid.ColumnController.Count)
				EditGridCell (operation.Details.Count - 1, cursorAtColumn);
		}

		public override bool EditGridCell (int row, int column)
		{
			return EditGridField (row, column);
		}

		protected virtual bool EditGridField (int row, int column)
		{
			return grid.BeginCellEdit (new CellEventArgs (column, row));
		}

		public override void CurrentColumnEvaluate ()
		{
			if (grid.EditedCell.IsValid)
				grid.EndCellEdit (grid.EditedCellValue);
		}

		void EvaluateDetail (int row, Action<TDetail> evaluate)
		{
			if (row < 0 || row >= operation.Details.Count)
				return;
			evaluate (operation.Details [row]);
			SetOperationTotal ();
		}

		/// <summary>The item of the code, barcode or name typed goes on the row, at the price of the operation's price group; a new row follows the last one.</summary>
		protected bool ItemColumnEvaluate (int row, string text)
		{
			text = text?.Trim () ?? string.Empty;
			if (text.Length == 0 || row < 0 || row >= operation.Details.Count)
				return false;
			Item item = Item.GetByCode (text) ?? Item.GetByBarCode (text) ?? Item.GetByName (text) ?? GetSuggestedItem (text, operation.Details [row]);
			if (item == null)
				return false;
			bool evaluated = ItemColumnEvaluate (row, item, true);
			// A page whose own evaluation adds no line gets the new last line here.
			if (evaluated && row == operation.Details.Count - 1)
				operation.AddNewDetail ();
			return evaluated;
		}

		/// <summary>The price group the operation's items are priced at (its partner's, else its location's).</summary>
		protected virtual PriceGroup GetOperationPriceGroup ()
		{
			return operation.GetPriceGroup ();
		}

		/// <summary>The item goes on the row, at the price of the operation's price group; a new row follows the last one.</summary>
		public override bool ItemColumnEvaluate (int row, Item item, bool returnItem)
		{
			if (item == null || row < 0 || row >= operation.Details.Count)
				return false;
			TDetail detail = operation.Details [row];
			detail.ItemEvaluate (item, operation.GetPriceGroup ());
			if (detail.Quantity == 0)
				detail.Quantity = 1;
			LotsEvaluate (operation.Details, detail);
			if (row == operation.Details.Count - 1)
				operation.AddNewDetail ();
			SetOperationTotal ();
			return true;
		}

		/// <summary>Gives the style of a cell of the grid; the page's cells are plain.</summary>
		protected virtual void GridCellStyleProvider (object sender, CellStyleQueryEventArgs e)
		{
		}

		/// <summary>Gives the page's labels their texts.</summary>
		protected virtual void InitializeFormStrings ()
		{
		}

		/// <summary>Sets up the grid's footers when the operations' statistics are shown.</summary>
		protected virtual void InitializeStatistics ()
		{
		}

		/// <summary>Writes the operation's statistics in the grid's footers.</summary>
		protected virtual void UpdateStatistics ()
		{
		}

		/// <summary>Removes the grid's edited row; a page whose rows need asking or a correction overrides it.</summary>
		protected virtual void DeleteGridRow (bool showDialogBeforeDeletion, bool asCorrection = true)
		{
			int row = grid.EditedCell.Row;
			if (row < 0 || row >= operation.Details.Count)
				return;
			grid.CancelCellEdit ();
			operation.Details.RemoveAt (row);
			if (operation.Details.Count == 0)
				operation.AddNewDetail ();
			SetOperationTotal ();
		}

		/// <summary>A click on the sale price cell starts its edit.</summary>
		protected virtual void SalePriceColumn_ButtonPressEvent (object o, CellButtonEventArgs args)
		{
			EditGridCell (args.Cell.Row, args.Cell.Column);
		}

		/// <summary>Clear starts the page over, once the user agrees.</summary>
		protected virtual void btnClear_Clicked (object sender, EventArgs e)
		{
			if (ShowQuestionForOperationClear ())
				ReInitializeForm (editMode ? operation?.Id : null);
		}

		/// <summary>Whether the user lets the page be cleared.</summary>
		protected bool AskForOperationClear ()
		{
			return ShowQuestionForOperationClear ();
		}

		/// <summary>Whether the lines given may be corrected: not on a page opened to view only.</summary>
		protected bool CheckCorrectionsPossible (params OperationDetail [] details)
		{
			return !isReadOnly;
		}

		/// <summary>Whether the grid's cells may be edited now; the grid takes no edit on a page opened to view only.</summary>
		protected bool CanEditGridCell ()
		{
			grid.DisableEdit = isReadOnly || operation == null;
			return !grid.DisableEdit;
		}

		/// <summary>Shows the operation's total again after its lines changed.</summary>
		protected void UpdateOperationTotal ()
		{
			SetOperationTotal ();
		}

		/// <summary>Whether the page may be cleared; a page that asks first overrides it.</summary>
		protected virtual bool ShowQuestionForOperationClear ()
		{
			return true;
		}

		/// <summary>Leaves the edit of the grid's cell without taking its value.</summary>
		protected virtual void CancelEditing ()
		{
			if (grid.EditedCell.IsValid)
				grid.CancelCellEdit ();
		}

		#endregion

		#region Saving

		/// <summary>Whether the operation has its partner and location.</summary>
		protected virtual bool OperationValidate (bool showWarning = true)
		{
			if (operation.PartnerId > 0 && operation.LocationId > 0)
				return true;
			if (showWarning)
				MessageError.ShowDialog (Translator.GetString ("Please choose the partner and the location of the operation."), ErrorSeverity.Warning);
			return false;
		}

		/// <summary>
		/// Leaves out the rows with no item or no quantity; false, with the page's warning, when
		/// none is left.
		/// </summary>
		protected virtual bool OperationDetailsValidate (bool showWarning, bool checkAvailability = false, bool checkPrices = false)
		{
			CurrentColumnEvaluate ();
			for (int i = operation.Details.Count - 1; i >= 0; i--)
				if (operation.Details [i].ItemId <= 0 || operation.Details [i].Quantity == 0)
					operation.Details.RemoveAt (i);
			if (operation.Details.Count > 0)
				return true;

			operation.AddNewDetail ();
			SetOperationTotal ();
			if (showWarning)
				MessageError.ShowDialog (GetNoValidRowsWarning (), ErrorSeverity.Warning);
			return false;
		}

		/// <summary>Shows the warning about the lines when asked to.</summary>
		protected void OperationDetailValidationWarning (string message, bool showWarning)
		{
			if (showWarning)
				MessageError.ShowDialog (message, ErrorSeverity.Warning);
		}

		/// <summary>Ends the editing of the grid before the operation is saved; false when it cannot be.</summary>
		protected bool BeforeOperationSaved (object sender = null, EventArgs e = null)
		{
			CurrentColumnEvaluate ();
			return !isReadOnly;
		}

		/// <summary>Asks the question (and disposes it); true when the user agreed.</summary>
		protected static bool TryAskForConfirmation (Message question)
		{
			using (question)
				return question.Run () == ResponseType.Ok;
		}

		/// <summary>Gives the lines back the prices they had before the price rules; a page with no price rules only shows the total again.</summary>
		protected virtual void ClearDetailsFromPriceRules (bool showTotal = true)
		{
			if (showTotal)
				SetOperationTotal ();
		}

		/// <summary>The user who saves the operation.</summary>
		protected virtual void PrepareOperationForSaving ()
		{
			User user = BusinessDomain.LoggedUser;
			if (user != null)
				operation.LoggedUserId = user.Id;
		}

		/// <summary>Prepares the operation given (the page's own when none), at the location given when one is, for saving.</summary>
		protected void PrepareOperationForSaving (Operation saving, long? locationId = null)
		{
			if (saving == null) {
				if (locationId.HasValue)
					operation.LocationId = locationId.Value;
				PrepareOperationForSaving ();
				return;
			}
			if (locationId.HasValue)
				saving.LocationId = locationId.Value;
			User user = BusinessDomain.LoggedUser;
			if (user != null)
				saving.LoggedUserId = user.Id;
		}

		/// <summary>Starts editing the quantity of the first line of the item of that name.</summary>
		protected void EditGridField (string itemName)
		{
			TDetail detail = operation.Details.FirstOrDefault (d => d.ItemName == itemName);
			if (detail != null)
				EditGridCell (operation.Details.IndexOf (detail), colQuantity.Index);
		}

		/// <summary>
		/// Gives the line of the list its lot where lots are kept, the first the location holds
		/// (Operation.LotsEvaluate); there is no lot chooser here, so with <paramref name="ask"/> too.
		/// </summary>
		protected virtual void LotsEvaluate<TD> (System.ComponentModel.BindingList<TD> list, TD dg, bool ask = false) where TD : OperationDetail
		{
			if (dg is TDetail detail)
				operation.LotsEvaluate (new [] { detail });
		}

		/// <summary>Whether the lots of the row's item hold its quantity; a page that sells from lots checks them.</summary>
		protected virtual bool ValidateLotQuantity (Item item, Warehouse.Data.DataBinding.BindList<TDetail> details, int row, bool showMessage)
		{
			return true;
		}

		/// <summary>Whether the page's operation is saved at its location (see the public overload).</summary>
		protected bool WaitForPendingOperationCompletion ()
		{
			return WaitForPendingOperationCompletion (operation, operation.LocationId);
		}

		protected virtual void OnOperationSaved (Operation saved = null, long? id = null)
		{
			base.OnOperationSaved (saved ?? operation);
		}

		/// <summary>Asks, saves the operation and starts a new one; a derived page saves its own way.</summary>
		public override void OnOperationSave (bool askConfirmation)
		{
			if (!OperationValidate (true) || !OperationDetailsValidate (true) || !BeforeOperationSaved ())
				return;
			if (askConfirmation && !TryAskForConfirmation (editMode ? GetAskSaveEditDialog () : GetAskSaveNewDialog ()))
				return;
			PrepareOperationForSaving ();
			OnBeforeOperationSave (operation);
			CommitOperation ();
			OnOperationSaved ();
			if (editMode)
				OnPageClose ();
			else
				ReInitializeForm (null);
		}

		protected virtual void CommitOperation ()
		{
			operation.Commit ();
		}

		protected abstract Message GetAskSaveEditDialog ();

		protected abstract Message GetAskSaveNewDialog ();

		protected abstract string GetNoValidRowsWarning ();

		protected virtual string GetInsufficientAvailabilityWarning ()
		{
			return string.Empty;
		}

		/// <summary>Whether the row's purchase price may stand for the item.</summary>
		protected virtual bool ValidatePurchasePrice (Item item, int row, bool showMessage)
		{
			return true;
		}

		/// <summary>What the page keeps to be opened again after a restart.</summary>
		public virtual AutoSavePageState GetCurrentState ()
		{
			return new AutoSavePageState { ClassName = GetType ().FullName, Operation = operation, IsReadOnly = isReadOnly };
		}

		#endregion
	}
}
