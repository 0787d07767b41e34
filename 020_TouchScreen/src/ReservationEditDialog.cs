/*
 * Shows a touch-screen dialog for editing one reservation: location, customer, operator,
 * pre-order, arrival, persons, departure, stay and notes. The arrival, departure and stay panels
 * are kept consistent by two change handlers that share an updating flag. Picking the operator
 * happens inside the dialog. The location, customer and pre-order buttons end the dialog with
 * Apply and record a stage that the caller reads through GetResultAction. Save first checks for
 * overlapping reservations. RespondChecked applies a licence time limit and, for cancelable forms,
 * a discard confirmation before any Ok or Apply response is sent.
 */
using GLib;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using System;
using System.Linq;
using Warehouse.Component;

internal sealed class ReservationEditDialog : DialogBase
{
    [Widget]
    private Gtk.Dialog dlgEditNewReservation = null;
    [Widget]
    private Gtk.Button btnLocation = null;
    [Widget]
    private Gtk.Label lblLocation = null;
    [Widget]
    private Gtk.Label lblLocationValue = null;
    [Widget]
    private Alignment algLocation = null;
    [Widget]
    private Gtk.Button btnCustomer = null;
    [Widget]
    private Gtk.Label lblCustomer = null;
    [Widget]
    private Gtk.Label lblCustomerValue = null;
    [Widget]
    private Alignment algCustomer = null;
    [Widget]
    private Gtk.Button btnOperator = null;
    [Widget]
    private Gtk.Label lblOperator = null;
    [Widget]
    private Gtk.Label lblOperatorValue = null;
    [Widget]
    private Alignment algOperator = null;
    [Widget]
    private Gtk.Button btnPreOrder = null;
    [Widget]
    private Gtk.Label lblPreOrder = null;
    [Widget]
    private Gtk.Label lblPreOrderValue = null;
    [Widget]
    private Alignment algPreOrder = null;
    [Widget]
    private Gtk.Label lblArrival = null;
    [Widget]
    private Alignment algArrival = null;
    [Widget]
    private Gtk.Label lblPersons = null;
    [Widget]
    private Alignment algPersons = null;
    [Widget]
    private Gtk.Label lblDeparture = null;
    [Widget]
    private Alignment algDeparture = null;
    [Widget]
    private Gtk.Label lblStay = null;
    [Widget]
    private Alignment algStay = null;
    [Widget]
    private Gtk.Label lblNotesGroup = null;
    [Widget]
    private Gtk.TextView txtNotes = null;
    [Widget]
    private Gtk.Button btnSave = null;
    [Widget]
    private Gtk.Button btnCancel = null;
    /// <summary>
    /// These panels are built in the constructor and placed into the alignment containers loaded
    /// from the glade file.
    /// </summary>
    private readonly PanelDateTime arrivalPanel;
    private readonly PanelValue personsPanel;
    private readonly PanelDateTime departurePanel;
    private readonly PanelTime stayPanel;
    private readonly Reservation reservation;
    private readonly bool formCancelable;
    /// <summary>
    /// Set by OnSaveAccelCanActivate when the notes box has focus. The next Save click is then
    /// swallowed once, so Enter adds a newline instead of saving.
    /// </summary>
    private bool skipSave;
    /// <summary>
    /// Guards against re-entry: setting a panel value raises its Changed event, which would
    /// otherwise call the other handler back.
    /// </summary>
    private bool updating;
    private OrderStage stage = OrderStage.Tray;

    public ReservationEditDialog(Reservation reservation, bool formCancelable)
    {
        // Runs before any widget field is used; the widget fields start as null.
        base.Initialize();
        lblLocationValue.SetText(reservation.Location);
        lblCustomerValue.SetText(reservation.PartnerName);
        lblOperatorValue.SetText(reservation.UserName);
        // Only a saved reservation (positive Id) reloads its details. Otherwise the Details
        // already on the object are counted.
        if (reservation.Id > 0L)
        {
            reservation.LoadDetails(false, null);
        }
        if (reservation.Details.Count <= 0)
        {
            lblPreOrderValue.Markup = (string) new PangoStyle { Italic = true, Text = Translator.GetString("None") };
        }
        else
        {
            // Each quantity is cut to an int before summing. For example, 2 and 1.5 give 2 + 1 =
            // "3 meals".
            lblPreOrderValue.SetText(string.Format(Translator.GetString("{0} meals"), reservation.Details.Sum(d => (int) d.Quantity)));
        }
        // Value is set in the initializer before Changed is attached, so filling the panels does
        // not trigger recalculation.
        this.arrivalPanel = new PanelDateTime { Value = reservation.Arrival };
        this.arrivalPanel.Changed += new EventHandler(this.OnArrivalOrStayChanged);
        this.arrivalPanel.Show();
        this.algArrival.Add(this.arrivalPanel);
        this.personsPanel = new PanelValue { Value = reservation.Persons, Step = 1.0 };
        this.personsPanel.Show();
        this.algPersons.Add(this.personsPanel);
        this.departurePanel = new PanelDateTime { Value = reservation.Departure };
        this.departurePanel.Changed += new EventHandler(this.OnDepartureChanged);
        this.departurePanel.Show();
        this.algDeparture.Add(this.departurePanel);
        this.stayPanel = new PanelTime { Value = reservation.Stay };
        this.stayPanel.Changed += new EventHandler(this.OnArrivalOrStayChanged);
        this.stayPanel.Show();
        this.algStay.Add(this.stayPanel);
        this.txtNotes.Buffer.Text = string.IsNullOrWhiteSpace(reservation.Note) ? string.Empty : reservation.Note;
        this.reservation = reservation;
        this.formCancelable = formCancelable;
    }

    public OrderStage GetResultAction()
    {
        return this.stage;
    }

    public override string HelpFile
    {
        get
        {
            return "Tray-Reservation.html";
        }
    }

    public override Gtk.Dialog DialogControl
    {
        get
        {
            return this.dlgEditNewReservation;
        }
    }

    protected override void InitializeForm()
    {
        // Loads the dialog from the glade resource, which binds the [Widget] fields used below.
        ComponentHelper.LoadLocalGlade(this, "QuickCashier.TrayReservation.glade", "dlgEditNewReservation");
        this.algLocation.SetChildImage(FormHelper.LoadImage("Button.Map.png"), null);
        this.algCustomer.SetChildImage(FormHelper.LoadImage("Button.CustomerEdit.png"), null);
        this.algOperator.SetChildImage(FormHelper.LoadImage("Button.SelectUser.png"), null);
        this.algPreOrder.SetChildImage(FormHelper.LoadImage("Button.PreOrder.png"), null);
        this.btnSave.SetChildImage(FormHelper.LoadImage("Button.Choose.png"), null);
        this.btnCancel.SetChildImage(FormHelper.LoadImage("Button.CancelOperation.png"), null);
        this.dlgEditNewReservation.Icon = FormHelper.LoadLocalImage("TouchScreen.Tray.png").Pixbuf;
        base.InitializeForm();
        this.InitializeFormStrings();
        // Ends the dialog with Apply; the stage tells the caller to go to location selection.
        this.btnLocation.Clicked += delegate (object sender, EventArgs ev) {
            this.stage = OrderStage.SelectLocation;
            this.RespondChecked(ResponseType.Apply);
        };
        this.btnCustomer.Clicked += new EventHandler(this.OnCustomerClicked);
        this.btnOperator.Clicked += new EventHandler(this.OnOperatorClicked);
        // The operator button is usable only if the restriction tree grants the key from
        // StringDecoder.Decode.
        this.btnOperator.Sensitive = BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56699118));
        this.btnSave.Clicked += delegate (object sender, EventArgs ev) {
            if (this.skipSave)
            {
                this.skipSave = false;
            }
            else if (Reservation.GetAll(new long?(this.reservation.LocationId), null, null, new DateTime?(this.arrivalPanel.Value), new DateTime?(this.departurePanel.Value), false).Any<Reservation>(i => i.Id != this.reservation.Id))
            {
                MessageError.ShowDialog(Translator.GetString("There already exist reservation(s) in the given interval"), ErrorSeverity.JustAlert, null, MessageButtons.Ok);
            }
            else
            {
                this.RespondChecked(ResponseType.Ok);
            }
        };
        // Runs when the Save accelerator fires, before the click, so skipSave is set in time.
        this.btnSave.AccelCanActivate += new AccelCanActivateHandler(this.OnSaveAccelCanActivate);
        this.btnCancel.Clicked += new EventHandler(this.OnCancelClicked);
        // Ends the dialog with Apply and stage Tray, the same stage used by default.
        this.btnPreOrder.Clicked += delegate (object sender, EventArgs ev) {
            this.stage = OrderStage.Tray;
            this.RespondChecked(ResponseType.Apply);
        };
        // Closing the window behaves like Cancel and responds Close.
        this.dlgEditNewReservation.DeleteEvent += new DeleteEventHandler(this.OnCancelClicked);
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        this.dlgEditNewReservation.Title = Translator.GetString("Reservation");
        this.lblLocation.SetText(Translator.GetString("Location"));
        this.lblCustomer.SetText(Translator.GetString("Customer"));
        this.lblOperator.SetText(Translator.GetString("Operator"));
        this.lblPreOrder.SetText(Translator.GetString("Pre-Order"));
        this.lblArrival.SetText(Translator.GetString("Arrival", "Main"));
        this.lblPersons.SetText(Translator.GetString("Persons"));
        this.lblDeparture.SetText(Translator.GetString("Departure", "Main"));
        this.lblStay.SetText(Translator.GetString("Stay"));
        this.lblNotesGroup.SetText(Translator.GetString("Description"));
        this.btnSave.SetChildLabelText(Translator.GetString("Save", "Main"), false);
        this.btnCancel.SetChildLabelText(Translator.GetString("Continue", "Main"), false);
    }

    private void OnArrivalOrStayChanged(object sender, EventArgs ev)
    {
        if (!this.updating)
        {
            try
            {
                this.updating = true;
                // Departure is arrival plus stay; for example, 18:00 + 2:00 gives 20:00. The
                // resulting departure Changed event returns early because updating is set.
                this.departurePanel.Value = this.arrivalPanel.Value.Add(this.stayPanel.Value);
            }
            finally
            {
                this.updating = false;
            }
        }
    }

    private void OnDepartureChanged(object sender, EventArgs ev)
    {
        if (!this.updating)
        {
            try
            {
                this.updating = true;
                DateTime arrival = this.arrivalPanel.Value;
                DateTime departure = this.departurePanel.Value;
                // Keeps arrival at least 10 minutes before departure. Arrival 19:55 with departure
                // 20:00 moves arrival to 19:50, giving a stay of 0:10; arrival 18:00 gives a stay
                // of 2:00.
                if (arrival.AddMinutes(10.0) > departure)
                {
                    arrival = departure.AddMinutes(-10.0);
                    this.arrivalPanel.Value = arrival;
                }
                this.stayPanel.Value = departure - arrival;
            }
            finally
            {
                this.updating = false;
            }
        }
    }

    public Warehouse.Business.Operations.Reservation CollectReservation()
    {
        // Writes into the reservation object passed to the constructor, so the caller sees the
        // edits. Persons is cut to an int.
        this.reservation.Arrival = this.arrivalPanel.Value;
        this.reservation.Persons = (int) this.personsPanel.Value;
        this.reservation.Departure = this.departurePanel.Value;
        this.reservation.Note = string.IsNullOrEmpty(this.txtNotes.Buffer.Text) ? string.Empty : this.txtNotes.Buffer.Text;
        return this.reservation;
    }

    private void OnCustomerClicked(object sender, EventArgs ev)
    {
        this.stage = OrderStage.SelectPartner;
        this.RespondChecked(ResponseType.Apply);
    }

    private void OnOperatorClicked(object sender, EventArgs ev)
    {
        User user;
        // The chooser opens with the current operator preselected and is disposed on exit. A
        // non-Ok result or an empty selection leaves the operator unchanged; otherwise only the
        // first selected user is taken.
        using (ChooseEditUser chooseUser = new ChooseEditUser(true, new long?(this.reservation.UserId)))
        {
            if (chooseUser.Run() != ResponseType.Ok)
            {
                return;
            }
            if (chooseUser.SelectedItems.Length == 0)
            {
                return;
            }
            user = chooseUser.SelectedItems[0];
        }
        this.reservation.UserName = user.Name;
        this.reservation.UserName2 = user.Name2;
        this.reservation.UserId = user.Id;
        this.lblOperatorValue.SetText(this.reservation.UserName);
    }

    [ConnectBefore]
    private void OnSaveAccelCanActivate(object sender, AccelCanActivateArgs ev)
    {
        this.skipSave = this.txtNotes.HasFocus;
        if (this.skipSave)
        {
            this.txtNotes.Buffer.InsertAtCursor(Environment.NewLine);
        }
    }

    private void RespondChecked(ResponseType responseId)
    {
        // With no licence or a terminated one, an arrival more than two hours away from now is
        // refused. This holds in either direction, because Duration is absolute. For example, at
        // 12:00 an arrival of 14:30 or 09:00 is blocked. CollectReservation has already copied the
        // panel values into the reservation even when blocked.
        ApplicationLicenseConsumer localLicense = ApplicationLicenseConsumer.GetInstance();
        if ((localLicense == null) || (localLicense.Status == Warehouse.Business.Licensing.LicenseConsumerStatus.Terminated))
        {
            DateTime now = BusinessDomain.Now;
            Warehouse.Business.Operations.Reservation model = this.CollectReservation();
            if ((model.Arrival - now).Duration().TotalHours > 2.0)
            {
                LicenseManager.ShowErrorDialog(string.Format(Translator.GetString("Starting from {0} version, generating reservations which are in the future more than two hours is allowed only for the licensed clients."), DataHelper.ProductName));
                return;
            }
        }
        // Leaving through Apply (location, customer or pre-order) on a cancelable form needs a Yes
        // answer; Ok from Save is not asked.
        if (this.formCancelable && (responseId == ResponseType.Apply))
        {
            ResponseType type = Message.ShowQuestionDialog(Translator.GetString("Discard reservation?", "Main"), Translator.GetString("Are you sure you want to discard reservation?", "Main"), string.Empty, "Button.Question.png", MessageButtons.ConfirmCancel, null);
            if (type != ResponseType.Yes)
            {
                return;
            }
        }
        this.dlgEditNewReservation.Respond(responseId);
    }

    private void OnCancelClicked(object sender, EventArgs ev)
    {
        // Cancel responds directly, skipping the licence check and the discard confirmation in
        // RespondChecked.
        this.dlgEditNewReservation.Respond(ResponseType.Close);
    }
}
