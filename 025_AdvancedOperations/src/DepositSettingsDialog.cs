/*
 * Edits the two deposit-related item settings of a BookingProfile: the default deposit item and
 * the deposit discount item. InitializeForm shows the current items by looking up the profile's
 * IDs in the item cache and attaches an autocompleter and a chooser button to each entry. Both
 * autocompleters share one lazily loaded item list. Ok resolves the typed names back to items and
 * checks their types and their VAT groups. It writes the IDs into the profile, which the caller
 * owns and which is changed in place, only when every check passes. A failed check shows an error,
 * focuses the offending entry and leaves the dialog open with the profile unchanged.
 */
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Glade;
using System;
using System.Text;

using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business.Entities;

sealed class DepositSettingsDialog :DialogBase
{
	#pragma warning disable 649
	[Widget] Label lblDefaultDepositItem;
	[Widget] Entry txtDefaultDepositItem;
	[Widget] Button btnDefaultDepositItem;
	[Widget] Alignment algDefaultDepositItem;

	[Widget] Label lblDepositDiscountItem;
	[Widget] Entry txtDepositDiscountItem;
	[Widget] Button btnDepositDiscountItem;
	[Widget] Alignment algDepositDiscountItem;		
	
	[Widget] Dialog dlgDepositSettings;   
	[Widget] Button btnOK;   
	[Widget] Button btnCancel;   
	#pragma warning restore 649
	
	/// <summary>
	/// The profile passed in by the caller; Ok writes its result straight into this object.
	/// </summary>
	readonly BookingProfile profile;

	EntryAutoComplete<Item> defaultDepositItemAutoCompleter;
	EntryAutoComplete<Item> discountDepositItemAutoCompleter;
	/// <summary>
	/// Created on first request and then reused by both autocompleters, so the item list is fetched
	/// at most once per dialog.
	/// </summary>
	IManageableListModel<Item> autoCompleteModel;

	public DepositSettingsDialog(BookingProfile bookingProfile)
	{
		profile = bookingProfile;

		this.Initialize();
	}
	
	public override Dialog DialogControl
	{
		get { return dlgDepositSettings; }
	}

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade (this, "DefaultItemSettings.glade", "dlgDepositSettings");
		dlgDepositSettings.Icon = FormHelper.LoadImage ("Warehouse.Images.je9z.png").Pixbuf;

		btnOK.SetChildImage (FormHelper.LoadImage ("Warehouse.Images.jahh.png"));
		btnCancel.SetChildImage (FormHelper.LoadImage ("Warehouse.Images.jahy.png"));

		btnOK.Clicked += Ok;
		btnCancel.Clicked += (o, p) => dlgDepositSettings.Respond(ResponseType.DeleteEvent);

		// Default deposit item

		lblDefaultDepositItem.SetText(Translator.GetString("Default deposit item:"));

		// An ID that is not in the cache, such as 0 for no item set, leaves the entry empty.
		var defaultDepositItem = Item.Cache.GetById(profile.DefaultDepositItemId);
		txtDefaultDepositItem.Text = defaultDepositItem?.Name ?? string.Empty;
		defaultDepositItemAutoCompleter = new EntryAutoComplete<Item>("itemAutoCompleter")
		{
			Entry = txtDefaultDepositItem,
			OnModelRequested = GetOrLoadAutoCompleteModel,
		};

		ChooseFieldHelper.AttachHandlers(txtDefaultDepositItem, btnDefaultDepositItem, DataField.Item);

		var information1 = new WrapLabel
		{
			Markup =
				new PangoStyle
				{
					Size = PangoStyle.TextSize.Small,
					Text = Translator.GetString("Item to use for deposit payment. Must be non-inventory type and non-discount.")
				}
		};
		information1.Show();
		algDefaultDepositItem.Add(information1);

		// Discount deposit item
		lblDepositDiscountItem.SetText(Translator.GetString("Deposit discount item:"));

		var depositDiscountItem = Item.Cache.GetById(profile.DepositDiscountItemId);
		txtDepositDiscountItem.Text = depositDiscountItem?.Name ?? string.Empty;
		discountDepositItemAutoCompleter = new EntryAutoComplete<Item>("itemAutoCompleter")
		{
			Entry = txtDepositDiscountItem,
			OnModelRequested = GetOrLoadAutoCompleteModel,
		};

		ChooseFieldHelper.AttachHandlers(txtDepositDiscountItem, btnDepositDiscountItem, DataField.Item);

		var information2 = new WrapLabel
		{
			Markup =
				new PangoStyle
				{
					Size = PangoStyle.TextSize.Small,
					Text = Translator.GetString("Discount item to use if order total is to be overridden. Must an item with enabled discount type.")
				}
		};
		information2.Show();
		algDepositDiscountItem.Add(information2);

		base.InitializeForm();
		InitializeFormStrings();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgDepositSettings.Title = Translator.GetString("Deposit configuration");
		btnOK.SetChildLabelText(Translator.GetString("Ok"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}	
	
	/// <summary>
	/// Whichever entry asks first triggers Item.GetForAutoComplete(false); the other entry then
	/// gets the same cached model.
	/// </summary>
	IManageableListModel<Item> GetOrLoadAutoCompleteModel()
	{
		var model = autoCompleteModel;
		if (model != null)
			return model;

		model = Item.GetForAutoComplete(false);
		autoCompleteModel = model;
		return model;
	}

	void Ok(object o, EventArgs args)
	{
		Item defaultDepositItem = null;
		// Empty or whitespace-only text means no item is chosen, and the ID saved below becomes 0.
		if (!string.IsNullOrWhiteSpace(txtDefaultDepositItem.Text))
		{
			// Lookup is by exact name after trimming, so text that only partially matches an item
			// fails the existence check.
			defaultDepositItem = Item.Cache.GetByName(txtDefaultDepositItem.Text.Trim());

			if (defaultDepositItem == null)
			{
				MessageError.ShowDialog(Translator.GetString("Entered default deposit item does not exists."));
				txtDefaultDepositItem.GrabFocus();
				return;
			}

			// A deposit item must be non-inventory and must not be a discount item; failing either
			// rule rejects it.
			if (!defaultDepositItem.IsNonInventory || defaultDepositItem.IsDiscount)
			{
				MessageError.ShowDialog(Translator.GetString("Entered default deposit item does have required type!"));
				txtDefaultDepositItem.GrabFocus();
				return;
			}
		}

		Item depositDiscountItem = null;
		if (!string.IsNullOrWhiteSpace(txtDepositDiscountItem.Text))
		{
			depositDiscountItem = Item.Cache.GetByName(txtDepositDiscountItem.Text.Trim());

			if (depositDiscountItem == null)
			{
				MessageError.ShowDialog(Translator.GetString("Entered deposit discount item does not exists."));
				txtDepositDiscountItem.GrabFocus();
				return;
			}

			if (!depositDiscountItem.IsDiscount)
			{
				MessageError.ShowDialog(Translator.GetString("Entered deposit discount item is not of discount type!"));
				txtDepositDiscountItem.GrabFocus();
				return;
			}
		}

		// The VAT group rule applies only when both items are set. For example, a deposit item in
		// VAT group 1 with a discount item in group 2 is rejected, and focus moves to the discount
		// entry.
		if (defaultDepositItem != null && depositDiscountItem != null &&
		    defaultDepositItem.VatGroupId != depositDiscountItem.VatGroupId)
		{
			MessageError.ShowDialog(Translator.GetString("Items must be of same VAT group."));
			txtDepositDiscountItem.GrabFocus();
			return;
		}

		// This is reached only after all checks pass, so the profile is never left half-updated.
		profile.DefaultDepositItemId = defaultDepositItem?.Id ?? 0;
		profile.DepositDiscountItemId = depositDiscountItem?.Id ?? 0;
		dlgDepositSettings.Respond(ResponseType.Ok);
	}
}
