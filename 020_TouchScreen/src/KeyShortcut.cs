/*
 * Registers a touch-keys shortcut for the pos area and provides a touchscreen settings dialog for
 * kitchen display layout profiles. The dialog loads its widgets from a glade resource and puts the
 * current font size and list width into two sliders. It builds one notebook tab per saved
 * OrderDisplaySettings, followed by a trailing placeholder tab that creates a new profile when
 * selected. Slider moves write straight into KitchenDisplayConfig.Addin so changes show live, and
 * OnClosing writes the remembered values back. Accepting saves the profile tabs, stores the
 * selected tab's profile id and saves the application configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class KeyShortcut : ICustomKeyShortcut
{
	#region Public Properties

	public string Parent
	{ get { return "pos"; } }

	/// <summary>
	/// With Parent fixed to "pos", this yields /Warehouse/KeyShortcuts/pos/TouchKeyboard.
	/// </summary>
	public string Path
	{ get { return string.Format("/Warehouse/KeyShortcuts/{0}/TouchKeyboard", Parent); } }

	public string Type
	{ get { return StringDecoder.Decode(-56739615); } }

	public string Label
	{ get { return Translator.GetString("Touch keys"); } }

	public Gdk.Key DefaultKey
	{ get { return Gdk.Key.F4; } }

	/// <summary>
	/// Combined with DefaultKey, the default is Mod1+F4 on Unix and plain F4 on other platforms.
	/// </summary>
	public Gdk.ModifierType DefaultModifier
	{ get { return PlatformHelper.Platform == PlatformTypes.Unix ? Gdk.ModifierType.Mod1Mask : Gdk.ModifierType.None; } }

	public int Ordinal
	{ get { return 5; } }

	#endregion
}

internal sealed class SettingsDialog:DialogBase
{
	#region Private Fields

	/// <summary>
	/// Slider values as of opening the dialog; OnClosing writes them back, so they act as the undo
	/// values unless OnClickOK replaces them with the accepted ones.
	/// </summary>
	private int _fontSize;
	private int _orderWidth;
	#pragma warning disable 649,169

	[Widget] private Dialog dlgSettings;
	[Widget] private Button btnOK;
	[Widget] private Button btnCancel;
	#region Profiles
	[Widget] private Label lblProfiles;
	[Widget] private Notebook nbMain;

	#endregion

	[Widget] private Label lblOrderWidth;
	[Widget] private HScale hscOrderWidth;
	[Widget] private Label lblFontSize;
	[Widget] private HScale hscFontSize;

	#pragma warning restore 649,169
	#endregion

	#region Constructors

	public SettingsDialog()
	{ Initialize(); }

	#endregion

	#region Protected Properties

	public override Dialog DialogControl
	{ get { return dlgSettings; } }

	protected override SizeI? DefaultDialogSize
	{ get { return new SizeI(700, 650); } }

	#endregion

	#region Private Methods

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "Warehouse.TouchScreen.TouchPreferences.glade", "TouchPreferences");

		dlgSettings.Icon = FormHelper.LoadImage("icons.settings.gif").Pixbuf;
		ComponentHelper.DisableTouchFriendly(dlgSettings);
		btnOK.SetChildImage(FormHelper.LoadImage("icons.apply_small.png"), null);
		btnCancel.SetChildImage(FormHelper.LoadImage("icons.cancel.gif"), null);

		base.InitializeForm();

		_fontSize = KitchenDisplayConfig.Addin.FontSize;
		_orderWidth = KitchenDisplayConfig.Addin.OrderWidth;

		hscFontSize.Value = _fontSize;
		hscOrderWidth.Value = _orderWidth;

		// Event handlers.
		hscOrderWidth.ValueChanged += OnOrderWidthChanged;
		hscFontSize.ValueChanged += OnFontSizeChanged;
		btnOK.Clicked += OnClickOK;
		btnCancel.Clicked += OnClickCancel;

		InitializeFormStrings();

		CreateTabs();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgSettings.Title = Translator.GetString("Touchscreen Settings");
		lblOrderWidth.SetText(Translator.GetString("List width:"));
		lblFontSize.SetText(Translator.GetString("Font size:"));
		lblProfiles.SetText(Translator.GetString("Essential Layouts:"));

		btnOK.SetChildLabelText(Translator.GetString("Accept"), false);
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"), false);
	}

	/// <summary>
	/// Real profile tabs in page order. The trailing placeholder tab is not in this list, so its
	/// page index equals _profileTabs.Count.
	/// </summary>
	private readonly List<KitchenProfilePage> _profileTabs = new List<KitchenProfilePage>();
	private void CreateTabs()
	{
		List<OrderDisplaySettings> profiles = OrderDisplaySettings.GetAllSettings()
			.OrderBy(cur => cur.Name).ToList();

		// With no stored profiles, one unsaved "New layout" profile is offered so the notebook
		// never starts without a profile tab.
		if (profiles.Count == 0)
			profiles.Add(new OrderDisplaySettings { Name = Translator.GetString("New layout") });

		KitchenProfilePage tab;
		bool selected = false;
		foreach (OrderDisplaySettings profile in profiles)
		{
			tab = new KitchenProfilePage(profile);
			tab.SubscribeRemoveRequested(OnTabChanged);

			tab.SetPageIndex(nbMain.AppendPage(tab, tab.GetPreviewWidget()));
			tab.Show();

			_profileTabs.Add(tab);

			// The tab whose profile id matches the stored layout id becomes the current page and
			// shows its hint; if none matches, page 0 is selected below.
			if (tab.GetProfile().Id == KitchenDisplayConfig.Addin.LayoutProfileId)
			{
				nbMain.Page = tab.GetPageIndex();
				tab.SetHintVisible(true);
				selected = true;
			}
		}

		if (!selected)
			nbMain.Page = 0;

		// Add an empty tab with a help message.
		Label addProfileHelp = new Label { Ypad = 5, Markup = new PangoStyle {
			Text = Translator.GetString("To add a new profile click in the tab to left."), 
			Size = PangoStyle.TextSize.Small, 
			Italic = true }
		};
		addProfileHelp.Show();

		// Placeholder page: it has no remove subscription and is kept out of _profileTabs.
		// Selecting it is handled in OnSwitchingPage.
		tab = new KitchenProfilePage(new OrderDisplaySettings());

		tab.Show();
		nbMain.AppendPage(tab, addProfileHelp);

		// Subscribed only after the tabs are built, so the appends and page selection above do not
		// trigger the add-profile logic.
		nbMain.SwitchPage += OnSwitchingPage;
	}

	#endregion

	#region Events Override

	/// <summary>
	/// Set while this code changes or removes pages itself, so the resulting SwitchPage events are
	/// ignored instead of adding another profile.
	/// </summary>
	private bool isClickingTab;

	private void OnSwitchingPage(object sender, SwitchPageArgs e)
	{
		if (isClickingTab)
			return;

		// Selecting the last page, the placeholder, adds a new blank profile tab.
		if (e.PageNum == nbMain.NPages - 1)
		{
			try
			{
				isClickingTab = true;

				KitchenProfilePage tabProfile = new KitchenProfilePage(new OrderDisplaySettings());
				tabProfile.SubscribeRemoveRequested(OnTabChanged);

				// Inserted at index _profileTabs.Count, just before the placeholder. For example,
				// with three profiles the placeholder is page 3; the new tab takes page 3 and the
				// placeholder moves to 4.
				tabProfile.SetPageIndex(nbMain.InsertPage(tabProfile, tabProfile.GetPreviewWidget(), _profileTabs.Count));
				tabProfile.Show();

				_profileTabs.Add(tabProfile);
				nbMain.Page = tabProfile.GetPageIndex();
			}
			finally
			{ isClickingTab = false; }
		}

		// Only the tab at the newly selected page index shows its hint.
		int i = 0;
		KitchenProfilePage tabDeselect;
		while (i < _profileTabs.Count)
		{
			tabDeselect = _profileTabs[i];
			tabDeselect.SetHintVisible(e.PageNum == i);

			i++;
		}
	}

	private void OnTabChanged(object sender, EventArgs args)
	{
		KitchenProfilePage tab = (KitchenProfilePage)sender;
		long profileId = tab.GetProfile().Id;
		// Only stored profiles (Id > 0) ask for confirmation; an unsaved tab is removed without
		// asking.
		if(profileId > 0 
			&& Message.ShowDialog(Translator.GetString("Are you sure you want to delete this profile?"), "icons.settings.gif", Translator.GetString("Remove profile"), StringDecoder.Decode(-56711419), MessageButtons.YesOrNo) != ResponseType.Yes)
			return;

		// Adds a blank tab before removing the last one, so at least one profile tab remains.
		if (_profileTabs.Count == 1)
		{
			KitchenProfilePage tabProfile = new KitchenProfilePage(new OrderDisplaySettings());
			tabProfile.SubscribeRemoveRequested(OnTabChanged);

			tabProfile.SetPageIndex(nbMain.InsertPage(tabProfile, tabProfile.GetPreviewWidget(), 0));
			tabProfile.Show();

			_profileTabs.Add(tabProfile);
		}

		isClickingTab = true;
		nbMain.Remove(tab);
		isClickingTab = false;

		_profileTabs.Remove(tab);
		// Keeps the current page within the real profile tabs after the removal.
		if (nbMain.Page >= _profileTabs.Count)
			nbMain.Page = _profileTabs.Count - 1;

		// Renumbers the tabs that came after the removed one to match their new positions.
		int i = tab.GetPageIndex();
		while (i < _profileTabs.Count)
		{
			_profileTabs[i].SetPageIndex(i);
			i++;
		}

		// The stored profile is deleted only after its tab is gone, and only if it was ever saved.
		if (profileId > 0)
			OrderDisplaySettings.DeleteById(profileId);
	}

	private void OnClickOK(object sender, EventArgs args)
	{
		// Where is evaluated lazily, so tabs are saved in order and saving stops at the first
		// failure. For example, with tabs A, B and C where B fails, A is saved, B is shown, C is
		// not tried and the dialog stays open.
		foreach (KitchenProfilePage tabProfile in _profileTabs.Where(cur => !cur.SaveProfile()))
		{
			nbMain.Page = tabProfile.GetPageIndex();
			return;
		}

		KitchenDisplayConfig addin = KitchenDisplayConfig.Addin;
		// Takes the live slider values as the new baseline, so OnClosing keeps them instead of
		// reverting.
		_fontSize = addin.FontSize;
		_orderWidth = addin.OrderWidth;
		// The profile on the current page becomes the active layout.
		addin.LayoutProfileId = _profileTabs[nbMain.Page].GetProfile().Id;

		BusinessDomain.AppConfiguration.Save(true);

		dlgSettings.Respond(ResponseType.Ok);
	}

	private void OnClickCancel(object sender, EventArgs args)
	{ dlgSettings.Respond(ResponseType.Cancel); }

	protected override void OnClosing()
	{
		// After Cancel these are the values from opening, so live slider changes are undone; after
		// OK they equal the accepted values.
		KitchenDisplayConfig.Addin.FontSize = _fontSize;
		KitchenDisplayConfig.Addin.OrderWidth = _orderWidth;
	}

	/// <summary>
	/// Applied right away for live preview; OnClosing decides whether the value stays.
	/// </summary>
	private void OnOrderWidthChanged(object sender, EventArgs args)
	{ KitchenDisplayConfig.Addin.OrderWidth = (int)hscOrderWidth.Value; }

	private void OnFontSizeChanged(object sender, EventArgs args)
	{ KitchenDisplayConfig.Addin.FontSize = (int)hscFontSize.Value; }

	#endregion
}
