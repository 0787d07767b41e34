using System.Collections;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An operation page whose lines take the price rules when the operation is saved; a save that
	/// fails gives the lines back their prices.
	/// </summary>
	public abstract class WbpOperationWithPriceRules<TOper, TDetail> : WbpOperationBase<TOper, TDetail>
		where TOper : Operation<TDetail> where TDetail : OperationDetail, new ()
	{
		(TDetail detail, double price, double discount) [] pricesBeforeRules = new (TDetail, double, double) [0];

		protected override void PrepareOperationForSaving ()
		{
			base.PrepareOperationForSaving ();
			pricesBeforeRules = operation.Details.Select (d => (d, d.PriceOut, d.Discount)).ToArray ();
			PriceRule.ApplyBeforeOperationSaved (operation, null, false, null);
		}

		/// <summary>Gives the lines back the prices they had before the rules, and shows the total again unless told not to.</summary>
		protected override void ClearDetailsFromPriceRules (bool showTotal = true)
		{
			foreach ((TDetail detail, double price, double discount) in pricesBeforeRules) {
				detail.PriceOut = price;
				detail.Discount = discount;
			}
			if (showTotal)
				SetOperationTotal ();
		}

		protected void ApplyFinalPriceRules ()
		{
			PriceRule.ApplyAfterOperationSaved (operation, null);
		}
	}
	/// <summary>
	/// An operation page with price rules whose operation keeps a second list of lines beside its
	/// own (a booking's rooms beside the lines of its sales): the page shows the operation's own
	/// lines in a second grid, under a description, and binds its grids as it chooses.
	/// </summary>
	public abstract class WbpOperationWithPriceRules<TOper, TDetail, TAddDetail> : WbpOperationWithPriceRules<TOper, TDetail>
		where TOper : OperationWithPropertiesBase<TDetail, TAddDetail> where TDetail : OperationDetail, new () where TAddDetail : OperationDetail, new ()
	{
		protected readonly ListView secondGrid = new ListView { Name = "secondGrid" };
		protected readonly Column colSecondQuantity;
		readonly Label lblSecondGridDescription = new Label { Xalign = 0 };

		protected WbpOperationWithPriceRules ()
		{
			colSecondQuantity = new Column (Translator.GetString ("Qtty"), "Quantity", 0.1, "Quantity");
			secondGrid.ColumnController = new ColumnController {
				new Column (Translator.GetString ("Item"), "ItemName", 0.3, "ItemName"),
				colSecondQuantity,
				new Column (Translator.GetString ("Price"), "PriceOut", 0.1, "PriceOut"),
				new Column (Translator.GetString ("Amount"), "Total", 0.1, "Total")
			};
			secondGrid.CellStyleProvider = (sender, args) => SecondGridCellStyleProvider (sender, args);
			SecondGridNavigator = new GridNavigator (secondGrid, (row, column) => secondGrid.BeginCellEdit (new CellEventArgs (column, row)));
			if (Child is Box root) {
				root.PackStart (lblSecondGridDescription, false, true, 0);
				root.PackStart (secondGrid, true, true, 0);
				root.ReorderChild (lblSecondGridDescription, 4);
				root.ReorderChild (secondGrid, 5);
			}
		}

		/// <summary>Moves through the second grid's cells as the keys say.</summary>
		protected GridNavigator SecondGridNavigator { get; }

		protected string SecondGridDescription { get => lblSecondGridDescription.Text; set => lblSecondGridDescription.SetText (value); }

		protected bool SecondGridDescriptionVisible { get => lblSecondGridDescription.Visible; set => lblSecondGridDescription.Visible = value; }

		protected bool SecondGridVisible { get => secondGrid.Visible; set => secondGrid.Visible = value; }

		/// <summary>Shows the lines given in the grid given.</summary>
		protected void BindGrid (ListView view, IList lines)
		{
			view.Model = lines;
			view.QueueDraw ();
		}

		/// <summary>The second list of the operation given, copied, becomes the page's second list.</summary>
		protected virtual void LoadSecondaryOperationDetails (Operation source)
		{
			operation.AdditionalDetails.Clear ();
			foreach (OperationDetail detail in source.AdditionalDetailsBase) {
				var line = new TAddDetail ();
				line.PopulateFrom (detail, true);
				operation.AdditionalDetails.Add (line);
			}
		}

		/// <summary>Gives the style of a cell of the second grid; its cells are plain.</summary>
		protected virtual void SecondGridCellStyleProvider (object sender, CellStyleQueryEventArgs e)
		{
		}
	}
}
