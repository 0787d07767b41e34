/*
 * Edits kiosk layout profiles in a notebook, one tab per stored profile sorted by name. A last
 * placeholder tab holds an unsaved profile page; selecting it inserts a new profile tab just
 * before it. layoutProfilePages mirrors tabs 0 to Count-1, and the placeholder is not in the list,
 * so it always sits at index Count. The nbMain_switching flag makes the SwitchPage handler ignore
 * tab changes that the code makes itself. OK saves every page and records the selected tab's
 * profile as the active layout.
 */
#region Usings

using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Component;
using Warehouse.Data.Model;

#endregion

internal sealed class SettingsDialog2 : DialogBase
{
	#region Variables

	[Glade.Widget]
	private Dialog dlgSettings;
	[Glade.Widget]
	private Button btnOK;
	[Glade.Widget]
	private Button btnCancel;
	[Glade.Widget]
	private Notebook nbMain;

	/// <summary>
	/// Set around programmatic inserts, removes and page changes so nbMain_SwitchPage returns at
	/// once.
	/// </summary>
	private bool nbMain_switching;
	/// <summary>
	/// List index equals notebook tab index; each page also stores that index through
	/// SetSelectedIndex.
	/// </summary>
	private readonly List<KioskProfilePage> layoutProfilePages = new List<KioskProfilePage>();

	#endregion

	#region Properties

	#region Dialog

	public override Dialog DialogControl => dlgSettings;

	protected override bool SaveDialogSettings => false;

	#endregion

	#endregion

	#region Constructors

	public SettingsDialog2() : base()
	{
		Initialize();
	}

	#endregion

	#region Methods

	#region Initialize Form

	/// <summary>
	/// Loading the glade file fills the [Glade.Widget] fields, so it must come before any widget is
	/// touched.
	/// </summary>
	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "Warehouse.TouchScreen", "Dialogs.Settings.Gui.glade");

		dlgSettings.Icon = FormHelper.LoadImage("Icons.Form.Logo.Icon.png").Pixbuf;

		ComponentHelper.DisableTouchFriendly(dlgSettings);
		btnOK.SetChildImage(FormHelper.LoadImage("Icons.Button.OK.png"));
		btnCancel.SetChildImage(FormHelper.LoadImage("Icons.Button.Cancel.png"));

		base.InitializeForm();

		btnOK.Clicked += btnOK_Click;
		btnCancel.Clicked += btnCancel_Click;

		InitializeFormStrings();

		nbMain_Setup();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgSettings.Title = Translator.GetString("Settings");

		btnOK.SetChildLabelText(Translator.GetString("OK"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}

	private void nbMain_Setup()
	{
		var layoutProfiles = KioskSettings.ListAll().OrderBy(profile => profile.Name).ToList();

		// With no stored profiles, one unsaved profile named "Default" is shown so the notebook is
		// never without a profile tab.
		if (layoutProfiles.Count == 0)
			layoutProfiles.Add(new KioskSettings { Name = Translator.GetString("Default") });

		KioskProfilePage page;
		var isSettingGot = false;

		foreach (var layoutProfile in layoutProfiles)
		{
			page = new KioskProfilePage(layoutProfile);
			page.AddRemovedHandler(LayoutProfilePage_CloseButtonPressed);
			page.AddCopiedHandler(LayoutProfilePage_LayoutProfileChanged);
			// AppendPage returns the new tab's index, which the page keeps to find its own tab
			// later.
			page.SetSelectedIndex(nbMain.AppendPage(page, page.GetPreviewWidget()));
			page.Show();

			layoutProfilePages.Add(page);

			// The tab whose profile is the configured active one is opened with its notice shown;
			// without a match the first tab opens.
			if (page.GetProfile().Id == KioskConfiguration.Addin.LayoutProfileId)
			{
				nbMain.Page = page.GetSelectedIndex();
				page.SetNoticeVisible(true);

				isSettingGot = true;
			}
		}

		if (!isSettingGot)
			nbMain.Page = 0;

		// Add the click to add an object section
		var label = new Label { Ypad = 5, Markup = new PangoStyle { Text = Translator.GetString("Click to add another layout profile."), Size = PangoStyle.TextSize.Medium, Italic = true } };
		label.Show();

		// The placeholder gets no removed or copied handlers and is never added to
		// layoutProfilePages.
		page = new KioskProfilePage(new KioskSettings());
		page.Show();

		nbMain.AppendPage(page, label);
		// Subscribed last, so the Page assignments above do not run the handler.
		nbMain.SwitchPage += nbMain_SwitchPage;
	}

	private void nbMain_SwitchPage(object o, SwitchPageArgs args)
	{
		if (nbMain_switching)
			return;

		// NOTE: Switching to the last tab inserts a new profile page before it
		if (args.PageNum == nbMain.NPages - 1)
		{
			try
			{
				nbMain_switching = true;

				var page = new KioskProfilePage(new KioskSettings());
				page.AddRemovedHandler(LayoutProfilePage_CloseButtonPressed);
				page.AddCopiedHandler(LayoutProfilePage_LayoutProfileChanged);
				// Index Count is the placeholder's slot. With profiles at tabs 0 to 2, the new
				// page goes in at 3 and the placeholder moves to 4.
				page.SetSelectedIndex(nbMain.InsertPage(page, page.GetPreviewWidget(), layoutProfilePages.Count));
				page.Show();

				layoutProfilePages.Add(page);

				nbMain.Page = page.GetSelectedIndex();
			}
			finally
			{
				nbMain_switching = false;
			}
		}

		// After an insert args.PageNum still holds the old placeholder index, which is now the new
		// page's index, so its notice is the one shown.
		for (var i = 0; i < layoutProfilePages.Count; i ++)
			layoutProfilePages[i].SetNoticeVisible(args.PageNum == i);
	}

	private void LayoutProfilePage_CloseButtonPressed(object sender, System.EventArgs e)
	{
		var page = (KioskProfilePage)sender;
		var layoutProfileId = page.GetProfile().Id;

		// Only stored profiles (positive id) ask for confirmation; unsaved pages close at once.
		if (layoutProfileId > 0)
		{
			var result = Message.ShowDialog(
				Translator.GetString("Are you sure you would like to delete this layout profile?"),
				"Icons.Form.Logo.Icon.png",
				Translator.GetString("Delete"),
				"Delete.png",
				MessageButtons.YesNo
			);

			if (result != ResponseType.Yes)
				return;
		}

		// Removing the only page first inserts an empty one at tab 0; after the removal below it
		// is the only list entry and is renumbered to 0.
		if (layoutProfilePages.Count == 1)
		{
			var newPage = new KioskProfilePage(new KioskSettings());
			newPage.AddRemovedHandler(LayoutProfilePage_CloseButtonPressed);
			newPage.AddCopiedHandler(LayoutProfilePage_LayoutProfileChanged);
			newPage.SetSelectedIndex(nbMain.InsertPage(newPage, newPage.GetPreviewWidget(), 0));
			newPage.Show();

			layoutProfilePages.Add(newPage);
		}

		// Removing a tab can change the current page; the flag stops that change from adding a
		// profile page.
		nbMain_switching = true;

		nbMain.Remove(page);

		nbMain_switching = false;

		layoutProfilePages.Remove(page);

		// Keeps the selection off the placeholder, whose index now equals Count.
		if (nbMain.Page >= layoutProfilePages.Count)
			nbMain.Page = layoutProfilePages.Count - 1;

		// Renumbers the pages after the removed one: removing tab 1 of three makes the former tab
		// 2 become 1.
		for (var i = page.GetSelectedIndex(); i < layoutProfilePages.Count; i ++)
			layoutProfilePages[i].SetSelectedIndex(i);

		KioskSettings.DeleteById(layoutProfileId);
	}

	/// <summary>
	/// Adds a tab for a profile supplied by a page's copied event, just before the placeholder. It
	/// selects the tab and sets the notices itself, since the flag stays set the whole time.
	/// </summary>
	private void LayoutProfilePage_LayoutProfileChanged(object sender, KioskSettings layoutProfile)
	{
		nbMain_switching = true;

		var page = new KioskProfilePage(layoutProfile);
		page.AddRemovedHandler(LayoutProfilePage_CloseButtonPressed);
		page.AddCopiedHandler(LayoutProfilePage_LayoutProfileChanged);
		page.SetSelectedIndex(nbMain.InsertPage(page, page.GetPreviewWidget(), layoutProfilePages.Count));
		page.Show();

		layoutProfilePages.Add(page);

		for (var i = page.GetSelectedIndex(); i < layoutProfilePages.Count; i ++)
			layoutProfilePages[i].SetSelectedIndex(i);

		nbMain.Page = page.GetSelectedIndex();

		for (var i = 0; i < layoutProfilePages.Count; i ++)
			layoutProfilePages[i].SetNoticeVisible(i == page.GetSelectedIndex());

		nbMain_switching = false;
	}

	#endregion

	#region UI

	private void btnOK_Click(object sender, System.EventArgs e)
	{
		// FirstOrDefault stops at the first page whose save fails, so later pages are not saved on
		// this click; the dialog stays open on the failing tab.
		var page = layoutProfilePages.FirstOrDefault(current => !current.SaveProfile());

		if (page != null)
		{
			nbMain.Page = page.GetSelectedIndex();
			return;
		}

		var appConfig = KioskConfiguration.Addin;
		// The selected tab's profile becomes the active layout; that id is read after every page
		// has saved.
		appConfig.LayoutProfileId = layoutProfilePages[nbMain.Page].GetProfile().Id;

		BusinessDomain.AppConfiguration.Save(appConfig, true);

		dlgSettings.Respond(ResponseType.Ok);
	}

	private void btnCancel_Click(object sender, System.EventArgs e)
		=> dlgSettings.Respond(ResponseType.Cancel);

	#endregion

	#endregion
}
