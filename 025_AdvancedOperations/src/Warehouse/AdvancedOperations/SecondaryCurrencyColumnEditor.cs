/*
 * Adds an editable column to the operation details grid that shows and edits each row's price in
 * the secondary currency. The row keeps the base-currency value. For display, the row's PriceIn or
 * PriceOut is scaled by its CurrencyRate. Edits are converted back through the secondary
 * currency's ExchangeRate. GetColumn must run before any edit, since it stores the grid navigator
 * that the evaluator reads.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

namespace Warehouse.AdvancedOperations
{
	/// <summary>
	/// Registered at this add-in path so the operation screens can find it among their property
	/// editors.
	/// </summary>
	[Extension ("/Warehouse/Presentation/OperationPropertyEditor")]
	sealed class SecondaryCurrencyColumnEditor : OperationPropertyEditor
	{
		WbpOperationBase mOperation;
		GridNavigator mGridNav;
		
		public SecondaryCurrencyColumnEditor ()
		{}
		
		public override bool AppliesToDetailsGrid
		{
			get {return true;}
		}
		
		public override string Key
		{
			get {return "OtherCurrency";}
		}
		
		public override string Name
		{
			get {return String.Format (Translator.GetString ("{0} Price"), Currency.Secondary.Name);}
		}
		
		public override int Order
		{
			get {return 14;}
		}
		
		/// <summary>
		/// Offered for every operation type whenever the secondary currency's Id differs from 1;
		/// the argument is ignored.
		/// </summary>
		public override bool CheckAvailableFor (OperationType o)
		{
			return Currency.Secondary.Id != 1;
		}
		
		public override void Initialize (WbpOperationBase o, List<Button> @as)
		{
			mOperation = o;
		}

		/// <summary>
		/// Stores the navigator for CellEvaluator. A mouse press first evaluates the column being
		/// edited, then opens the pressed cell for editing.
		/// </summary>
		public override Column GetColumn (GridNavigator o)
		{
			mGridNav = o;
			CellText cell = new CellText (string.Empty) {IsEditable = true, Alignment = Pango.Alignment.Right};
			cell.ObjectToStringRequest += cell_ObjectToStringRequest;
			cell.ObjectToEditStringRequest += cell_ObjectToEditStringRequest;
			
			Column column = new Column (String.Format (Translator.GetString ("{0} Price"), Currency.Secondary.Name), cell, 0.1) {MinWidth = 70};
			column.KeyPressEvent += column_KeyPressEvent;
			column.ButtonPressEvent += delegate(object sender, CellButtonPressEventArgs e)
			{
				mOperation.CurrentColumnEvaluate ();
				mOperation.EditGridCell (e.Cell.Row, e.Cell.Column);
			};
			column.CellEditEnd += column_CellEdit;
			return column;
		}
		
 		/// <summary>
 		/// The operation decides between purchase and sale prices. The shown value is the chosen
 		/// price times the row's CurrencyRate, converted from base currency.
 		/// </summary>
 		void cell_ObjectToStringRequest (object sender, TextRequestEventArgs e)
 		{
			var d = (OperationDetail) e.Obj;
			bool usePriceIn = mOperation.Operation.GetUsePriceIn();
			double price = usePriceIn ? d.PriceIn : d.PriceOut;
			PriceType pt = usePriceIn ? PriceType.Purchase : PriceType.Sale;
			e.Text = Currency.Secondary.ToStringFromBaseCurrency(price * d.CurrencyRate, pt);
		}
		
		void cell_ObjectToEditStringRequest (object sender, TextRequestEventArgs e)
 		{
			var d = (OperationDetail) e.Obj;
			bool usePriceIn = mOperation.Operation.GetUsePriceIn();
			double price = usePriceIn ? d.PriceIn : d.PriceOut;
			PriceType pt = usePriceIn ? PriceType.Purchase : PriceType.Sale;
			e.Text = Currency.Secondary.ToEditStringFromBaseCurrency(price * d.CurrencyRate, pt);
 		}
		
		/// <summary>
		/// Parses the typed amount in the secondary currency. A negative result rejects the edit.
		/// The row is changed only if the value differs from the current price converted the same
		/// way. Example: an entry of 10 with ExchangeRate 2 and CurrencyRate 1 sets the price to 10
		/// × 2 / 1 = 20, rounded.
		/// </summary>
		bool CellEvaluator (CellPosition p, string text)
		{
			var detail = (OperationDetail) mGridNav.Grid.Model[p.Row];
			// Here the purchase or sale choice comes from the detail itself, not from the
			// operation as in the display handlers.
			bool usePriceIn = detail.GetUsePriceIn();
			PriceType pt = usePriceIn ? PriceType.Purchase : PriceType.Sale;
			
			double price = Currency.ParseExpression (text, pt);
			if (price < 0)
				return false;
			
			Currency secondCurrency = Currency.Secondary;
			double oldPrice = Currency.Round ((usePriceIn ? detail.PriceIn : detail.PriceOut) * detail.CurrencyRate / secondCurrency.ExchangeRate, pt);
			if (Number.IsEqualTo (price, oldPrice))
				return true;
			
			if (usePriceIn)
				detail.PriceIn = Currency.Round (price * secondCurrency.ExchangeRate / detail.CurrencyRate, pt);
			else
				detail.PriceOut = Currency.Round (price * secondCurrency.ExchangeRate / detail.CurrencyRate, pt);
			return true;
		}
		
		void column_KeyPressEvent (object sender, CellKeyPressEventArgs e)
		{
			mGridNav.ColumnKeyPress (e, CellEvaluator, null);
		}
		
		void column_CellEdit (object sender, CellEditEndEventArgs e)
		{
			// A null new value is evaluated as an empty string, and the evaluator's result tells
			// the grid whether the edit was accepted.
			e.Result = CellEvaluator (e.Cell, (e.NewValue ?? string.Empty).ToString ());
		}
	}
}
