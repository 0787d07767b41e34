/*
 * Draws a touch-screen button for a location: the location's name, a background colour while the
 * location has restaurant orders, and small icons for busy state and a reservation arriving within
 * about an hour. UpdateStatus, which queries per button, or UpdateStatusCached, which shares lists
 * loaded once through its ref parameters, feeds the two SetLocationReservationData overloads.
 * Those overloads only set instance fields, which OnDraw reads later to paint, so status must be
 * updated before drawing for the icons to appear. Icon images load lazily into static fields
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw;

internal sealed class LocationButton : CustomDrawButtonEntity<Warehouse.TouchScreen.Entity>
{
    private Pixbuf iconPixbuf;
    private Pixbuf busyPixbuf;
    private Pixbuf reservationOrderPixbuf;
    private Pixbuf reservationOrderDetailsPixbuf;
    private Pixbuf actionPixbuf;
    private Location location;

    /// <summary>
    /// Width and Height from the entity are applied before Init, and only when they have values.
    /// </summary>
    public LocationButton(CustomDrawableContainer container, Warehouse.TouchScreen.Entity entity)
        : base(container, entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException("settingsItem");
        }
        if (entity.EntityId < 0)
        {
            throw new ArgumentException("settingsItem.EntityId");
        }

        if (entity.Width.HasValue)
        {
            AbsoluteWidth = entity.Width.Value;
        }
        if (entity.Height.HasValue)
        {
            AbsoluteHeight = entity.Height.Value;
        }

        Init(null);
    }

    /// <summary>
    /// The new entity gets the location's id so the Location getter can look the location up again
    /// if needed.
    /// </summary>
    public LocationButton(CustomDrawableContainer container, Location location)
        : base(container, new Warehouse.TouchScreen.Entity())
    {
        if (location == null)
        {
            throw new ArgumentNullException("location");
        }

        buttonSettings.EntityId = location.Id;

        Init(location);
    }

    /// <summary>
    /// Each image property loads its image on first read and caches it in a static field, so all
    /// buttons reuse one Pixbuf per image.
    /// </summary>
    private static Pixbuf IconPixbuf { get { return defaultIconPixbuf ?? (defaultIconPixbuf = FormHelper.LoadImage("Location").Pixbuf); } }

    private static Pixbuf BusyPixbuf { get { return defaultBusyPixbuf ?? (defaultBusyPixbuf = FormHelper.LoadImage("Tea").Pixbuf); } }

    private static Pixbuf ReservationArrivingPixbuf { get { return reservationArrivingPixbuf ?? (reservationArrivingPixbuf = FormHelper.LoadImage("Reservation").Pixbuf); } }

    private static Pixbuf ActionLow { get { return actionLowPixbuf ?? (actionLowPixbuf = FormHelper.LoadLocalImage("ActionLow").Pixbuf); } }

    private static Pixbuf ActionMid { get { return actionMidPixbuf ?? (actionMidPixbuf = FormHelper.LoadLocalImage("ActionMid").Pixbuf); } }

    private static Pixbuf ActionFull { get { return actionFullPixbuf ?? (actionFullPixbuf = FormHelper.LoadLocalImage("ActionFull").Pixbuf); } }

    private static Pixbuf ActionDone { get { return actionDonePixbuf ?? (actionDonePixbuf = FormHelper.LoadLocalImage("ActionDone").Pixbuf); } }

    private static Pixbuf ActionReservationDone { get { return actionReservationDonePixbuf ?? (actionReservationDonePixbuf = FormHelper.LoadLocalImage("ActionReservationDone").Pixbuf); } }
    private static Pixbuf defaultIconPixbuf;
    private static Pixbuf defaultBusyPixbuf;
    private static Pixbuf reservationArrivingPixbuf;
    private static Pixbuf actionDonePixbuf;
    private static Pixbuf actionFullPixbuf;
    private static Pixbuf actionMidPixbuf;
    private static Pixbuf actionLowPixbuf;
    private static Pixbuf actionReservationDonePixbuf;

    /// <summary>
    /// A new value is built on each read; it is assigned to bgColor when the location has orders
    /// but no printed payment note matches.
    /// </summary>
    public static ColorD? Busy { get { return new ColorD(0.9725490196078431, 0.47058823529411764, 0.47058823529411764, 1.0); } }

    public static ColorD? PaymentNotePrinted { get { return new ColorD(0.807843137254902, 0.6588235294117647, 0.2823529411764706, 1.0); } }

    public override string Type
    {
        get
        {
            return base.Type;
        }
        set
        {
            base.Type = value;

            // Blank removes the bottom-left icon and CustomImageButton shows the default location
            // icon; any other type leaves iconPixbuf as it was.
            switch (value)
            {
                case Warehouse.TouchScreen.Entity.Types.Blank:
                    iconPixbuf = null;
                    break;
                case Warehouse.TouchScreen.Entity.Types.CustomImageButton:
                    iconPixbuf = IconPixbuf;
                    break;
                default:
                    break;
            }
        }
    }

    public Location Location
    {
        // Looks the location up lazily through the private setter, which also refreshes the
        // markup; if the lookup returns null the field stays null, so every read tries the lookup
        // again.
        get { return this.location ?? (Location = EntityLookup.FindLocation(this.buttonSettings.EntityId)); }
        private set
        {
            this.location = value;

            this.Markup = new PangoStyle() { Bold = true, Size = PangoStyle.TextSize.Large, Text = this.location != null ? this.location.Name : string.Empty };
        }
    }

    /// <summary>
    /// The markup is set before the type so a type from settings still overrides the icon. When no
    /// location was passed, the Location setter performs the lookup and also sets the markup, to
    /// the name or to an empty string.
    /// </summary>
    private void Init(Location location)
    {
        this.location = location;

        if (this.location != null)
        {
            Markup = new PangoStyle() { Bold = true, Size = PangoStyle.TextSize.Large, Text = this.location.Name };
        }

        // The text is fitted exactly, between the Medium and Large sizes.
        TextFitType = PangoTextSizeMeasurementCache.TextFitType.Exact;
        MinTextSize = PangoStyle.TextSize.Medium;
        MaxTextSize = PangoStyle.TextSize.Large;

        XContentFill = 100;
        YContentFill = 100;

        bgColor = null;

        // Ako je specificiran tip, primenjuje se bez obzira sto je mozda location prosledjen kroz parametar metode
        if (!string.IsNullOrEmpty(buttonSettings.Type))
        {
            Type = buttonSettings.Type;
        }
        if (this.location == null)
        {
            Location = EntityLookup.FindLocation(buttonSettings.EntityId);
        }
    }

    /// <summary>
    /// Runs its own queries for this one location; UpdateStatusCached does the same work with lists
    /// shared across buttons.
    /// </summary>
    public void UpdateStatus(DateTime now)
    {
        User loggedInUser = BusinessDomain.LoggedInUser;

        if (!loggedInUser.IsSaved)
        {
            return;
        }

        Location loc = this.Location;

        if (loc == null)
        {
            return;
        }

        // When AllowOperatorsManage equals false, only orders of the logged-in user count;
        // otherwise orders of all operators do.
        long? userId = TouchScreenConfiguration.AllowOperatorsManage == false ? loggedInUser.Id : (long?)null;

        SetLocationReservationData(Location.HasRestaurantOrders(loc.Id, operatorId: userId), null);

        // Ako je sada vreme van granica moguceg datuma za rezervačije, pretpostavlja se da je 'now' pogrešno uneto
        if (now < DateTime.MinValue.AddHours(1) || now > DateTime.MaxValue.AddHours(-1))
        {
            now = BusinessDomain.Now;
        }

        // The window runs from one hour before to one hour after now; after sorting, the first
        // item is the earliest arrival.
        LazyListModel<Reservation> reservations = Reservation.GetAll(loc.Id, startArrivalTime: now.AddHours(-1), endArrivalTime: now.AddHours(1), calculateLocations: false);
        reservations.Sort("Arrival", SortDirection.Ascending);

        SetLocationReservationData(now, reservations.Count > 0 ? reservations[0] : null);
    }

    /// <summary>
    /// Each ref list is loaded only when the caller passes null, then handed back, so one call per
    /// refresh fills it and later buttons reuse it. Reservations are loaded for all locations and
    /// filtered here by location id.
    /// </summary>
    public void UpdateStatusCached(DateTime now, ref List<long> locationsWithRestaurantOrders, ref List<OperationProperty> paymentNotePropertiesLoaded, ref LazyListModel<Reservation> reservations)
    {
        User loggedInUser = BusinessDomain.LoggedInUser;

        if (!loggedInUser.IsSaved)
        {
            return;
        }

        Location loc = this.Location;

        if (loc == null)
        {
            return;
        }

        long? userId = TouchScreenConfiguration.AllowOperatorsManage == false ? loggedInUser.Id : (long?)null;

        if (locationsWithRestaurantOrders == null)
        {
            locationsWithRestaurantOrders = Location.GetAllLocationsWithRestaurantOrders(operatorId: userId);
        }

        bool hasRestaurantOrders = locationsWithRestaurantOrders.Contains(loc.Id);

        // Payment-note properties are only needed when the location is busy; otherwise the list
        // may stay null, because the busy overload returns before using it.
        if (paymentNotePropertiesLoaded == null && hasRestaurantOrders)
            paymentNotePropertiesLoaded = OperationProperty.GetAll(OperationType.RestaurantOrder, null, null, "DocumentOutNotePrinted");

        SetLocationReservationData(hasRestaurantOrders, paymentNotePropertiesLoaded);

        // Ako je sada vreme van granica moguceg datuma za rezervačije, pretpostavlja se da je 'now' pogrešno uneto
        if (now < DateTime.MinValue.AddHours(1) || now > DateTime.MaxValue.AddHours(-1))
        {
            now = BusinessDomain.Now;
        }

        if (reservations == null)
        {
            reservations = Reservation.GetAll(startArrivalTime: now.AddHours(-1), endArrivalTime: now.AddHours(1), calculateLocations: false);
            reservations.Sort("Arrival", SortDirection.Ascending);
        }

        // This picks the earliest arrival only when the list is sorted by Arrival, which holds
        // when this method created it.
        Reservation reservation = reservations.FirstOrDefault(x => x.LocationId == loc.Id);

        SetLocationReservationData(now, reservation);
    }

    /// <summary>
    /// Uses this.location, which the Location getter has already resolved by the time the update
    /// methods call this.
    /// </summary>
    private void SetLocationReservationData(bool busy, List<OperationProperty> paymentNotePropertiesLoaded)
    {
        if (busy == false)
        {
            bgColor = null;

            busyPixbuf = null;
            return;
        }

        if (paymentNotePropertiesLoaded == null)
            paymentNotePropertiesLoaded = OperationProperty.GetAll(OperationType.RestaurantOrder, null, null, "DocumentOutNotePrinted");

        // The word boundaries match the id only as a whole number: for id 12, "5,12" matches but
        // "120" does not.
        string busyPattern = "\\b" + this.location.Id.ToString(CultureInfo.InvariantCulture) + "\\b";

        // A printed payment note that names this location switches the background and icon to the
        // payment-note pair; otherwise the plain busy pair is used.
        if(paymentNotePropertiesLoaded.Any(id => string.IsNullOrWhiteSpace(id.StringValue) == false && System.Text.RegularExpressions.Regex.IsMatch(id.StringValue, busyPattern)))
        {
            bgColor = PaymentNotePrinted;
            busyPixbuf = ReservationArrivingPixbuf;
        }
        else
        {
            bgColor = Busy;
            busyPixbuf = BusyPixbuf;
        }
    }

    /// <summary>
    /// Chooses the reservation icon by how far away the arrival is. With now at 12:00, an arrival
    /// at 12:50 gives ActionLow, 12:40 gives ActionMid, 12:20 gives ActionFull, and 12:10 or an
    /// already past arrival gives ActionDone.
    /// </summary>
    private void SetLocationReservationData(DateTime now, Reservation reservation)
    {
        if (reservation == null)
        {
            reservationOrderPixbuf = null;
            reservationOrderDetailsPixbuf = null;
            return;
        }

        if (now.AddMinutes(45) < reservation.Arrival)
        {
            reservationOrderPixbuf = ActionLow;
        }
        else if (now.AddMinutes(30) < reservation.Arrival)
        {
            reservationOrderPixbuf = ActionMid;
        }
        else if (now.AddMinutes(15) < reservation.Arrival)
        {
            reservationOrderPixbuf = ActionFull;
        }
        else
        {
            reservationOrderPixbuf = ActionDone;
        }

        // Details are loaded here so their count can decide whether the extra details icon is
        // shown.
        reservation.LoadDetails();

        reservationOrderDetailsPixbuf = reservation.Details.Count > 0 ? ActionReservationDone : null;
    }

    public override void SetEntityImage(Gtk.Image image)
    {
        iconPixbuf = image == null ? null : image.Pixbuf;
    }

    public override void SetActionImage(Gtk.Image image)
    {
        actionPixbuf = image == null ? null : image.Pixbuf;
    }

    public override void OnDraw(CustomDrawContext ctx)
    {
        RectangleD alloc = Allocation;

        // The icon size depends on the height, capped at 32: a height of 100 gives 90 * 6 / 31 =
        // 17 in integer division, while 200 gives 36, so 32 is used. It only sizes the reserved
        // bottom margin; the images are drawn at their own size.
        int iconSize = Math.Min((int)(alloc.Height - 10) * 6 / 31, 32);

        MarginsD margins = ContentMargins;
        // The bottom margin is reserved before base.OnDraw runs, so that drawing sees the enlarged
        // margin whenever any icon will be painted.
        margins.Bottom = iconPixbuf != null || actionPixbuf != null || busyPixbuf != null || reservationOrderPixbuf != null || reservationOrderDetailsPixbuf != null ? 5 + iconSize : 5;
        ContentMargins = margins;

        base.OnDraw(ctx);

        if(this.Visible == false)
        {
            return;
        }

        if (iconPixbuf != null)
        {
            // The entity icon goes in the bottom-left corner and the action image in the
            // bottom-right, each 5 units from the edges.
            ctx.SetSourcePixbuf(iconPixbuf, alloc.X + 5, alloc.Y + alloc.Height - iconPixbuf.Height - 5);
            ctx.Paint();
        }
        if (actionPixbuf != null)
        {
            ctx.SetSourcePixbuf(actionPixbuf, alloc.X + alloc.Width - actionPixbuf.Width - 5, alloc.Y + alloc.Height - actionPixbuf.Height - 5);
            ctx.Paint();
        }

        // The busy icon, reservation icon and details icon are placed in that order in one row
        // centred at the bottom.
        List<Pixbuf> pixbufs = new List<Pixbuf>();
        if (busyPixbuf != null)
        {
            pixbufs.Add(busyPixbuf);
        }
        if (reservationOrderPixbuf != null)
        {
            pixbufs.Add(reservationOrderPixbuf);
        }
        if (reservationOrderDetailsPixbuf != null)
        {
            pixbufs.Add(reservationOrderDetailsPixbuf);
        }

        if (pixbufs.Count == 0)
        {
            return;
        }

        // Holds the full row width including 1-unit gaps: two 16-wide icons give 16 + 16 + 1 = 33,
        // so in a width of 100 the row starts (100 - 33) / 2 from the left edge.
        int halfTotalWidthReservationActions = pixbufs.Sum(p => p.Width) + (pixbufs.Count - 1);
        int maxHeightReservationActions = pixbufs.Max(p => p.Height);
        // Icons share a top edge aligned to the tallest one, 5 units above the bottom.
        double y = alloc.Y + alloc.Height - maxHeightReservationActions - 5;
        double x = alloc.X + (alloc.Width - halfTotalWidthReservationActions) / 2;
        foreach (Pixbuf pixbuf in pixbufs)
        {
            ctx.SetSourcePixbuf(pixbuf, x, y);
            ctx.Paint();

            x += pixbuf.Width + 1;
        }
    }
}
