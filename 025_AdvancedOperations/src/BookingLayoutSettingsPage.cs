/*
 * Provides the booking layout page of the settings dialog: it loads its widgets from a Glade
 * layout, fills them from the BookingConfiguration found in the ConfigurationHolder, and writes
 * them back when saved. The layout style combo lists the stored plan profiles plus one extra entry
 * at the end; choosing that entry asks for a name and creates a new profile, while the remove
 * button deletes the selected profile after a confirmation. Reloading the combo raises Changed
 * events, so the updatingLayoutStyles flag makes the handler ignore changes made by the page
 * itself.
 */
using System;
using Mono.Addins;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Data;
using Glade;

/// <summary>
/// Mono.Addins registers the page at this extension path, which is how the settings dialog finds it
/// without a direct reference.
/// </summary>
[Extension("/Warehouse/Presentation/Settings")]
internal sealed class BookingLayoutSettingsPage : SettingsPage {
	[ WidgetAttribute ]private Table tblBookingsSetupRoot;
	[ WidgetAttribute ]private Alignment algLayoutStyle;
	[ WidgetAttribute ]private Label lblLayoutStyle;
	[ WidgetAttribute ]private ComboBox cboLayoutStyle;
	[ WidgetAttribute ]private Button btnRemoveLayoutStyle;
	[ WidgetAttribute ]private Alignment algLocationMoveSnap;
	[ WidgetAttribute ]private Label lblLocationMoveSnap;
	[ WidgetAttribute ]private ComboBox cboLocationMoveSnap;
	[ WidgetAttribute ]private Alignment algLocationRefresh;
	[ WidgetAttribute ]private Label lblLocationRefresh;
	[ WidgetAttribute ]private ComboBox cboLocationRefresh;
	[ WidgetAttribute ]private CheckButton chkCombineDetailsWhenPrintingConfirmation;
	[ WidgetAttribute ]private CheckButton chkCombineDetailsWhenPrintingBill;
	/// <summary>
	/// True while the combo is being reloaded or the Changed handler is running, so Changed events
	/// raised by those updates are ignored.
	/// </summary>
	bool updatingLayoutStyles;
	/// <summary>
	/// The style that LoadLayoutStyles last selected, used to restore the combo when creating a new
	/// profile is cancelled.
	/// </summary>
	string selectedLayoutStyle;
	
	public BookingLayoutSettingsPage():base () {
		// Fills the WidgetAttribute fields from the Glade layout, so it must run before any of
		// those fields is used.
		ComponentHelper.LoadLocalGlade (this, StringResolver.ResolveString(-1290936284), StringResolver.ResolveString(-1290936213));
		base.Add (tblBookingsSetupRoot);
		cboLayoutStyle.Changed += new global::System.EventHandler (cboLayoutStyle_Changed);
		// After the profile is deleted, the list is reloaded with an empty selection, which also
		// disables this button again.
		btnRemoveLayoutStyle.Clicked += delegate(object sender, global::System.EventArgs args) {
			if (global::Warehouse.Presentation.Dialogs.Message.ShowDialog (Translator.GetString (StringResolver.ResolveString(-1290932696), null), null, Translator.GetString (StringResolver.ResolveString(-1290932684), null), StringResolver.ResolveString(-1290936915), global::Warehouse.Business.MessageButtons.YesNo) != ResponseType.Yes)
				return ;
			BookingPlanEntity.DeleteProfile ((string) cboLayoutStyle.GetSelectedValue ());
			LoadLayoutStyles (string.Empty);
		}
;
	}
	
	public override string PageTitle { get {
			return Translator.GetString (StringResolver.ResolveString(-1290936242), null);
		}
}
	
	public override int Priority { get {
			return 30;
		}
}
	
	/// <summary>
	/// The location labels put profile.LocationPluralName into a translated template and then
	/// capitalise the first letter. The same text is indexed against the enclosing alignment, so a
	/// search match points at the whole row.
	/// </summary>
	public override void InitializeStrings (global::Warehouse.Presentation.Dialogs.Settings settings) {
		BookingProfile profile;
		profile = BookingProfile.GetCurrent ();
		lblLayoutStyle.SetText (Translator.GetString (StringResolver.ResolveString(-1290936227), null));
		btnRemoveLayoutStyle.SetChildLabelText (Translator.GetString (StringResolver.ResolveString(-1290938816), null), false);
		settings.AddToSearchIndex (algLayoutStyle, Translator.GetString (StringResolver.ResolveString(-1290936227), null));
		lblLocationMoveSnap.SetText (global::Warehouse.Data.Str.ToFirstUpper (string.Format (Translator.GetString (StringResolver.ResolveString(-1290935895), StringResolver.ResolveString(-1290941646)), profile.LocationPluralName)));
		settings.AddToSearchIndex (algLocationMoveSnap, global::Warehouse.Data.Str.ToFirstUpper (string.Format (Translator.GetString (StringResolver.ResolveString(-1290935895), StringResolver.ResolveString(-1290941646)), profile.LocationPluralName)));
		lblLocationRefresh.SetText (global::Warehouse.Data.Str.ToFirstUpper (string.Format (Translator.GetString (StringResolver.ResolveString(-1290935886), StringResolver.ResolveString(-1290941646)), profile.LocationPluralName)));
		settings.AddToSearchIndex (algLocationRefresh, global::Warehouse.Data.Str.ToFirstUpper (string.Format (Translator.GetString (StringResolver.ResolveString(-1290935886), StringResolver.ResolveString(-1290941646)), profile.LocationPluralName)));
		settings.AddToSearchIndexAndSetLabel (chkCombineDetailsWhenPrintingConfirmation, Translator.GetString (StringResolver.ResolveString(-1290935919), null));
		settings.AddToSearchIndexAndSetLabel (chkCombineDetailsWhenPrintingBill, Translator.GetString (StringResolver.ResolveString(-1290935848), null));
	}
	
	/// <summary>
	/// Reacts to the user's choice: the appended entry starts creating a profile, and any other
	/// choice simply reloads the list with that style selected.
	/// </summary>
	void cboLayoutStyle_Changed (object sender, global::System.EventArgs args) {
		if (updatingLayoutStyles)
			return ;
		try {
			updatingLayoutStyles = true;
			string layoutStyle;
			layoutStyle = (string) cboLayoutStyle.GetSelectedValue ();
			// Real profiles are shown under their own names, so a profile named like the appended
			// key has equal text and value. The text check keeps such a profile from starting the
			// creation flow.
			if (layoutStyle == StringResolver.ResolveString(-1290936049) && cboLayoutStyle.GetSelectedText () != StringResolver.ResolveString(-1290936049)) {
				MessageEntry entryDialog;
				entryDialog = new MessageEntry (Translator.GetString (StringResolver.ResolveString(-1290936057), null), null, Translator.GetString (StringResolver.ResolveString(-1290935956), null), null);
				try {
					// A cancelled dialog or a blank name puts back the previous selection. The
					// return still runs both finally blocks, so the dialog is disposed and the
					// flag is cleared.
					if (entryDialog.Run () != ResponseType.Ok || string.IsNullOrWhiteSpace (entryDialog.Text)) {
						cboLayoutStyle.SetSelection (selectedLayoutStyle);
						return ;
					} else {
						// The new profile is created first, so the reload below can list it and
						// select it by name.
						BookingPlanEntity.CreateProfile (entryDialog.Text);
						layoutStyle = entryDialog.Text;
					}
				}
				finally {
					if (entryDialog != null)
						entryDialog.Dispose ();
				}
			}
			LoadLayoutStyles (layoutStyle);
		}
		finally {
			updatingLayoutStyles = false;
		}
	}
	
	/// <summary>
	/// Rebuilds the combo as value/label pairs, one per stored profile, with blank names shown
	/// under a translated label and the creation entry added last.
	/// </summary>
	void LoadLayoutStyles (string selected) {
		global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>> styles;
		styles = new global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>> (global::System.Linq.Enumerable.Select (BookingPlanEntity.GetAllProfiles (), (string profile) => new global::System.Collections.Generic.KeyValuePair<string, string> (profile, string.IsNullOrWhiteSpace (profile) ? Translator.GetString (StringResolver.ResolveString(-1290935448), null) : profile)));
		styles.Add (new global::System.Collections.Generic.KeyValuePair<string, string> (StringResolver.ResolveString(-1290936049), Translator.GetString (StringResolver.ResolveString(-1290932600), null)));
		bool wasUpdating;
		// The flag is saved and restored rather than cleared, because the Changed handler calls
		// this while the flag is already set.
		wasUpdating = updatingLayoutStyles;
		updatingLayoutStyles = true;
		cboLayoutStyle.Load (styles, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), selected);
		updatingLayoutStyles = wasUpdating;
		selectedLayoutStyle = selected;
		// Removal is allowed only for a non-blank selection, so a blank-named profile cannot be
		// deleted from here.
		btnRemoveLayoutStyle.Sensitive = !string.IsNullOrWhiteSpace (selected);
	}
	
	public override void LoadSettings (ConfigurationHolder config, Workstation workstation) {
		BookingConfiguration bookingConfig;
		bookingConfig = BookingConfiguration.GetAddinForConfig (config);
		LoadLayoutStyles (bookingConfig.BookingPlanLayoutProfile);
		// Fixed snap choices of 1 to 30, with the stored LocationsMovementSnap preselected.
		cboLocationMoveSnap.Load (new global::System.Collections.Generic.Dictionary<int, string> {{ 1, StringResolver.ResolveString(-1290932583) }, {
 5, StringResolver.ResolveString(-1290932591) }, {
 10, StringResolver.ResolveString(-1290932503) }, {
 15, StringResolver.ResolveString(-1290932510) }, {
 20, StringResolver.ResolveString(-1290932485) }, {
 25, StringResolver.ResolveString(-1290932532) }, {
 30, StringResolver.ResolveString(-1290932539) }}, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), bookingConfig.LocationsMovementSnap);
		// Each refresh label formats its number into one translated template; for example the key
		// 15 gets the template with 15 in place of its placeholder.
		cboLocationRefresh.Load (new global::System.Collections.Generic.Dictionary<int, string> {{ 2, string.Format (Translator.GetString (StringResolver.ResolveString(-1290932514), null), 2) }, {
 5, string.Format (Translator.GetString (StringResolver.ResolveString(-1290932514), null), 5) }, {
 10, string.Format (Translator.GetString (StringResolver.ResolveString(-1290932514), null), 10) }, {
 15, string.Format (Translator.GetString (StringResolver.ResolveString(-1290932514), null), 15) }, {
 20, string.Format (Translator.GetString (StringResolver.ResolveString(-1290932514), null), 20) }, {
 30, string.Format (Translator.GetString (StringResolver.ResolveString(-1290932514), null), 30) }}, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), bookingConfig.LocationsStatusRefresh);
		chkCombineDetailsWhenPrintingConfirmation.Active = bookingConfig.CombineDetailsWhenPrintingConfirmation;
		chkCombineDetailsWhenPrintingBill.Active = bookingConfig.CombineDetailsWhenPrintingBill;
	}
	
	/// <summary>
	/// Copies each control back into the configuration; the int casts rely on both combos holding a
	/// selection.
	/// </summary>
	public override bool SaveSettings (ConfigurationHolder config) {
		BookingConfiguration bookingConfig;
		bookingConfig = BookingConfiguration.GetAddinForConfig (config);
		bookingConfig.BookingPlanLayoutProfile = (string) cboLayoutStyle.GetSelectedValue ();
		bookingConfig.LocationsMovementSnap = (int)cboLocationMoveSnap.GetSelectedValue ();
		bookingConfig.LocationsStatusRefresh = (int)cboLocationRefresh.GetSelectedValue ();
		bookingConfig.CombineDetailsWhenPrintingConfirmation = chkCombineDetailsWhenPrintingConfirmation.Active;
		bookingConfig.CombineDetailsWhenPrintingBill = chkCombineDetailsWhenPrintingBill.Active;
		// Pushes the chosen profile into the shared BookingPlanEntity.StaticEntity, so it takes
		// effect without a reload. The method always reports success.
		BookingPlanEntity.StaticEntity.DatabaseProfile = bookingConfig.BookingPlanLayoutProfile;
		return true;
	}
}
