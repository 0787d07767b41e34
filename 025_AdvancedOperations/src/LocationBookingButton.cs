/*
 * Shows one location on a booking plan as a Gtk tile, with the location's name, a background
 * colour for its booking status and small indicators around the name. A tile is built either from
 * a saved plan entity, which supplies an id and an optional size, or from a Location; both paths
 * go through Init, which lays out the widget slots. Each UpdateBooking overload picks the first
 * booking with a non-cancelled detail for this location on a given date. It passes that booking to
 * SetBookingDate, which colours the tile and fills or empties each slot. Arrow, clock and user
 * icons are loaded on first use and kept in fields for later updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Widgets;

internal sealed class LocationBookingButton : ButtonEntity<BookingPlanEntity>
{
    private Location _location;
    /// <summary>
    /// Cached icons, each loaded the first time SetBookingDate needs it and reused on later
    /// updates.
    /// </summary>
    private Image _users;
    private Image _arr_green;
    private Image _arr_gray;
    private Image _arr_blue;
    private Image _arr_darkgray;
    private Image _arr_unknown;
    private Image _clock;
    private EventBox _event_box;
    private Alignment _top_left;
    private Alignment _bottom_middle;
    private Label _name;
    private Alignment _top_middle;
    private Alignment _bottom_right;
    private Alignment _bottom_middle_right;
    private Alignment _middle_middle;
    /// <summary>
    /// Text colour for the name label and the progress text. SetBookingDate sets it to a light
    /// shade for Booked details and to black for every other status.
    /// </summary>
    private ColorD _color = Colors.Black;

    public LocationBookingButton(
        BookingPlanEntity o
        ) :
        base(o)
    {
        if (o == null)
            throw new ArgumentNullException("entity");
        if (o.EntityId < 0)
            throw new ArgumentException("EntityId cannot have negative value.");

        BookingPlanEntity entity = (BookingPlanEntity)o;

        // A size stored with the plan entity takes precedence, and each dimension is applied only
        // when present.
        if (entity.Width.HasValue)
            AbsoluteWidth = entity.Width.Value;
        if (entity.Height.HasValue)
            AbsoluteHeight = entity.Height.Value;

        // No location is passed here, so Init resolves it from the entity id as its last step.
        Init(null);
    }

    public LocationBookingButton(
        Location o
        ) :
        base(new BookingPlanEntity())
    {
        if (o == null) throw new ArgumentNullException("o");

        // The id is kept in the fresh entity's settings so the Location getter can look the
        // location up again by id.
        this.buttonSettings.EntityId = o.Id;

        Init(o);
    }

    public override string Type
    {
        get => base.Type;
        set
        {
            base.Type = value;

            // "Section" clears the entity image and "Table1" shows a table icon. Any other value
            // leaves the current image in place.
            switch (value)
            {
                case "Section":
                    SetEntityImage(null);
                    break;
                case "Table1":
                    SetEntityImage(FormHelper.LoadImage("table.png"));
                    break;
            }
        }
    }

    public Location Location
    {
        // Lazy load: the lookup result is assigned through the setter so the name label is redrawn
        // as well. If the lookup returns null, each read queries again.
        get => _location ?? (Location = LocationPlanHelper.GetLocation(this.buttonSettings.EntityId));
        private set
        {
            _location = value;
            // The markup is rebuilt with the current _color, so assigning the property again is
            // how a colour change reaches the name.
            _name.Markup = new PangoStyle
            {
                Bold = true,
                Size = PangoStyle.TextSize.Small,
                Text = _location != null ? _location.Name : string.Empty,
                Color = _color
            };
        }
    }

    private void Init(Location location)
    {
        _location = location;
        var vbox = new VBox();

        var hbox = new HBox();
        // Top row, from left to right: a 16x16 slot for the entity image, a spacer, the _top_left
        // and _bottom_middle slots side by side, a spacer, and a 16x16 slot for the action image.
        hbox.PackStart(_top_middle = new Alignment(0, 0, 1, 1) { WidthRequest = 16, HeightRequest = 16 }, false, true, 0);
        hbox.PackStart(new Label() { HeightRequest = 1 }, true, true, 0);
        var box = new HBox();
        box.PackStart(_top_left = new Alignment(0, 0, 1, 1));
        box.PackStart(_bottom_middle = new Alignment(0, 0, 1, 1));
        hbox.PackStart(box, false, true, 0);
        hbox.PackStart(new Label() { HeightRequest = 1 }, true, true, 0);
        hbox.PackStart(_middle_middle = new Alignment(0, 0, 1, 1) { WidthRequest = 16, HeightRequest = 16 }, false, true, 0);
        vbox.PackStart(hbox, false, true, 0);

        _name = new Label() { Ellipsize = Pango.EllipsizeMode.End };
        // This first markup has no colour, so the name uses the label's default colour until the
        // setter runs.
        if (_location != null)
            _name.Markup = new PangoStyle
            {
                Bold = true,
                Size = PangoStyle.TextSize.Small,
                Text = _location.Name
            };
        vbox.PackStart(_name, true, true, 0);

        hbox = new HBox();
        // The bottom row mirrors the top one, with unnamed 16x16 placeholders at both ends and the
        // _bottom_right and _bottom_middle_right slots in the centre.
        hbox.PackStart(new Alignment(0, 0, 1, 1) { WidthRequest = 16, HeightRequest = 16 }, false, true, 0);
        hbox.PackStart(new Label() { HeightRequest = 1 }, true, true, 0);
        box = new HBox();
        box.PackStart(_bottom_right = new Alignment(0, 0, 1, 1));
        box.PackStart(_bottom_middle_right = new Alignment(0, 0, 1, 1));
        hbox.PackStart(box, false, true, 0);
        hbox.PackStart(new Label() { HeightRequest = 1 }, true, true, 0);
        hbox.PackStart(new Alignment(0, 0, 1, 1) { WidthRequest = 16, HeightRequest = 16 }, false, true, 0);
        vbox.PackStart(hbox, false, true, 0);

        _event_box = new EventBox
        {
            vbox
        };

        _event_box.ShowAll();
        Add(_event_box);

        // This must follow the layout, because the Type setter writes into _top_middle.
        if (!string.IsNullOrEmpty(buttonSettings.Type))
            Type = buttonSettings.Type;

        // This must come after _name exists, because the Location setter writes the label's
        // markup.
        if (_location == null)
            Location = LocationPlanHelper.GetLocation(buttonSettings.EntityId);
    }

    public void UpdateBooking(DateTime o)
    {
        // Nothing changes unless the logged-in user is saved and the location resolves.
        if (!BusinessDomain.LoggedInUser.IsSaved) return;

        var location = Location;
        if (location == null) return;

        // Dates within an hour of either DateTime limit are treated as "now". For example,
        // default(DateTime) shows the current state.
        if ((o < DateTime.MinValue.AddHours(1)) || (o > DateTime.MaxValue.AddHours(-1)))
            o = BusinessDomain.Now;

        var fromDate = o;
        var toDate = o;
        // With daily billing, the query window becomes the whole calendar day. For example, 14:30
        // becomes 00:00 to 23:59 of the same day. Otherwise the window is the single instant.
        if (BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
        {
            fromDate = o.Date;
            toDate = o.Date.AddDays(1).AddMinutes(-1);
        }
        // Takes the earliest-arriving booking that still has a non-cancelled detail for this
        // location.
        var booking = Booking.GetAll(locationId: location.Id, from: fromDate, to: toDate)
            .OrderBy(x => x.Arrival)
            .FirstOrDefault(x => x.AdditionalDetails.Any(y => y.LocationId == location.Id && y.BookingStatus != BookingStatus.Cancelled));

        SetBookingDate(o, booking);
    }

    /// <summary>
    /// Variant for redrawing many tiles. When the caller passes null, all bookings in the window
    /// are loaded for every location, sorted by arrival and written back through ref. The next tile
    /// then reuses that list instead of querying again, even if its date differs.
    /// </summary>
    public void UpdateBooking(DateTime o, ref List<Booking> bookings)
    {
        if (!BusinessDomain.LoggedInUser.IsSaved) return;

        var location = Location;
        if (location == null) return;

        if ((o < DateTime.MinValue.AddHours(1)) || (o > DateTime.MaxValue.AddHours(-1)))
            o = BusinessDomain.Now;

        if (bookings == null)
        {
            var fromDate = o;
            var toDate = o;
            if (BookingProfile.GetCurrent().BillingInterval == BillingInterval.Daily)
            {
                fromDate = o.Date;
                toDate = o.Date.AddDays(1).AddMinutes(-1);
            }
            bookings = Booking.GetAll(from: fromDate, to: toDate).OrderBy(z => z.Arrival).ToList();
        }

        // As in the single-tile overload, cancelled details are excluded. The list is assumed to be
        // sorted by arrival already.
        var booking = bookings.FirstOrDefault(x => x.AdditionalDetails.Any(y => y.LocationId == location.Id && y.BookingStatus != BookingStatus.Cancelled));

        SetBookingDate(o, booking);
    }

    /// <summary>
    /// This reads the _location field directly, which the UpdateBooking callers have already filled
    /// through the Location property.
    /// </summary>
    private void SetBookingDate(DateTime date, Booking booking)
    {
        var bookingSettings = BookingProfile.GetCurrent();
        if (booking != null)
        {
            ColorD color;
            var detail = booking.AdditionalDetails.FirstOrDefault(x => x.LocationId == _location.Id);
            if (detail != null)
            {
                // Palette colour for the status. The Reservation and Booked cases below override
                // it.
                color = ColorPalette.GetBookingStatusColor(booking, _location.Id, false);
                var previousColor = _color;
                _color = Colors.Black;
                switch (detail.BookingStatus)
                {
                    case BookingStatus.CheckedIn:
                        SetImage(_top_left, _arr_green ?? (_arr_green = FormHelper.LoadLocalImage("arr-green.gif")));
                        break;
                    case BookingStatus.Cancelled:
                        SetImage(_top_left, _arr_gray ?? (_arr_gray = FormHelper.LoadLocalImage("arr-gray.gif")));
                        break;
                    case BookingStatus.PaidInAdvance:
                        SetImage(_top_left, _arr_blue ?? (_arr_blue = FormHelper.LoadLocalImage("arr-blue.gif")));
                        break;
                    case BookingStatus.CheckedOut:
                        SetImage(_top_left, _arr_darkgray ?? (_arr_darkgray = FormHelper.LoadLocalImage("arr-darkgray.gif")));
                        break;
                    case BookingStatus.Reservation:
                        SetImage(_top_left, null);
                        color = ColorPalette.LightGrayShade();
                        break;
                    case BookingStatus.Booked:
                        SetImage(_top_left, null);
                        color = ColorPalette.DimGrayShade();
                        _color = ColorPalette.HoneydewShade();
                        break;
                    default:
                        SetImage(_top_left, _arr_unknown ?? (_arr_unknown = FormHelper.LoadLocalImage("arr-unknown.gif")));
                        break;
                }
                // The name is redrawn only when the text colour actually changed.
                if (!previousColor.Equal(_color))
                    Location = _location;
                if (detail.Departure != null && detail.Arrival != null)
                {
                    if (bookingSettings.BillingInterval == BillingInterval.Daily)
                    {
                        // Both values are rounded up. For example, if departure is 69 hours after
                        // arrival, 2.875 days gives 3. If the shown date is 19 hours after
                        // arrival, 0.79 gives 1, and the label reads "1/3". With hourly billing,
                        // the same stay reads "19/69".
                        var eta = (int)Math.Ceiling((detail.Departure.Value - detail.Arrival.Value).TotalDays);
                        var ata = (int)Math.Ceiling((date - detail.Arrival.Value).TotalDays);
                        SetImage(_bottom_middle, new Label {Markup = new PangoStyle {
                                Text = $"{ata}/{eta}",
                                Color = _color
                            } });
                    }
                    else
                    {
                        var eta = (int)Math.Ceiling((detail.Departure.Value - detail.Arrival.Value).TotalHours);
                        var ata = (int)Math.Ceiling((date - detail.Arrival.Value).TotalHours);
                        SetImage(_bottom_middle, new Label { Markup = new PangoStyle
                            {
                                Text = $"{ata}/{eta}",
                                Color = _color
                            } });
                    }
                }
                else
                    SetImage(_bottom_middle, null);
            }
            else
            {
                // The booking has no detail for this location, so only the palette colour is
                // shown, with the alternate flag, and the status and progress slots are emptied.
                color = ColorPalette.GetBookingStatusColor(booking, _location.Id, true);
                SetImage(_top_left, null);
                SetImage(_bottom_middle, null);
            }

            // Prelight gets the same colour, so hovering does not change the tile's colour.
            foreach (var state in new[] { StateType.Normal, StateType.Prelight })
                _event_box.ModifyBg(state, color.ToGDKColor());

            // Reservations and Booked details show a clock instead of the guest count.
            if (detail != null && detail.BookingStatus.IsIn(BookingStatus.Reservation, BookingStatus.Booked))
            {
                SetImage(_bottom_right, _clock ?? (_clock = FormHelper.LoadLocalImage("clock.gif")));
                SetImage(_bottom_middle_right, null);
            }
            else
            {
                SetImage(_bottom_right, _users ?? (_users = FormHelper.LoadImage("users")));
                if (detail != null && bookingSettings.EnableNumberOfAdults)
                {
                    var adults = detail.Adults;
                    // Capacity may be null. The text then reads, for example, "2/", and the
                    // comparison below is false, so nothing is highlighted.
                    var maxAdults = bookingSettings.GetLocationMaxAdultsCapacity(_location.Id, detail.LocationTypeId);
                    var markup = new PangoStyle
                    {
                        Text = $"{adults}/{maxAdults?.ToString() ?? string.Empty}"
                    };
                    // Over-capacity counts are highlighted. For example, 3 adults against a
                    // capacity of 2 shows a bold dark red "3/2".
                    if (adults > maxAdults)
                    {
                        markup.Bold = true;
                        markup.Color = ColorPalette.DarkRedShade();
                    }
                    SetImage(_bottom_middle_right, new Label { Markup = markup });
                }
                else
                    SetImage(_bottom_middle_right, null);
            }
        }
        else
        {
            // With no booking, the status colouring and indicators are dropped. Only the
            // location's capacity is shown, and only when adult counting is enabled and a capacity
            // is known.
            foreach (var state in new[] { StateType.Normal, StateType.Prelight })
                _event_box.ModifyBg(state);

            SetImage(_top_left, null);
            SetImage(_bottom_middle, null);
            SetImage(_bottom_right, null);

            if (bookingSettings.EnableNumberOfAdults)
            {
                var maxAdults = bookingSettings.GetLocationMaxAdultsCapacity(_location.Id);
                SetImage(_bottom_middle_right, maxAdults == null 
                    ? null 
                    : new Label { Markup = new PangoStyle {
                        Text = $"{maxAdults}"
                    } } );
            }
            else
                SetImage(_bottom_middle_right, null);
        }
    }


    /// <summary>
    /// Empties the slot first, so passing null leaves it blank and passing a widget replaces
    /// whatever was there.
    /// </summary>
    private static void SetImage(Alignment alignment, Widget widget)
    {
        alignment.RemoveChild();
        if (widget == null) return;
        alignment.Add(widget);
        widget.Show();
    }

    /// <summary>
    /// Unlike SetImage, this uses DestroyChild on the previous widget before adding the new one.
    /// </summary>
    public override void SetEntityImage(Image image)
    {
        _top_middle.DestroyChild();
        if (image == null) return;
        _top_middle.Add(image);
        image.Show();
    }

    public override void SetActionImage(Image image)
    {
        _middle_middle.DestroyChild();
        if (image == null) return;
        _middle_middle.Add(image);
       image.Show();
    }

    private bool hasLocation(BookingDetail det)
    {
        // Matches a detail against the id of the _location field.
        return det.LocationId == _location.Id;
    }
}
