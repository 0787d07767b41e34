using Gtk;
using Warehouse.Business;
using Warehouse.Sync.Common;

/// <summary>
/// The support contacts of a sync group's dealer: company, telephone, e-mail and address.
/// </summary>
internal sealed class SupportInfoPanel : Table
{
	public SupportInfoPanel (SupportInfo info)
		: base (4, 2, false)
	{
		RowSpacing = 4;
		ColumnSpacing = 8;
		AddRow (0, Translator.GetString ("Company:"), info?.Company);
		AddRow (1, Translator.GetString ("Telephone:"), info?.Telephone);
		AddRow (2, Translator.GetString ("E-mail:"), info?.Email);
		AddRow (3, Translator.GetString ("Address:"), info?.Address);
		ShowAll ();
	}

	private void AddRow (uint row, string caption, string value)
	{
		Attach (new Label (caption) { Xalign = 0 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		Attach (new Label (value ?? string.Empty) { Xalign = 0, Selectable = true }, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
	}
}
