using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// The entries of an item's three barcode lists (each a list of barcodes separated by commas);
	/// while the scanner is enabled, a barcode read goes into the barcode entry that has the focus,
	/// else into the first empty one.
	/// </summary>
	public class ItemBarcodesPanel : Table
	{
		readonly Entry [] entries = { new Entry { Name = "txtBarcode1" }, new Entry { Name = "txtBarcode2" }, new Entry { Name = "txtBarcode3" } };

		/// <summary>Raised when Enter is pressed in the last barcode entry.</summary>
		public event EventHandler FocusSaveRequested;

		/// <param name="codeEntry">The code entry of the item editor the panel stands in.</param>
		public ItemBarcodesPanel (Entry codeEntry) : base (3, 2, false)
		{
			RowSpacing = 4;
			ColumnSpacing = 6;
			for (uint i = 0; i < entries.Length; i++) {
				Attach (new Label (string.Format (Translator.GetString ("Barcode {0}:"), i + 1)) { Xalign = 0 }, 0, 1, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				Attach (entries [i], 1, 2, i, i + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			}
			entries [entries.Length - 1].Activated += (sender, e) => FocusSaveRequested?.Invoke (this, EventArgs.Empty);
			ShowAll ();
		}

		public void EnableBarcodeScanner () => PresentationDomain.EnableBarcodeScanner (OnBarcodeRead);

		public void DisableBarcodeScanner () => PresentationDomain.DisableBarcodeScanner (OnBarcodeRead);

		void OnBarcodeRead (object sender, IdentificationReadArgs e)
		{
			Entry entry = entries.FirstOrDefault (en => en.HasFocus) ?? entries.FirstOrDefault (en => en.Text.Trim ().Length == 0);
			if (entry != null)
				entry.Text = e.Identification;
		}

		public bool BarcodeFocused () => entries.Any (entry => entry.HasFocus);

		public void LoadBarcodes (Item item)
		{
			entries [0].Text = item.BarCode ?? string.Empty;
			entries [1].Text = item.BarCode2 ?? string.Empty;
			entries [2].Text = item.BarCode3 ?? string.Empty;
		}

		/// <summary>Drops the spaces and empty places of the lists typed.</summary>
		public void OnValidate ()
		{
			foreach (Entry entry in entries)
				entry.Text = string.Join (",", entry.Text.Split (new [] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select (barcode => barcode.Trim ()).Where (barcode => barcode.Length > 0));
		}

		public void SaveBarcodes (Item item)
		{
			item.BarCode = entries [0].Text.Trim ();
			item.BarCode2 = entries [1].Text.Trim ();
			item.BarCode3 = entries [2].Text.Trim ();
		}
	}
}
