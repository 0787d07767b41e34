/*
 * Provides a closable preferences tab that hosts a SearchBoxLayout. Any change the layout reports
 * closes the tab, Escape closes it and every other key is passed on to the layout. Opening the tab
 * requires the VIEW_PROFILES_CONFIGURATION_SETTINGS permission, and switching to it refreshes the
 * layout's cards.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;

internal sealed class SingletonOperationPage : WbpBase, IOperationSingletonPage
{
    private string _title;
    private SearchBoxLayout _viewProfilesListPage;

    public SingletonOperationPage()
    {
        BuildPage();
    }

    /// <summary>
    /// Page long description.
    /// </summary>
    public override string PageDescription
    {
        get { return "Preferences"; }
    }

    public bool AlwaysAllowAdd
    {
        get { return false; }
    }

    private void BuildPage()
    {
        _viewProfilesListPage = new SearchBoxLayout(false);
        // Any change reported by the layout closes the page.
        _viewProfilesListPage.AddChangedHandler(delegate (object sender, System.EventArgs e)
        {
            RequestClose();
        });
        _viewProfilesListPage.Show();
        this.Add(_viewProfilesListPage);

        _title = Translator.GetString("Preferences");

        OuterKeyPressed += new Gtk.KeyPressEventHandler(CloseTabOnEscapeKey);
    }

    /// <summary>
    /// ConnectBefore runs this handler ahead of GTK's default key-press handling.
    /// </summary>
    [GLib.ConnectBeforeAttribute]
    private void CloseTabOnEscapeKey(object o, Gtk.KeyPressEventArgs args) //We will close the page on 'Escape' key
    {
        if (args.Event.Key == Gdk.Key.Escape)
        {
            this.RequestClose();
        }
        else
        {
            // Keys other than Escape go to the layout with the same event arguments.
            _viewProfilesListPage.OnKeyPressEvent(o, args);
        }
    }

    public override void OnPageAdding() //See if the logged in user has the necessary permission
    {
        if (!BusinessDomain.LoggedInUser.HasAccess("VIEW_PROFILES_CONFIGURATION_SETTINGS"))
        {
            // Throwing aborts adding the page, so OnPageAddingFinish runs only for permitted
            // users.
            throw new WorkPageAddException(Translator.GetString("You are not allowed to access this page."));
        }

        this.OnPageAddingFinish();
    }

    public override ViewProfile ViewProfile
    {
        get
        {
            // When no stored profile is named "Preferences", each call builds a new one with that
            // name and does not store it here.
            ViewProfile vw = ViewProfile.GetByName("Preferences");

            if (vw == null)
            {
                vw = new ViewProfile();
                vw.Name = "Preferences";
            }

            return vw;
        }
    }

    public override string PageTitle
    {
        get { return _title; }
    }

    public override void OnSwitchToThisPage()
    {
        base.OnSwitchToThisPage();
        // Refreshes the layout's cards, with false, each time the tab becomes active.
        _viewProfilesListPage.RefreshCards(false);
    }
}
