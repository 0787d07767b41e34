using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Edits one payment processor on the settings panel; OK is taken only when the panel's settings
/// are valid for the processor's type.
/// </summary>
sealed class PaymentProcessorEditDialog : DialogBase
{
	readonly PaymentProcessor processor;
	Dialog dlgEditProcessor;
	PaymentProcessorPanel panel;

	public override Dialog DialogControl => dlgEditProcessor;

	public PaymentProcessorEditDialog (PaymentProcessor processor)
	{
		this.processor = processor;
		Initialize ();
	}

	protected override void InitializeForm ()
	{
		dlgEditProcessor = new Dialog { Title = Translator.GetString ("Payment processor"), BorderWidth = 6 };
		panel = new PaymentProcessorPanel (processor, true);
		panel.Show ();
		dlgEditProcessor.VBox.PackStart (panel, true, true, 0);
		dlgEditProcessor.AddButton (Stock.Cancel, ResponseType.Cancel);
		var btnOK = new Button (Stock.Ok) { Name = "btnOK" };
		btnOK.Clicked += btnOK_Clicked;
		btnOK.Show ();
		dlgEditProcessor.AddActionWidget (btnOK, ResponseType.None);
		base.InitializeForm ();
	}

	void btnOK_Clicked (object sender, EventArgs e)
	{
		if (panel.IsValid ())
			dlgEditProcessor.Respond (ResponseType.Ok);
	}

	/// <summary>The processor with the panel's settings, saved.</summary>
	public PaymentProcessor GetEditedProcessor ()
	{
		return panel.ReadProcessor ().CommitChanges ();
	}
}
