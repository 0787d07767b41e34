/*
 * Builds the confirmation dialog shown before moving selected tables to a customer. The wording
 * and buttons depend on whether an existing order is reported.
 */
using System;
using System.Text;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class ConfirmMessage : Message
{
	/// <summary>
	/// A null or empty operators string gives the plain question. Otherwise the text also names the
	/// operators that already hold an order for that customer.
	/// </summary>
	public ConfirmMessage(string title, string customerName, string operators) 
		: base(title, null, string.IsNullOrEmpty(operators) 
			? string.Format(Translator.GetString("Are you sure that you want to move selected table(s) to {0}?"), customerName)
			: string.Format(Translator.GetString("You already have order for {0} on {1}. Are you sure that you want to moe selected table to {0}?"), customerName, operators), StringDecoder.Decode(-56711419))
	{
		// No is offered only when operators is non-empty, so the plain case offers just Cancel,
		// Yes and Help.
		Buttons = String.IsNullOrEmpty(operators) ? MessageButtons.Cancel | MessageButtons.Yes | MessageButtons.Help : MessageButtons.Cancel | MessageButtons.No | MessageButtons.Yes | MessageButtons.Help;
	}

	public override string HelpFile => "html/t_transfer_customer_unpaid_orders.htm";

	protected override void InitializeForm()
	{
		base.InitializeForm();

		SetButtonImage(MessageButtons.Yes, FormHelper.LoadLocalImage("ts_icon_check_ok_small.png"));
		SetButtonImage(MessageButtons.No, FormHelper.LoadImage("icon_x_small.png"));
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		SetButtonText(MessageButtons.Yes, Translator.GetString("Yes"));
		SetButtonText(MessageButtons.No, Translator.GetString("No"));

	}
}
