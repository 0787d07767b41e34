/*
 * Lets the user pick a hotel reservation to settle a payment, while the search itself is done by
 * whoever subscribes through AddSearchRequested. The search type is chosen in a sub-dialog and
 * kept in the add-in configuration. The search text comes from the entry or from a card reader or
 * barcode scanner, and a read starts a search at once. OnSearchClick raises the event on a worker
 * thread while the UI thread keeps pumping events, then DisplaySearchResults lays the returned
 * records out as buttons, three per row. Clicking an enabled button stores its reservation and
 * closes the dialog with Ok.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Glade;
using Gtk;
using Pango;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Colors = Warehouse.Component.Colors;
using Alignment = Gtk.Alignment;
using Color = Gdk.Color;
using Pair = System.Collections.Generic.KeyValuePair<string, Warehouse.Component.PangoStyle>;

#endregion

internal sealed class HotelReservationDialog : DialogBase
{
    /// <summary>
    /// searchTypesAvailable must hold at least one value, because InitializeForm falls back to its
    /// first element and First throws on an empty array.
    /// </summary>
    public HotelReservationDialog(Payment payment, HotelReservationSearchType[] searchTypesAvailable)
    {
        this.payment = payment;
        this.searchTypesAvailable = searchTypesAvailable;

        Initialize();
    }

    #region Events

    /// <summary>
    /// Subscribers perform the actual lookup. OnSearchClick raises this event on a worker thread
    /// rather than the UI thread, and afterwards reads the results back from the event arguments.
    /// </summary>
    public void AddSearchRequested(EventHandler<HotelSearchEventArgs> handler)
    {
        searchRequested += handler;
    }

    public void RemoveSearchRequested(EventHandler<HotelSearchEventArgs> handler)
    {
        searchRequested -= handler;
    }

    #endregion

    #region Overrides of DialogBase

    public override Dialog DialogControl => dlgChooseHotelReservation;

    protected override bool SaveDialogSettings => false;

    /// <summary>
    /// This is null until a reservation button is clicked; it is set just before the dialog
    /// responds with Ok.
    /// </summary>
    public CustomerRecord GetSelectedReservation()
    {
        return selectedReservation;
    }
    
    protected override void InitializeForm()
    {
        // Loading the glade layout binds the [Widget] fields, so it must come before every use of
        // those fields below.
        ComponentHelper.LoadLocalGlade(this, "HotelLink", "dlgChooseHotelReservation");

        dlgChooseHotelReservation.Icon = FormHelper.LoadImage("key-chain-icon").Pixbuf;
        dlgChooseHotelReservation.Title = Translator.GetString("Choose Hotel Reservation");

        dlgChooseHotelReservation.Realized += OnDialogRealized;

        lblTotalAmount.SetText(string.Format(Translator.GetString("Total for payment: {0}"),
                                             Currency.ToString(payment.Quantity)));

        // The chosen type is stored in the add-in configuration rather than in a dialog field, so
        // later dialogs start from it. Cancelling the sub-dialog leaves it unchanged.
        btnSearchBy.Clicked += (sender, args) =>
                               {
                                   using ( var dlg = new HotelReservationSearchTypeDialog(searchTypesAvailable) )
                                   {
                                       if ( dlg.Run() != ResponseType.Ok )
                                           return;

                                       HotelLinkConfiguration.Addin.LastSearchType = dlg.GetSelectedSearchType();

                                       UpdateSearchType();
                                   }
                               };

        btnSearch.SetChildLabelText(Translator.GetString("Search"));
        btnSearch.Clicked += OnSearchClick;

        // The font description is copied so that enlarging it by 1.4 and making it bold affects
        // only the search entry. For example, a size of 10240 Pango units becomes 14336.
        var font = txtSearch.Style.FontDesc
                            .Copy();
        font.Size = (int)( font.Size * 1.4 );
        font.Weight = Weight.Bold;
        txtSearch.ModifyFont(font);

        // Card reads and scanned barcodes feed the same handler, which fills the search box and
        // searches immediately. Both sources are released again in OnClosing.
        PresentationDomain.EnableCardReader(OnDoorKeyIdReceived);
        PresentationDomain.EnableBarcodeScanner(OnDoorKeyIdReceived);

        btnCancel.SetChildImage(FormHelper.LoadImage("cancel"));
        btnCancel.SetChildLabelText(Translator.GetString("Cancel"));

        btnCancel.Clicked += (sender, args) => dlgChooseHotelReservation.Respond(ResponseType.Cancel);

        base.InitializeForm();
        
        InitializeFormStrings();

        // A stored search type that this dialog does not offer is replaced by the first offered
        // type, so the button label always names a type the caller allows.
        if ( searchTypesAvailable.Contains(HotelLinkConfiguration.Addin.LastSearchType) == false )
            HotelLinkConfiguration.Addin.LastSearchType = searchTypesAvailable.First();

        UpdateSearchType();
    }

    private void OnDoorKeyIdReceived(object sender, IdentificationReadArgs args)
    {
        SearchForDoorKey(args.Identification);
    }

    /// <summary>
    /// Empty reads are ignored. Otherwise the read value replaces any typed text and the search
    /// runs with the currently selected search type.
    /// </summary>
    private void SearchForDoorKey(string keyOnDoor)
    {
        if ( string.IsNullOrEmpty(keyOnDoor) )
            return;

        txtSearch.Text = keyOnDoor;

        OnSearchClick(null, null);
    }

    /// <summary>
    /// Any value outside the five handled types throws ArgumentOutOfRangeException. The small
    /// resize afterwards lets the dialog shrink to fit the new label.
    /// </summary>
    private void UpdateSearchType()
    {
        switch ( HotelLinkConfiguration.Addin.LastSearchType )
        {
            case HotelReservationSearchType.Room:
                btnSearchBy.SetChildLabelText(Translator.GetString("Room Number"));
                break;
            case HotelReservationSearchType.Guest:
                btnSearchBy.SetChildLabelText(Translator.GetString("Guest Name"));
                break;
            case HotelReservationSearchType.Key:
                btnSearchBy.SetChildLabelText(Translator.GetString("Key"));
                break;
            case HotelReservationSearchType.Company:
                btnSearchBy.SetChildLabelText(Translator.GetString("Company Name"));
                break;
            case HotelReservationSearchType.Event:
                btnSearchBy.SetChildLabelText(Translator.GetString("Event"));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        dlgChooseHotelReservation.Resize(10, 10);

        txtSearch.GrabFocus();
    }

    /// <summary>
    /// With no subscriber nothing happens, not even clearing earlier results. Blank text skips the
    /// search but still reaches DisplaySearchResults with an empty array, so the no-reservations
    /// message is shown.
    /// </summary>
    private void OnSearchClick(object sender, EventArgs e)
    {
        // The delegate is read once so the worker calls the same handlers even if one unsubscribes
        // in the meantime.
        var eventHandler = searchRequested;

        if ( eventHandler == null )
            return;

        var reservations = Array.Empty<CustomerRecord>();

        try
        {
            if ( !string.IsNullOrWhiteSpace(txtSearch.Text) )
            {
                // All four controls are disabled so the user cannot start a second search or
                // cancel while the worker runs. The finally block below re-enables them on every
                // path.
                btnSearchBy.Sensitive = false;
                txtSearch.Sensitive = false;
                btnSearch.Sensitive = false;
                btnCancel.Sensitive = false;

                DisplayLoadingMessage();

                var completeEvent = new ManualResetEvent(false);
                Exception searchError = null;

                // The worker raises the event with the current text and search type and captures
                // either the returned records or the exception. Its finally block always signals
                // the wait handle, so the polling loop below ends.
                DataHelper.FireAndForget(() =>
                                         {
                                             try
                                             {
                                                 var arguments =
                                                     new HotelSearchEventArgs();
                                                 arguments.SetSearchText(txtSearch.Text);
                                                 arguments.SetSearchType(
                                                     HotelLinkConfiguration.Addin.LastSearchType);

                                                 eventHandler(this, arguments);

                                                 reservations = arguments.GetSearchFilters();
                                             }
                                             catch ( Exception ex )
                                             {
                                                 searchError = ex;
                                             }
                                             finally
                                             {
                                                 completeEvent.Set();
                                             }
                                         });

                // The loop polls every 100 ms and processes pending Gtk events in between, which
                // keeps the loading animation and the window responsive while this handler waits.
                while ( !completeEvent.WaitOne(100) )
                    ComponentHelper.ProcessUIEvents();

                // The worker's exception is rethrown on the UI thread so the catch below can show
                // it. In that case reservations stays the empty array.
                if ( searchError != null )
                    throw searchError;
            }
        }
        catch ( Exception exception )
        {
            MessageError.ShowDialog(Translator.GetString("Error Searching reservations"),
                                    ErrorSeverity.ShowToUser, exception);
        }
        finally
        {
            btnSearchBy.Sensitive = true;
            txtSearch.Sensitive = true;
            btnSearch.Sensitive = true;
            btnCancel.Sensitive = true;
        }

        DisplaySearchResults(reservations);
    }

    private void DisplayLoadingMessage()
    {
        // Earlier results are cleared and the table is shrunk back to a single cell before the
        // loading animation is shown.
        if ( tblReservations.Children.Length != 0 )
        {
            tblReservations.DestroyChildren();
            tblReservations.NColumns = 1;
            tblReservations.NRows = 1;
        }

        var loadingMessage = new Alignment(0.5f, 0.5f, 1, 1)
                             {
                                 TopPadding = 20,
                                 BottomPadding = 20
                             };

        loadingMessage.Add(FormHelper.LoadAnimation("loading"));

        tblReservations.Attach(loadingMessage, 0, 1, 0, 1);

        tblReservations.ShowAll();
    }

    private void DisplaySearchResults(CustomerRecord[] reservations)
    {
        tblReservations.DestroyChildren();
        tblReservations.NColumns = 1;
        tblReservations.NRows = 1;

        // An empty result shows a single centred message instead of a header and a grid.
        if ( reservations.Length == 0 )
        {
            var alignment = new Alignment(0.5f, 0.5f, 1, 1)
                            {
                                TopPadding = 20,
                                BottomPadding = 20
                            };

            var noReservationsLabel = new Label
                                      {
                                          Xalign = 0.5f,
                                          Markup = new PangoStyle
                                                   {
                                                       Bold = true,
                                                       Text = Translator.GetString("No reservations found"),
                                                       Size = PangoStyle.TextSize.Huge
                                                   }
                                      };

            alignment.Add(noReservationsLabel);

            tblReservations.Attach(alignment, 0, 1, 0, 1);
        }
        else
        {
            var label = new Label
                        {
                            Xalign = 0.5f,
                            Markup = new PangoStyle
                                     {
                                         Bold = true,
                                         Text = Translator.GetString("Hotel Reservations"),
                                         Size = PangoStyle.TextSize.Medium
                                     }
                        };

            var headerAlignment = new Alignment(0.5f, 0.5f, 1, 1)
                                  {
                                      TopPadding = 5,
                                      BottomPadding = 5
                                  };

            headerAlignment.Add(label);

            // The header spans all three columns of row 0. Attaching beyond the current size grows
            // the table, so the reset to one cell above does not limit how many results can be
            // shown.
            tblReservations.Attach(headerAlignment, 0, 3, 0, 1);

            for ( uint i = 0; i < reservations.Length; ++i )
            {
                // Items fill rows below the header, three per row: item i goes to row 1 + i / 3
                // and column i % 3, so item 4 lands in row 2, column 1.
                var row = 1 + i / 3;
                var column = i % 3;

                tblReservations.Attach(CreateReservationItem(reservations[(int)i]), column, column + 1, row, row + 1);
            }
        }

        tblReservations.ShowAll();

        dlgChooseHotelReservation.Resize(10, 10);
    }

    /// <summary>
    /// Each line of the button content is added only when its value is not blank. The e-mail and
    /// phone values are shown under the folio and key captions.
    /// </summary>
    private Button CreateReservationItem(CustomerRecord reservation)
    {
        var alignment = new VBox {Spacing = 5};

        if ( string.IsNullOrWhiteSpace(reservation.GetDescription()) == false )
        {
            var guestLabel = new Label
                             {
                                 Xalign = 0.5f,
                                 Ellipsize = EllipsizeMode.End,
                                 Markup = new PangoStyle
                                          {
                                              Bold = true,
                                              Text = string.Format(Translator.GetString("Room {0}"), reservation.GetDescription()),
                                              Size = PangoStyle.TextSize.Huge
                                          }
                             };

            alignment.PackStart(guestLabel);
        }

        if ( string.IsNullOrWhiteSpace(reservation.GetFullName()) == false )
        {
            var guestLabel = new Label
                             {
                                 Xalign = 0.5f,
                                 Ellipsize = EllipsizeMode.End,
                                 Markup = new PangoStyle
                                          {
                                              Text = reservation.GetFullName(),
                                              Size = PangoStyle.TextSize.Big
                                          }
                             };

            alignment.PackStart(guestLabel);
        }

        if ( string.IsNullOrWhiteSpace(reservation.GetEmail()) == false )
        {
            var guestLabel = new Label
                             {
                                 Xalign = 0.5f,
                                 Ellipsize = EllipsizeMode.End,
                                 Markup = new PangoStyle
                                          {
                                              Bold = true,
                                              Text = string.Format(Translator.GetString("Folio #{0}"), reservation.GetEmail()),
                                              Size = PangoStyle.TextSize.Huge
                                          }
                             };

            alignment.PackStart(guestLabel);
        }
        
        if ( string.IsNullOrWhiteSpace(reservation.GetPhone()) == false )
        {
            var guestLabel = new Label
                             {
                                 Xalign = 0.5f,
                                 Ellipsize = EllipsizeMode.End,
                                 Markup = new PangoStyle
                                          {
                                              Bold = true,
                                              Text = string.Format(Translator.GetString("Key #{0}"), reservation.GetPhone()),
                                              Size = PangoStyle.TextSize.Huge
                                          }
                             };
            
            alignment.PackStart(guestLabel);
        }

        // The button stays clickable only if the reservation is active and any balance covers the
        // payment. For example, a balance of 50 against a payment of 80 is shown in red and
        // disables the button, while 80 against 80 is shown in green and leaves it enabled. A
        // reservation without a balance is never compared with the amount.
        var signaturesReceived = true;

        if ( reservation.GetIsActive() == false )
        {
            signaturesReceived = false;

            var noSignatureLabel = new Label
                                   {
                                       Xalign = 0.5f,
                                       Ellipsize = EllipsizeMode.End
                                   };
            noSignatureLabel.SetMarkup(new PangoStyle
                                       {
                                           Text = Translator.GetString("Guest Signature", "Required"),
                                           Size = PangoStyle.TextSize.Medium,
                                           Color = Warehouse.Component.Colors.Red
                                       });

            alignment.PackStart(noSignatureLabel);
        }

        if ( reservation.GetBalance().HasValue )
        {
            if ( reservation.GetBalance() < payment.Quantity )
                signaturesReceived = false;

            var balanceLabel = new Label
                               {
                                   Xalign = 0.5f,
                                   Ellipsize = EllipsizeMode.End
                               };
            balanceLabel.SetMarkup(new PangoStyle
                                   {
                                       Text = string.Format(Translator.GetString("Balance {0}"), Currency.ToString(reservation.GetBalance().Value)),
                                       Size = PangoStyle.TextSize.Medium,
                                       Color = reservation.GetBalance() < payment.Quantity ? Warehouse.Component.Colors.Red : Warehouse.Component.Colors.Green
                                   });

            alignment.PackStart(balanceLabel);
        }

        var button = new Button(alignment);
        button.WidthRequest = 150;
        // The reservation is stored in the button's data table so the shared click handler can
        // recover it from the sender.
        button.Data["ReservationInfo"] = reservation;

        button.Sensitive = signaturesReceived;

        button.Clicked += OnReservationSelected;

        button.ShowAll();

        return button;
    }

    /// <summary>
    /// The clicked reservation is recorded before responding, so GetSelectedReservation already
    /// returns it once the dialog reports Ok.
    /// </summary>
    private void OnReservationSelected(object sender, EventArgs e)
    {
        var button = (Button)sender;

        selectedReservation = (CustomerRecord)button.Data["ReservationInfo"];

        dlgChooseHotelReservation.Respond(ResponseType.Ok);
    }

    /// <summary>
    /// The card reader and scanner are unhooked so that reads after closing no longer start
    /// searches in this dialog.
    /// </summary>
    protected override void OnClosing()
    {
        base.OnClosing();

        PresentationDomain.DisableBarcodeScanner(OnDoorKeyIdReceived);
        PresentationDomain.DisableCardReader(OnDoorKeyIdReceived);
    }

    /// <summary>
    /// Focus is taken again once the window is realized, so typing or scanning goes straight into
    /// the search box.
    /// </summary>
    private void OnDialogRealized(object sender, EventArgs e)
    {
        txtSearch.GrabFocus();
    }

    #endregion

    #region Fields

    /// <summary>
    /// Its Quantity is shown as the total for payment and compared against each reservation's
    /// balance.
    /// </summary>
    private readonly Payment payment;

    private readonly HotelReservationSearchType[] searchTypesAvailable;
    [Widget] private Dialog dlgChooseHotelReservation;
    [Widget] private Label lblTotalAmount;
    [Widget] private Button btnSearchBy;
    [Widget] private Entry txtSearch;
    [Widget] private Button btnSearch;

    [Widget] private Table tblReservations;

    [Widget] private Button btnCancel;

    /// <summary>
    /// This is the backing delegate for AddSearchRequested and RemoveSearchRequested; it is null
    /// while no handler is attached.
    /// </summary>
    private EventHandler<HotelSearchEventArgs> searchRequested;

    private CustomerRecord selectedReservation;

    #endregion
}
