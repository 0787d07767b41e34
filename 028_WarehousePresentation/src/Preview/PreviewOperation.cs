using System.Collections;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;

namespace Warehouse.Presentation.Preview
{
	/// <summary>
	/// A read-only view of an operation that a document chooser shows beside its list (an add-in
	/// at /Warehouse/Presentation/PreviewOperation).
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/PreviewOperation")]
	public abstract class PreviewOperation : VBox
	{
		public abstract void LoadOperation (object operation);
	}

	/// <summary>
	/// The preview of an operation with details of one type: its partner, locations and user above
	/// a grid of its details, and its total below. A derived preview sets <see cref="operation"/>
	/// and calls the Set and Initialize methods in order; it leaves out a column by overriding its
	/// Initialize method with an empty one.
	/// </summary>
	public abstract class PreviewOperation<TOper, TOperDetail> : PreviewOperation
		where TOper : Operation<TOperDetail>
		where TOperDetail : OperationDetail
	{
		protected TOper operation;
		protected readonly ListView grid = new ListView ();
		protected readonly Label lblPartnerValue = new Label ();
		protected readonly Label lblSrcLocationValue = new Label ();
		protected readonly Label lblDstLocationValue = new Label ();
		protected readonly Label lblUserValue = new Label ();
		protected readonly Label lblBigTotal = new Label ();
		protected readonly Label lblBigTotalValue = new Label ();
		protected Column colSalePrice;
		protected Column colLot;
		protected Column colLotLocation;
		readonly HBox hboPartner = new HBox (false, 4);
		readonly HBox hboSrcLocation = new HBox (false, 4);
		readonly HBox hboDstLocation = new HBox (false, 4);
		readonly HBox hboUser = new HBox (false, 4);

		/// <summary>Where a preview that loads its operation in the background shows that it is loading.</summary>
		protected readonly Alignment algLoading = new Alignment (0.5f, 0.5f, 0, 0);
		/// <summary>The partner, location and user rows above the details.</summary>
		protected readonly Alignment algTop = new Alignment (0, 0, 1, 1);
		/// <summary>The details' grid and the total below it.</summary>
		protected readonly VBox vboDetails = new VBox (false, 4);
		readonly VBox vboTop = new VBox (false, 4);

		protected PreviewOperation ()
		{
			Spacing = 4;
			PackStart (algLoading, false, false, 0);
			algTop.Add (vboTop);
			PackStart (algTop, false, false, 0);
			AddRow (hboPartner, Translator.GetString ("Partner:"), lblPartnerValue);
			AddRow (hboSrcLocation, Translator.GetString ("Location:"), lblSrcLocationValue);
			AddRow (hboDstLocation, Translator.GetString ("To location:"), lblDstLocationValue);
			AddRow (hboUser, Translator.GetString ("User:"), lblUserValue);
			var scroll = new ScrolledWindow { grid };
			vboDetails.PackStart (scroll, true, true, 0);
			lblBigTotal.Text = Translator.GetString ("Total:");
			var hboTotal = new HBox (false, 4);
			hboTotal.PackEnd (lblBigTotalValue, false, false, 0);
			hboTotal.PackEnd (lblBigTotal, false, false, 0);
			vboDetails.PackStart (hboTotal, false, false, 0);
			PackStart (vboDetails, true, true, 0);
			DstLocationVisible = false;
			ShowAll ();
			algLoading.Hide ();
			hboDstLocation.NoShowAll = true;
		}

		void AddRow (HBox row, string label, Label value)
		{
			row.PackStart (new Label (label), false, false, 0);
			row.PackStart (value, false, false, 0);
			vboTop.PackStart (row, false, false, 0);
		}

		public bool PartnerVisible
		{
			get { return hboPartner.Visible; }
			set { hboPartner.Visible = value; }
		}

		public bool SrcLocationVisible
		{
			get { return hboSrcLocation.Visible; }
			set { hboSrcLocation.Visible = value; }
		}

		public bool DstLocationVisible
		{
			get { return hboDstLocation.Visible; }
			set { hboDstLocation.Visible = value; }
		}

		public bool UserVisible
		{
			get { return hboUser.Visible; }
			set { hboUser.Visible = value; }
		}

		protected void SetPartner ()
		{
			lblPartnerValue.Text = operation?.PartnerName ?? string.Empty;
		}

		protected void SetLocation ()
		{
			lblSrcLocationValue.Text = operation?.Location ?? string.Empty;
			lblDstLocationValue.Text = operation?.Location2 ?? string.Empty;
		}

		protected void SetUser ()
		{
			lblUserValue.Text = operation?.UserName ?? string.Empty;
		}

		protected void SetOperationTotalAndEditMode ()
		{
			SetOperationTotal (operation);
			grid.DisableEdit = true;
		}

		protected virtual void SetOperationTotal (Operation oper)
		{
			lblBigTotalValue.Text = oper == null ? string.Empty : Currency.ToString (oper.Total, oper.TotalsPriceType);
		}

		protected void InitializeGrid ()
		{
			var columns = new ColumnController ();
			columns.Add (new Column (Translator.GetString ("Item"), new CellText ("ItemName"), 1));
			InitializeQuantityColumn (columns);
			InitializePurchasePriceColumn (columns);
			InitializeSalePriceColumn (columns);
			InitializeDiscountColumn (columns);
			InitializeDiscountValueColumn (columns);
			if (BusinessDomain.AppConfiguration?.ItemsManagementUseLots == true) {
				InitializeLotNameColumn (columns);
				InitializeSerialNumberColumn (columns);
				InitializeExpirationDateColumn (columns);
				InitializeManufacturedDateColumn (columns);
				InitializeLotLocationColumn (columns);
			} else {
				InitializeDisabledLotNameColumn (columns);
				InitializeDisabledLotLocationColumn (columns);
			}
			columns.Add (new Column (Translator.GetString ("Amount"), new CellTextCurrency ("Total"), 0.1) { MinWidth = 70 });
			grid.ColumnController = columns;
		}

		protected virtual void InitializeQuantityColumn (ColumnController columns)
		{
			columns.Add (new Column (Translator.GetString ("Qtty"), new CellText ("Quantity"), 0.1) { MinWidth = 70 });
		}

		protected virtual void InitializePurchasePriceColumn (ColumnController columns)
		{
			columns.Add (new Column (Translator.GetString ("Purchase price"), new CellTextCurrency ("PriceIn", PriceType.Purchase), 0.1) { MinWidth = 70 });
		}

		protected virtual void InitializeSalePriceColumn (ColumnController columns)
		{
			colSalePrice = new Column (Translator.GetString ("Sale price"), new CellTextCurrency ("PriceOut"), 0.1) { MinWidth = 70 };
			columns.Add (colSalePrice);
		}

		protected virtual void InitializeDiscountColumn (ColumnController columns)
		{
			columns.Add (new Column (Translator.GetString ("Discount %"), new CellText ("Discount"), 0.1) { MinWidth = 70 });
		}

		protected virtual void InitializeDiscountValueColumn (ColumnController columns)
		{
		}

		protected virtual void InitializeLotNameColumn (ColumnController columns)
		{
			colLot = new Column (Translator.GetString ("Lot"), new CellText ("Lot"), 0.1) { MinWidth = 70 };
			columns.Add (colLot);
		}

		protected virtual void InitializeDisabledLotNameColumn (ColumnController columns)
		{
		}

		protected virtual void InitializeSerialNumberColumn (ColumnController columns)
		{
		}

		protected virtual void InitializeExpirationDateColumn (ColumnController columns)
		{
		}

		protected virtual void InitializeManufacturedDateColumn (ColumnController columns)
		{
		}

		protected virtual void InitializeLotLocationColumn (ColumnController columns)
		{
		}

		protected virtual void InitializeDisabledLotLocationColumn (ColumnController columns)
		{
		}

		/// <summary>Shows the operation given (null: an empty preview): its partner, locations, user, lines and total.</summary>
		protected void Show (TOper shown)
		{
			operation = shown;
			SetPartner ();
			SetLocation ();
			SetUser ();
			SetOperationTotalAndEditMode ();
			InitializeGrid ();
			BindGrid ();
		}

		protected void BindGrid ()
		{
			BindGrid (grid, operation?.Details);
		}

		protected static void BindGrid (ListView listView, IList rows)
		{
			listView.Model = rows;
		}
	}

	/// <summary>A preview of an operation that holds a second list of details besides its own.</summary>
	public abstract class PreviewOperation<TOper, TOperDetail, TAdditionalDetail> : PreviewOperation<TOper, TOperDetail>
		where TOper : Operation<TOperDetail>
		where TOperDetail : OperationDetail
	{
	}
}
