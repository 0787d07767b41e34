using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>The entries of an item's sale prices, one per price group.</summary>
	public class ItemPricesPanel : Table
	{
		static readonly PriceGroup [] groups = Enumerable.Range ((int) PriceGroup.RetailPrice, PriceGroup.PriceGroup8 - PriceGroup.RetailPrice + 1).Select (g => (PriceGroup) g).ToArray ();
		readonly Entry [] entries = groups.Select (g => new Entry { Name = "txt" + g }).ToArray ();

		/// <summary>Raised when a price typed is refused, so that the panel can be shown.</summary>
		public event EventHandler FocusPricesRequested;

		public ItemPricesPanel () : base ((uint) groups.Length, 2, false)
		{
			RowSpacing = 4;
			ColumnSpacing = 6;
			for (uint i = 0; i < groups.Length; i++) {
				Attach (new Label (Currency.GetPriceGroupName (groups [i]) + ":") { Xalign = 0 }, 0, 1, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				Attach (entries [i], 1, 2, i, i + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			}
			ShowAll ();
		}

		public void LoadPrices (Item item)
		{
			for (int i = 0; i < groups.Length; i++)
				entries [i].Text = Currency.ToEditString (item.GetPriceGroupPrice (groups [i]));
		}

		/// <summary>False, with the price named and focused, when a price typed is no number or expression.</summary>
		public bool Validate (Item item)
		{
			Entry invalid = entries.FirstOrDefault (entry => !Currency.IsValidExpression (entry.Text));
			if (invalid == null)
				return true;
			FocusPricesRequested?.Invoke (this, EventArgs.Empty);
			MessageError.ShowDialog (string.Format (Translator.GetString ("Invalid value of {0}!"), Currency.GetPriceGroupName (groups [Array.IndexOf (entries, invalid)])), ErrorSeverity.Error);
			invalid.GrabFocus ();
			return false;
		}

		public void SavePrices (Item item)
		{
			for (int i = 0; i < groups.Length; i++)
				item.SetPriceGroupPrice (groups [i], Currency.ParseExpression (entries [i].Text, PriceType.Sale));
		}
	}
}
