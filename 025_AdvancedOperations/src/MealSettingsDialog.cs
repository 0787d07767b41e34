/*
 * Edits the six meal items of a booking profile: breakfast, lunch and dinner, each for adults and
 * for children. The form setup shows each stored item id as a name in a text entry. Every entry
 * gets an autocomplete, a chooser button and a small hint that it may be left empty. All six
 * autocompletes share one item list, which is loaded on first use. On confirm, each non-empty
 * entry must match an existing item by name. The profile is written only after all six entries
 * pass.
 */
using System;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Business.Bookings;

internal sealed class MealSettingsDialog: DialogBase {
	[Glade.WidgetAttribute] private Gtk.Label lblBreakfastItem;
	[Glade.WidgetAttribute] private Gtk.Entry txtBreakfastItem;
	[Glade.WidgetAttribute] private Gtk.Button btnBreakfastItem;
	[Glade.WidgetAttribute] private Gtk.Alignment algBreakfastItem;
	[Glade.WidgetAttribute] private Gtk.Label lblBreakfastForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Entry txtBreakfastForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Button btnBreakfastForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Alignment algBreakfastForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Label lblLunchItem;
	[Glade.WidgetAttribute] private Gtk.Entry txtLunchItem;
	[Glade.WidgetAttribute] private Gtk.Button btnLunchItem;
	[Glade.WidgetAttribute] private Gtk.Alignment algLunchItem;
	[Glade.WidgetAttribute] private Gtk.Label lblLunchForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Entry txtLunchForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Button btnLunchForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Alignment algLunchForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Label lblDinnerItem;
	[Glade.WidgetAttribute] private Gtk.Entry txtDinnerItem;
	[Glade.WidgetAttribute] private Gtk.Button btnDinnerItem;
	[Glade.WidgetAttribute] private Gtk.Alignment algDinnerItem;
	[Glade.WidgetAttribute] private Gtk.Label lblDinnerForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Entry txtDinnerForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Button btnDinnerForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Alignment algDinnerForChildrenItem;
	[Glade.WidgetAttribute] private Gtk.Dialog dlgMealSettings;
	[Glade.WidgetAttribute] private Gtk.Button btnOK;
	[Glade.WidgetAttribute] private Gtk.Button btnCancel;
	/// <summary>
	/// The profile given to the constructor. It is read when the form is filled and written only
	/// when the dialog is confirmed.
	/// </summary>
	private readonly BookingProfile profile;
	private EntryAutoComplete<Item> autoCompBreakfastItem;
	private EntryAutoComplete<Item> autoCompBreakfastForChildrenItem;
	private EntryAutoComplete<Item> autoCompLunchItem;
	private EntryAutoComplete<Item> autoCompLunchForChildrenItem;
	private EntryAutoComplete<Item> autoCompDinnerItem;
	private EntryAutoComplete<Item> autoCompDinnerForChildrenItem;
	/// <summary>
	/// The item list shared by all six autocompletes. It stays null until the first autocomplete
	/// asks for it.
	/// </summary>
	private IManageableListModel<Item> items;

	/// <summary>
	/// The profile is stored before Initialize, because the form setup reads its item ids.
	/// </summary>
	public MealSettingsDialog(BookingProfile o)	{
		profile = o;
		
		Initialize();
	}

	public override Gtk.Dialog DialogControl {
		get {
			return dlgMealSettings;
		}
	}

	protected override void InitializeForm() {
		// Loading the dialog from the glade file fills the widget fields marked with the
		// attribute, so every later line in this method depends on this call.
		ComponentHelper.LoadLocalGlade(this, "ahz.glade", "dlgMealSettings");
		dlgMealSettings.Icon = FormHelper.LoadImage("settings.png").Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage("ok.png"));
		btnCancel.SetChildImage(FormHelper.LoadImage("cancel.png"));
		
		btnOK.Clicked += OnBtnApplyClicked;
		// Cancel only closes the dialog with a Cancel response and leaves the profile untouched.
		btnCancel.Clicked += (o, e) => dlgMealSettings.Respond(Gtk.ResponseType.Cancel);

		lblBreakfastItem.SetText(Translator.GetString("Breakfast"));
		// If no cached item has the stored id, the entry starts out empty.
		Item breakfast = Item.Cache.GetById(profile.BreakfastItemId);
		txtBreakfastItem.Text = breakfast?.Name ?? string.Empty;
		// The autocomplete takes its items from OnItemsModelRequested. The same pattern is
		// repeated for each of the other five meal entries.
		autoCompBreakfastItem = new EntryAutoComplete<Item>(StringResolver.ResolveString(-1290938453)) {
			Entry = txtBreakfastItem,
			OnModelRequested = OnItemsModelRequested
		};
		// Attaches the chooser button to the entry so that an item name can be picked from a list.
		ChooseFieldHelper.AttachHandlers(txtBreakfastItem, btnBreakfastItem, DataField.ItemName, null, null);
		// The small wrapped hint goes inside the alignment next to the entry. It is shown
		// explicitly before it is added.
		WrapLabel lbl = new WrapLabel {
			Markup = new Warehouse.Component.PangoStyle() {
				Size = Warehouse.Component.PangoStyle.TextSize.Small,
				Text = Translator.GetString("Leave empty if you don't want breakfast")
			}
		};
		lbl.Show();
		algBreakfastItem.Add(lbl);

		lblBreakfastForChildrenItem.SetText(Translator.GetString("Children Breakfast"));
		Item breakfastForChildren = Item.Cache.GetById(profile.BreakfastForChildrenItemId);
		txtBreakfastForChildrenItem.Text = breakfastForChildren?.Name ?? string.Empty;
		autoCompBreakfastForChildrenItem = new EntryAutoComplete<Item>(StringResolver.ResolveString(-1290938453)) {
			Entry = txtBreakfastForChildrenItem,
			OnModelRequested = OnItemsModelRequested
		};
		ChooseFieldHelper.AttachHandlers(txtBreakfastForChildrenItem, btnBreakfastForChildrenItem, DataField.ItemName, null, null);
		lbl = new WrapLabel {
			Markup = new Warehouse.Component.PangoStyle() {
				Size = Warehouse.Component.PangoStyle.TextSize.Small,
				Text = Translator.GetString("Leave empty if you don't want breakfast for children")
			}
		};
		lbl.Show();
		algBreakfastForChildrenItem.Add(lbl);

		lblLunchItem.SetText(Translator.GetString("Lunch"));
		Item lunch = Item.Cache.GetById(profile.LunchItemId);
		txtLunchItem.Text = lunch?.Name ?? string.Empty;
		autoCompLunchItem = new EntryAutoComplete<Item>(StringResolver.ResolveString(-1290938453)) {
			Entry = txtLunchItem,
			OnModelRequested = OnItemsModelRequested
		};
		ChooseFieldHelper.AttachHandlers(txtLunchItem, btnLunchItem, DataField.ItemName, null, null);
		lbl = new WrapLabel {
			Markup = new Warehouse.Component.PangoStyle() {
				Size = Warehouse.Component.PangoStyle.TextSize.Small,
				Text = Translator.GetString("Leave empty if you don't want lunch")
			}
		};
		lbl.Show();
		algLunchItem.Add(lbl);

		lblLunchForChildrenItem.SetText(Translator.GetString("Children Lunch"));
		Item lunchForChildren = Item.Cache.GetById(profile.LunchForChildrenItemId);
		txtLunchForChildrenItem.Text = lunchForChildren?.Name ?? string.Empty;
		autoCompLunchForChildrenItem = new EntryAutoComplete<Item>(StringResolver.ResolveString(-1290938453)) {
			Entry = txtLunchForChildrenItem,
			OnModelRequested = OnItemsModelRequested
		};
		ChooseFieldHelper.AttachHandlers(txtLunchForChildrenItem, btnLunchForChildrenItem, DataField.ItemName, null, null);
		lbl = new WrapLabel {
			Markup = new Warehouse.Component.PangoStyle() {
				Size = Warehouse.Component.PangoStyle.TextSize.Small,
				Text = Translator.GetString("Leave empty if you don't want lunch for children")
			}
		};
		lbl.Show();
		algLunchForChildrenItem.Add(lbl);
		
		lblDinnerItem.SetText(Translator.GetString("Dinner"));
		Item dinner = Item.Cache.GetById(profile.DinnerItemId);
		txtDinnerItem.Text = dinner?.Name ?? string.Empty;
		autoCompDinnerItem = new EntryAutoComplete<Item>(StringResolver.ResolveString(-1290938453)) {
			Entry = txtDinnerItem,
			OnModelRequested = OnItemsModelRequested
		};
		ChooseFieldHelper.AttachHandlers(txtDinnerItem, btnDinnerItem, DataField.ItemName, null, null);
		lbl = new WrapLabel {
			Markup = new Warehouse.Component.PangoStyle() {
				Size = Warehouse.Component.PangoStyle.TextSize.Small,
				Text = Translator.GetString("Leave empty if you don't want dinner")
			}
		};
		lbl.Show();
		algDinnerItem.Add(lbl);

		lblDinnerForChildrenItem.SetText(Translator.GetString("Children Dinner"));
		Item dinnerForChildren = Item.Cache.GetById(profile.DinnerForChildrenItemId);
		txtDinnerForChildrenItem.Text = dinnerForChildren?.Name ?? string.Empty;
		autoCompDinnerForChildrenItem = new EntryAutoComplete<Item>(StringResolver.ResolveString(-1290938453)) {
			Entry = txtDinnerForChildrenItem,
			OnModelRequested = OnItemsModelRequested
		};
		ChooseFieldHelper.AttachHandlers(txtDinnerForChildrenItem, btnDinnerForChildrenItem, DataField.ItemName, null, null);
		lbl = new WrapLabel {
			Markup = new Warehouse.Component.PangoStyle() {
				Size = Warehouse.Component.PangoStyle.TextSize.Small,
				Text = Translator.GetString("Leave empty if you don't want dinner for children")
			}
		};
		lbl.Show();
		algDinnerForChildrenItem.Add(lbl);

		// The base setup runs only after all widgets are in place, and the translated strings are
		// applied after that.
		base.InitializeForm();
		
		InitializeFormStrings();
	}
	
	/// <summary>
	/// Sets the window title and the texts of the two buttons on top of the base strings.
	/// </summary>
	protected override void InitializeFormStrings() {
		base.InitializeFormStrings();
		
		dlgMealSettings.Title = Translator.GetString("Meal bookings");
		btnOK.SetChildLabelText(Translator.GetString("Confirm"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}

	/// <summary>
	/// Loads the list once and then returns the same instance to every autocomplete.
	/// </summary>
	private IManageableListModel<Item> OnItemsModelRequested() {
		return items ?? (items = Item.GetForAutoComplete(false)); 
	}

	/// <summary>
	/// The checks run in a fixed order: breakfast, children's breakfast, lunch, children's lunch,
	/// dinner, children's dinner. The first entry that fails shows an error, takes the focus and
	/// stops the method. Nothing is written to the profile in that case, and the dialog stays open.
	/// </summary>
	private void OnBtnApplyClicked(object sender, EventArgs e) {
		Item item = null;
		// An entry that is empty or holds only whitespace counts as no item and is not looked up.
		if(!string.IsNullOrWhiteSpace(txtBreakfastItem.Text)) {
			// The lookup uses the name with surrounding whitespace trimmed, so " Soup " matches an
			// item named "Soup".
			item = Item.Cache.GetByName(txtBreakfastItem.Text.Trim());
			if(item == null) {
				MessageError.ShowDialog(Translator.GetString("The entered breakfast item doesn't exist!"), ErrorSeverity.Normal);
				txtBreakfastItem.GrabFocus();
				return;
			}
		}

		Item breakfastForChildren = null;
		if(!string.IsNullOrWhiteSpace(txtBreakfastForChildrenItem.Text)) {
			breakfastForChildren = Item.Cache.GetByName(txtBreakfastForChildrenItem.Text.Trim());
			if(breakfastForChildren == null) {
				MessageError.ShowDialog(Translator.GetString("The entered children's breakfast item doesn't exist!"), ErrorSeverity.Normal);
				txtBreakfastForChildrenItem.GrabFocus();
				return;
			}
		}

		Item lunch = null;
		if(!string.IsNullOrWhiteSpace(txtLunchItem.Text)) {
			lunch = Item.Cache.GetByName(txtLunchItem.Text.Trim());
			if(lunch == null) {
				MessageError.ShowDialog(Translator.GetString("The entered lunch item doesn't exist!"), ErrorSeverity.Normal);
				txtLunchItem.GrabFocus();
				return;
			}
		}

		Item lunchForChildren = null;
		if(!string.IsNullOrWhiteSpace(txtLunchForChildrenItem.Text)) {
			lunchForChildren = Item.Cache.GetByName(txtLunchForChildrenItem.Text.Trim());
			if(lunchForChildren == null) {
				MessageError.ShowDialog(Translator.GetString("The entered children's lunch item doesn't exist!"), ErrorSeverity.Normal);
				txtLunchForChildrenItem.GrabFocus();
				return;
			}
		}

		Item dinner = null;
		if(!string.IsNullOrWhiteSpace(txtDinnerItem.Text)) {
			dinner = Item.Cache.GetByName(txtDinnerItem.Text.Trim());
			if(dinner == null) {
				MessageError.ShowDialog(Translator.GetString("The entered dinner item doesn't exist!"), ErrorSeverity.Normal);
				txtDinnerItem.GrabFocus();
				return;
			}
		}

		Item dinnerForChildren = null;
		if(!string.IsNullOrWhiteSpace(txtDinnerForChildrenItem.Text)) {
			dinnerForChildren = Item.Cache.GetByName(txtDinnerForChildrenItem.Text.Trim());
			if(dinnerForChildren == null) {
				MessageError.ShowDialog(Translator.GetString("The entered children's dinner item doesn't exist!"), ErrorSeverity.Normal);
				txtDinnerForChildrenItem.GrabFocus();
				return;
			}
		}

		// Any meal left empty is stored as id 0. For example, an empty lunch entry sets
		// LunchItemId to 0.
		profile.BreakfastItemId = item?.Id ?? 0;
		profile.BreakfastForChildrenItemId = breakfastForChildren?.Id ?? 0;
		profile.LunchItemId = lunch?.Id ?? 0;
		profile.LunchForChildrenItemId = lunchForChildren?.Id ?? 0;
		profile.DinnerItemId = dinner?.Id ?? 0;
		profile.DinnerForChildrenItemId = dinnerForChildren?.Id ?? 0;

		// The Ok response is sent only after all six ids have been written.
		dlgMealSettings.Respond(Gtk.ResponseType.Ok);
	}
}
