using System;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The sale page: the partner and the location of a sale, its details in a grid (an item added
	/// by its code, barcode or name, or chosen from the items list, with its quantity and price
	/// edited in the grid) and its total. Save takes its payments in the payment window, commits
	/// the sale with them, issues its invoice when AutoCreateInvoiceOnSale is set, and starts the
	/// next sale.
	/// </summary>
	public class WbpSale : WbpOperationBase
	{
		Sale sale;
		readonly ListView grid = new ListView { Name = "grid" };

#pragma warning disable 649
		[Widget] VBox vbxSaleRoot;
		[Widget] Label lblPartner, lblLocation, lblItem, lblAddItem, lblTotal, lblTotalValue, lblSave;
		[Widget] ComboBox cboPartner, cboLocation;
		[Widget] Entry txtItem;
		[Widget] Alignment algGrid;
#pragma warning restore 649

		public WbpSale ()
		{
			XML gxml = FormHelper.LoadGladeXML ("WbpSale.glade", "vbxSaleRoot");
			gxml.Autoconnect (this);
			Add (vbxSaleRoot);

			lblPartner.SetText (Translator.GetString ("Partner:"));
			lblLocation.SetText (Translator.GetString ("Location:"));
			lblItem.SetText (Translator.GetString ("Item:"));
			lblAddItem.SetText (Translator.GetString ("Add item"));
			lblTotal.SetText (Translator.GetString ("Total:"));
			lblSave.SetText (Translator.GetString ("Save"));

			var colQuantity = new Column (Translator.GetString ("Qtty"), new CellTextNumber ("Quantity") { IsEditable = true }, 0.15, "Quantity");
			var colPrice = new Column (Translator.GetString ("Price"), new CellTextCurrency ("PriceOut") { IsEditable = true }, 0.15, "PriceOut");
			colQuantity.CellEditEnd += (sender, args) => EvaluateDetail (args, (detail, value) => detail.Quantity = value);
			colPrice.CellEditEnd += (sender, args) => EvaluateDetail (args, (detail, value) => { detail.PriceOut = value; detail.VATEvaluate (); });
			grid.ColumnController = new ColumnController {
				new Column (Translator.GetString ("Code"), "ItemCode", 0.15, "ItemCode"),
				new Column (Translator.GetString ("Item"), "ItemName", 0.4, "ItemName"),
				colQuantity,
				colPrice,
				new Column (Translator.GetString ("Amount"), new CellTextCurrency ("Total", PriceType.SaleTotal), 0.15, "Total")
			};
			grid.CellButtonPressEvent += (sender, args) => EditGridCell (args.Cell.Row, args.Cell.Column);
			algGrid.Add (grid);
			grid.Show ();

			cboPartner.Load (Partner.GetAll (), "Id", "Name", Partner.DefaultId);
			cboLocation.Load (Location.GetAll (), "Id", "Name", Location.DefaultId);
			cboPartner.Changed += (sender, e) => sale.PartnerId = cboPartner.GetSelectedValue<long> ();
			cboLocation.Changed += (sender, e) => sale.LocationId = cboLocation.GetSelectedValue<long> ();
			NewSale ();
			vbxSaleRoot.Show ();
		}

		/// <summary>The saved sale <paramref name="id"/>, to edit; OperationNotFoundException when there is none.</summary>
		public WbpSale (long id)
			: this ()
		{
			sale = Sale.GetById (id) ?? throw new OperationNotFoundException ();
			cboPartner.SetSelection (sale.PartnerId);
			cboLocation.SetSelection (sale.LocationId);
			grid.Model = sale.Details;
			RefreshTotal ();
		}

		/// <summary>Opens the sale to view only (true): its lines, partner and location can't be changed, nor the sale saved.</summary>
		public WbpSale SetReadOnly (bool readOnly)
		{
			grid.Sensitive = cboPartner.Sensitive = cboLocation.Sensitive = txtItem.Sensitive = lblAddItem.Parent.Sensitive = lblSave.Parent.Sensitive = !readOnly;
			return this;
		}

		public override string PageTitle
		{
			get { return Translator.GetString ("Sale"); }
		}

		public override Operation Operation
		{
			get { return sale; }
		}

		/// <summary>A new sale at the chosen partner and location.</summary>
		void NewSale ()
		{
			sale = new Sale {
				PartnerId = cboPartner.GetSelectedValue<long> (),
				LocationId = cboLocation.GetSelectedValue<long> ()
			};
			grid.Model = sale.Details;
			RefreshTotal ();
		}

		void RefreshTotal ()
		{
			lblTotalValue.SetText (Currency.ToString (sale.Total, PriceType.SaleTotal));
			grid.QueueDraw ();
		}

		public override bool EditGridCell (int row, int column)
		{
			return grid.BeginCellEdit (new CellEventArgs (column, row));
		}

		public override void CurrentColumnEvaluate ()
		{
			if (grid.EditedCell.IsValid)
				grid.EndCellEdit (grid.EditedCellValue);
		}

		void EvaluateDetail (CellEditEndEventArgs args, Action<SaleDetail, double> evaluate)
		{
			evaluate (sale.Details [args.Cell.Row], Convert.ToDouble (args.NewValue ?? 0d));
			RefreshTotal ();
		}

		/// <summary>Adds a line of one <paramref name="item"/> at the price of the sale's price group.</summary>
		void AddItem (Item item)
		{
			SaleDetail detail = sale.AddNewDetail ();
			detail.ItemEvaluate (item, sale.GetPriceGroup ());
			detail.Quantity = 1;
			RefreshTotal ();
		}

		/// <summary>The typed code, barcode or name adds its item; an empty entry opens the items list to choose from.</summary>
		void txtItem_Activated (object sender, EventArgs e)
		{
			string text = txtItem.Text.Trim ();
			if (text.Length == 0) {
				btnAddItem_Clicked (sender, e);
				return;
			}
			Item item = Item.GetByCode (text) ?? Item.GetByBarCode (text) ?? Item.GetByName (text) ?? GetSuggestedItem (text, null);
			if (item == null)
				return;
			AddItem (item);
			txtItem.Text = string.Empty;
		}

		void btnAddItem_Clicked (object sender, EventArgs e)
		{
			using (var dialog = new ChooseEditGoods (true, txtItem.Text.Trim ())) {
				if (dialog.Run () != ResponseType.Ok)
					return;
				foreach (Item item in dialog.SelectedItems)
					AddItem (item);
			}
			txtItem.Text = string.Empty;
		}

		/// <summary>The sale takes the partner, location and lines of the operation it is made from.</summary>
		public override void LoadOperation (Operation source)
		{
			cboPartner.SetSelection (source.PartnerId);
			cboLocation.SetSelection (source.LocationId);
			NewSale ();
			foreach (OperationDetail detail in source.DetailsBase) {
				SaleDetail line = sale.AddNewDetail ();
				line.PopulateFrom (detail, true);
			}
			RefreshTotal ();
		}

		public override void OnOperationSave (bool askConfirmation)
		{
			btnSave_Clicked (this, EventArgs.Empty);
		}

		void btnSave_Clicked (object sender, EventArgs e)
		{
			CurrentColumnEvaluate ();
			for (int i = sale.Details.Count - 1; i >= 0; i--)
				if (sale.Details [i].Quantity == 0)
					sale.Details.RemoveAt (i);
			if (sale.Details.Count == 0) {
				RefreshTotal ();
				MessageError.ShowDialog (Translator.GetString ("Please add at least one item to the sale."), ErrorSeverity.Warning);
				return;
			}

			User user = BusinessDomain.LoggedUser;
			if (user != null)
				sale.UserId = sale.LoggedUserId = user.Id;
			PaymentSettings settings;
			using (var payment = new EditNewPayment (sale)) {
				if (payment.Run () != ResponseType.Ok)
					return;
				settings = payment.GetSettings (this);
			}
			settings.ProcessExternalPayments (sale);
			sale.CommitChanges ();
			OnOperationSaved (sale);
			settings.OnAfterOperationSaved (sale);
			if (BusinessDomain.AppConfiguration.AutoCreateInvoiceOnSale)
				using (var invoice = new NewInvoice (sale))
					invoice.Run ();
			NewSale ();
		}
	}

	/// <summary>
	/// The page of a sale of type TOper on the operation page's grid: it opens the sale of the id
	/// given (<see cref="GetById"/>) to edit it, or a new one at the default partner and location,
	/// the logged-in user and today.
	/// </summary>
	public abstract class WbpSale<TOper, TDetail> : WbpOperationWithPriceRules<TOper, TDetail>
		where TOper : Operation<TDetail>, new () where TDetail : OperationDetail, new ()
	{
		protected WbpSale (long? operationId)
		{
			InitializeForm (operationId);
		}

		protected abstract void InitializeForm (long? operationId);

		protected abstract TOper GetById (long operationId);

		protected override Message GetAskSaveEditDialog () => new MessageOkCancel (PageTitle, OK, Translator.GetString ("Do you want to save the changes to this operation?"));

		protected override Message GetAskSaveNewDialog () => new MessageOkCancel (PageTitle, OK, Translator.GetString ("Do you want to save the operation?"));

		protected override string GetNoValidRowsWarning () => Translator.GetString ("Please add at least one item to the operation.");

		/// <summary>The page's title: the kind of operation, with its number once it is saved.</summary>
		protected string GetOperationTitle (string name) => editMode ? string.Format ("{0} {1}", name, operation.FormattedOperationNumber) : name;

		protected override void ReInitializeForm (long? operationId)
		{
			base.ReInitializeForm (operationId);
			if (operationId.HasValue) {
				operation = GetById (operationId.Value) ?? throw new OperationNotFoundException ();
				SetPartnerName (operation.PartnerId);
				SetLocationName (operation.LocationId);
				SetUserName (operation.UserId);
				SetDate (operation.Date);
				SetNote (null);
				SetOperationTotalAndEditMode ();
			} else {
				operation = new TOper ();
				operation.AddNewDetail ();
				SetPartnerName ();
				SetLocationName ();
				SetUser (BusinessDomain.LoggedUser);
				SetDate (BusinessDomain.Today);
				SetNote (null);
				SetOperationTotalAndNewMode ();
			}
			InitializeGrid ();
			BindGrid ();
			LoadGridsAndPanelsState ();
		}
	}
}
