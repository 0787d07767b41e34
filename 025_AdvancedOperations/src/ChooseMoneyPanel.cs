using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Business.Shifts;
using Warehouse.Data;

/// <summary>
/// The counted-money panel of the cash book's dialogs: rows of a bank note's or coin's value and
/// how many of it were counted; the total is their weighted sum, raised as it changes.
/// </summary>
public class ChooseMoneyPanel : VBox
{
	const int Rows = 10;
	readonly PriceType priceType;
	readonly List<KeyValuePair<Entry, SpinButton>> rows = new List<KeyValuePair<Entry, SpinButton>> ();
	readonly Label lblTotal = new Label ();

	public event EventHandler TotalChanged;

	public ChooseMoneyPanel (PriceType priceType)
	{
		this.priceType = priceType;
		Table table = new Table (Rows, 2, false) { ColumnSpacing = 4, RowSpacing = 2 };
		for (uint i = 0; i < Rows; i++) {
			Entry value = new Entry { WidthChars = 8 };
			SpinButton count = new SpinButton (0, 100000, 1);
			value.Changed += OnRowChanged;
			count.ValueChanged += OnRowChanged;
			table.Attach (value, 0, 1, i, i + 1);
			table.Attach (count, 1, 2, i, i + 1);
			rows.Add (new KeyValuePair<Entry, SpinButton> (value, count));
		}
		PackStart (table, false, false, 0);
		PackStart (lblTotal, false, false, 2);
		ShowAll ();
	}

	/// <summary>The value of every row times its count.</summary>
	public double GetTotal ()
	{
		CurrencyCount count = new CurrencyCount ();
		foreach (KeyValuePair<Entry, SpinButton> row in rows) {
			double value = Currency.ParseExpression (row.Key.Text, priceType);
			if (value > 0)
				count.Denominations [value] = (count.Denominations.TryGetValue (value, out double held) ? held : 0) + row.Value.Value;
		}
		return ShiftMath.Total (count);
	}

	void OnRowChanged (object sender, EventArgs e)
	{
		lblTotal.Text = Currency.ToString (GetTotal (), priceType);
		TotalChanged?.Invoke (this, EventArgs.Empty);
	}
}
