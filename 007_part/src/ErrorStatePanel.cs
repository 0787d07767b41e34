/// <summary>
/// Shows the errors, warnings and information of a device ErrorState as three rows of a Gtk table.
/// Each row has a left-aligned translated title in column 0, a 4-pixel spacer in column 1 and an
/// expanding wrap label in column 2. Each row is attached at the table's current NRows, so it goes
/// below the previous one. SetErrorState stores the state and, for each category, joins its entries
/// with a separator into label markup, so entries are read as Pango markup; an empty category shows
/// a formatted, translated placeholder instead. The constructor sets an empty ErrorState, so all
/// three rows start with the placeholder.
/// </summary>
internal sealed class ErrorStatePanel : Gtk.Table
{
	private readonly Warehouse.Component.WrapLabel errorsLabel;
	private readonly Warehouse.Component.WrapLabel warningsLabel;
	private readonly Warehouse.Component.WrapLabel informationsLabel;
	private Warehouse.Business.Devices.ErrorState errorState;

	public ErrorStatePanel() : base(1, 3, false)
	{
		uint row = base.NRows;
		Gtk.Label errorsTitle = new Gtk.Label { Xalign = 0f, Text = Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794041), null) };
		base.Attach(errorsTitle, 0, 1, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
		Gtk.VBox spacer = new Gtk.VBox { WidthRequest = 4 };
		base.Attach(spacer, 1, 2, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
		errorsLabel = new Warehouse.Component.WrapLabel();
		base.Attach(errorsLabel, 2, 3, row, row + 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);

		row = base.NRows;
		Gtk.Label warningsTitle = new Gtk.Label { Xalign = 0f, Text = Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678793991), null) };
		base.Attach(warningsTitle, 0, 1, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
		spacer = new Gtk.VBox { WidthRequest = 4 };
		base.Attach(spacer, 1, 2, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
		warningsLabel = new Warehouse.Component.WrapLabel();
		base.Attach(warningsLabel, 2, 3, row, row + 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);

		row = base.NRows;
		Gtk.Label informationsTitle = new Gtk.Label { Xalign = 0f, Text = Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794007), null) };
		base.Attach(informationsTitle, 0, 1, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
		spacer = new Gtk.VBox { WidthRequest = 4 };
		base.Attach(spacer, 1, 2, row, row + 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
		informationsLabel = new Warehouse.Component.WrapLabel();
		base.Attach(informationsLabel, 2, 3, row, row + 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);

		SetErrorState(new Warehouse.Business.Devices.ErrorState());
	}

	public Warehouse.Business.Devices.ErrorState GetErrorState()
	{
		return errorState;
	}

	public void SetErrorState(Warehouse.Business.Devices.ErrorState value)
	{
		errorState = value;
		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		if (value.Errors.Count > 0)
		{
			builder.Append(string.Join(LocalizedStrings.Get(1678794216), value.Errors));
		}
		else
		{
			builder.AppendFormat(LocalizedStrings.Get(1678794227), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794425), LocalizedStrings.Get(1678794201)));
		}
		errorsLabel.Markup = builder.ToString();
		builder = new System.Text.StringBuilder();
		if (value.Warnings.Count > 0)
		{
			builder.Append(string.Join(LocalizedStrings.Get(1678794216), value.Warnings));
		}
		else
		{
			builder.AppendFormat(LocalizedStrings.Get(1678794227), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794425), LocalizedStrings.Get(1678794201)));
		}
		warningsLabel.Markup = builder.ToString();
		builder = new System.Text.StringBuilder();
		if (value.Information.Count > 0)
		{
			builder.Append(string.Join(LocalizedStrings.Get(1678794216), value.Information));
		}
		else
		{
			builder.AppendFormat(LocalizedStrings.Get(1678794227), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794425), LocalizedStrings.Get(1678794201)));
		}
		informationsLabel.Markup = builder.ToString();
	}
}
