/*
 * Lets the user edit, add and delete booking profiles, one notebook tab per profile, and choose
 * which profile the add-in uses. Each BookingProfilePage keeps its notebook index as a tag.
 * bookingProfilePages must stay in the same order as the tabs, because OK and the delete handler
 * index the list by notebook page. A trailing tab, not in the list, becomes a new profile page
 * when selected. OK saves the pages and, if all are valid, stores the selected tab's profile as
 * the active one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using GtkBuilder = Warehouse.Component.ComponentHelper;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Business.Bookings;

#pragma warning disable 0169

sealed partial class BookingProfilesDialog : DialogBase
{
    /// <summary>
    /// The section of the active profile that the dialog opens at start; Normal opens none.
    /// </summary>
    public enum DialogStartMode
    {
        Normal,
        LocationTypes,
        RateTypes,
        RateAdjustments,
        Packages,
        Deposits,
        Meals
    }

    /// <summary>
    /// Section to open on the configured profile; Normal, the default, opens none, as checked in
    /// InitializeProfileList.
    /// </summary>
    private readonly DialogStartMode editingFlag;

    [Glade.Widget] Gtk.Dialog dlgSettings;
    [Glade.Widget] Gtk.Button btnOK;
    [Glade.Widget] Gtk.Button btnCancel;
    [Glade.Widget] Gtk.Notebook nbMain;

    /// <summary>
    /// Profile pages in tab order; the trailing add-profile tab is never in this list, so its count
    /// is also that tab's index.
    /// </summary>
    private readonly List<BookingProfilePage> bookingProfilePages = new List<BookingProfilePage>();
    /// <summary>
    /// Set while the code itself inserts or removes tabs, so NbMain_SwitchPage ignores the page
    /// changes this causes.
    /// </summary>
    private bool addingPageProgress;

    public BookingProfilesDialog(DialogStartMode editingFlag = default(DialogStartMode))
    {
        this.editingFlag = editingFlag;
        Initialize();
    }

    public override Dialog DialogControl
    {
        get { return dlgSettings; }
    }

    protected override bool SaveDialogSettings
    {
        get { return false; }
    }

    protected override void InitializeForm()
    {
        GtkBuilder.LoadLocalGlade(this, "BookingConfigurationDialog.glade", "dlgSettings");

        dlgSettings.Icon = FormHelper.LoadImage("ic_settings_white_50dp.png").Pixbuf;
        GtkBuilder.DisableTouchFriendly(dlgSettings);
        btnOK.SetChildImage(FormHelper.LoadImage("/Images/commit.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("/Images/rollback.png"));

        base.InitializeForm();

        // eventy
        // ****************
        btnOK.Clicked += new System.EventHandler(btnOK_Clicked);
        btnCancel.Clicked += delegate
        {
            dlgSettings.Respond((ResponseType)Gtk.ResponseType.Cancel);
        };

        // inicializace ostatnch veci ve forme
        // *****************************
        InitializeFormStrings();

        // zobrazeni dat v tabulce
        // **********************
        InitializeProfileList();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgSettings.Title = Translator.GetString("Booking profiles");

        btnOK.SetChildLabelText(Translator.GetString("OK"), false);
        btnCancel.SetChildLabelText(Translator.GetString("Cancel"), false);
    }

    #region Pages

    private void InitializeProfileList()
    {
        // Profiles are sorted by name; with none stored, an unsaved profile named Default is shown
        // so there is always at least one page.
        List<BookingProfile> profiles = BookingProfile.GetAll().OrderBy(o => o.Name).ToList();
        if (profiles.Count == 0) {
            profiles.Add(new BookingProfile { Name = Translator.GetString("Default") });
        }

        BookingProfilePage profilePage;
        bool newPageCloned = false;
        Label labelNew;
        foreach (BookingProfile profile in profiles) {
            profilePage = new BookingProfilePage(profile);
            profilePage.AddDeleteRequested(BookingProfilePage_DeleteRequest);
            // AppendPage returns the new tab's index, which becomes the page's tag.
            profilePage.SetTag(nbMain.AppendPage(profilePage, profilePage.GetContentWidget()));
            profilePage.Show();
            bookingProfilePages.Add(profilePage);

            // The profile the add-in currently uses is selected and shows its hint.
            if (profilePage.GetBookingProfile().Id == BookingConfiguration.Addin.BookingProfileId) {
                nbMain.Page = profilePage.GetTag();
                profilePage.SetHintVisible(true);
                newPageCloned = true;
                if (editingFlag != default(DialogStartMode)) {
                    // profilePage is declared outside the loop and reassigned below, so the lambda
                    // captures this copy instead; the section opens 100 ms later.
                    BookingProfilePage selectedPage = profilePage;
                    ComponentHelper.SafeTimeout(() => selectedPage.ActivateSection(editingFlag), 100);
                }
            }
        }
        // When no profile matches the configured id, the first tab is selected.
        if (!newPageCloned) {
            nbMain.Page = 0;
        }

        // Label pro strance, ktera umozni pridat novy nastaveni
        labelNew = new Label();
        // Label of the trailing tab that adds a new profile.
        labelNew.Ypad = 5;
        labelNew.Markup = new PangoStyle
        {
            Text = Translator.GetString("Add new profile"),
            Size = PangoStyle.TextSize.Small,
            Italic = true
        };
        labelNew.Show();

        // Stranka pro tvorbu noveho profilu
        profilePage = new BookingProfilePage(new BookingProfile());
        profilePage.Show();
        // This page gets no delete handler, tag or list entry; it only serves as the add-profile
        // tab.
        nbMain.AppendPage(profilePage, labelNew);

        // Hooked last, so the selections made above do not create pages.
        nbMain.SwitchPage += NbMain_SwitchPage;
    }

    private void NbMain_SwitchPage(object sender, SwitchPageArgs e)
    {
        // Ignores page changes made while tabs are being inserted or removed by code.
        if (addingPageProgress) {
            return;
        }

        // Example: with profiles at tabs 0 and 1 and the add tab at 2, selecting tab 2 inserts a
        // new page at index 2 (the list count), pushes the add tab to 3 and selects the new page;
        // the flag stops that selection from re-entering here.
        if (e.PageNum == nbMain.NPages - 1) { // Je selectovana stranka pro pridani noveho profilu -> Pridat novou stranku pro profil
            try {
                addingPageProgress = true;

                BookingProfilePage profilePage = new BookingProfilePage(new BookingProfile());
                profilePage.AddDeleteRequested(BookingProfilePage_DeleteRequest);
                profilePage.SetTag(nbMain.InsertPage(profilePage, profilePage.GetContentWidget(), bookingProfilePages.Count));
                profilePage.Show();
                bookingProfilePages.Add(profilePage);

                nbMain.Page = profilePage.GetTag();
            }
            finally {
                addingPageProgress = false;
            }
        }
        // Only the selected profile page shows its hint; for a newly added page, e.PageNum still
        // equals that page's index.
        for (int i = 0; i < bookingProfilePages.Count; i++) {
            bookingProfilePages[i].SetHintVisible((int)e.PageNum == i);
        }
    }

    void BookingProfilePage_DeleteRequest(object sender, System.EventArgs e)
    {
        BookingProfilePage profilePage = (BookingProfilePage)sender;
        long id = profilePage.GetBookingProfile().Id;
        // Only stored profiles (id above zero) ask for confirmation; unsaved pages are removed at
        // once.
        if (id > 0) {
            if (Warehouse.Presentation.Dialogs.Message.ShowDialog(
                Translator.GetString("Are you sure you want to permanently delete this profile?"), "ic_settings_white_50dp.png", Translator.GetString("Delete"), "delete", MessageButtons.YesNo) != ResponseType.Yes) {
                return; // Odmitnuti smazani
            }
        }

        // Deleting the only profile page first inserts a new Default page at tab 0, so one profile
        // page always remains.
        if (bookingProfilePages.Count == 1) { // Pokud se jedna o jedinou stranku se strankou pro vytvoreni noveho profilu musime nove pridat
            BookingProfilePage profilePage2 = new BookingProfilePage(new BookingProfile
            {
                Name = Translator.GetString("Default")
            });
            profilePage2.AddDeleteRequested(BookingProfilePage_DeleteRequest);
            profilePage2.SetTag(nbMain.InsertPage(profilePage2, profilePage2.GetContentWidget(), 0));
            profilePage2.Show();
            bookingProfilePages.Add(profilePage2);
        }

        // The flag suppresses the switch handler, so a removal that leaves the add tab selected
        // does not create a new profile.
        addingPageProgress = true;
        nbMain.Remove(profilePage); // Zabrani zaslani notifikaci pri zmene stranek
        addingPageProgress = false;

        bookingProfilePages.Remove(profilePage);
        // If the add tab (index equal to the list count) is now selected, the last profile page is
        // selected instead.
        if (nbMain.Page >= bookingProfilePages.Count) { // Pokud by nebyla vubec zadna stranka pro nastaveni najit se nemuze a spadne to.
            nbMain.Page = bookingProfilePages.Count - 1;
        }

        // Aktualizace indexu v notebooku
        for (int i = profilePage.GetTag(); i < bookingProfilePages.Count; i++) {
            // Pages after the removed one moved down a tab, so each tag is reset to its list
            // index, starting at the removed page's old index.
            bookingProfilePages[i].SetTag(i);
        }

        // Smazani ze seznamu profilu
        if (id > 0) {
            // Removed from storage only after the tabs are updated, and only if the profile was
            // stored.
            BookingProfile.Delete(id);
        }
    }

    #endregion

    private void btnOK_Clicked(object sender, EventArgs e)
    {
        // Where is lazy: pages are saved in order until one fails. That page is shown and the
        // dialog stays open, while the pages before it stay saved.
        foreach (BookingProfilePage page in bookingProfilePages.Where(o => !o.Save())) { // Ve strance je nevalidni profil -> presmerovat na tuto stranku
            nbMain.Page = page.GetTag();
            return;
        }

        BookingConfiguration bookingConfiguration = BookingConfiguration.Addin;
        // nbMain.Page indexes bookingProfilePages directly, which relies on the tabs and the list
        // sharing the same order.
        bookingConfiguration.BookingProfileId = bookingProfilePages[nbMain.Page].GetBookingProfile().Id;
        BusinessDomain.AppConfiguration.Save(bookingConfiguration, true);
        dlgSettings.Respond((ResponseType)Gtk.ResponseType.Ok);
    }
}
