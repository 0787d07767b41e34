/*
 * Places booking buttons for locations on a plan entity, which is found or created per parent
 * location. Locations that already have a placed entity are excluded, and the remaining ones are
 * laid out as a near-square grid of 100x60 boxes centred on a requested point. The boxes are
 * clamped to the plan's width and height. Each placed location is added to a shared id set so it
 * is not placed twice, and its button settings are committed to a flow layout when one is given,
 * or with stored coordinates otherwise.
 */
using Gdk;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Widgets;
using static System.Math;

/// <summary>
/// Adds boxes to a <see cref="FlowLayout"/> with place <see cref="Location"/>s of a specific <see cref="BookingPlanEntity"/>.
/// </summary>
internal sealed class LocationArranger
{
    /// <summary>
    /// The plan whose Width and Height bound every computed position.
    /// </summary>
    private readonly EntityBase<BookingPlanEntity> multi;
    private readonly DateTime? date;
    private readonly FlowLayout<LocationBookingButton, BookingPlanEntity> flLocations;

    public LocationArranger(EntityBase<BookingPlanEntity> multi, DateTime? date = null, FlowLayout<LocationBookingButton, BookingPlanEntity> flLocations = null)
    {
        this.multi = multi;
        this.date = date;
        this.flLocations = flLocations;
    }

    public static BookingPlanEntity GetOrCreatePlan(Location location)
    {
        // select first or create
        long? parentEntityId = location?.Id;
        // A null location matches plans whose ParentEntityId is null, so a top-level plan is
        // shared.
        var res = BookingPlanEntity.Get().FirstOrDefault(x => x.ParentEntityId == parentEntityId && x.Type == StringResolver.ResolveString(-1290941192));
        // create
        if (res == null)
        {
            res = new BookingPlanEntity()
            {
                Type = StringResolver.ResolveString(-1290941192)
            };

            if (location != null)
                res.ParentEntityId = location.Id;
            // A plan that does not exist yet is created at 2000x2000 and committed straight away.
            res.Width = 2000;
            res.Height = 2000;
            res.CommitChanges();
        }
        return res;
    }

    /// <summary>
    /// Creates location buttons for the free locations in the specified <see cref="LocationArranger.multi"/>.
    /// </summary>
    /// <returns>false if no location was added</returns>

    public bool ArrangeLocations(IEnumerable<Location> freeLocations, Location location, int x, int y, string type)
    {
        // Built once per public call from the entity ids of plans of two types. The set then grows
        // as locations are placed.
        var usedComponentLocationParents = new HashSet<long>(
            BookingPlanEntity.Get().Where(
                plan => plan.Type == StringResolver.ResolveString(-1290940784) || plan.Type == StringResolver.ResolveString(-1290940697)
            )
            .Select(plan => plan.EntityId)
        );

        return ArrangeLocations(freeLocations, location, x, y, type, usedComponentLocationParents);
    }

    /// <summary>
    /// Creates location buttons for the free locations in the specified <see cref="LocationArranger.multi"/>.
    /// </summary>
    /// <remarks>
    /// This version accepts a cached set of used entity ids. Useful for cases when this method is intended to be called often.
    /// </remarks>
    /// <returns>false if no location was added</returns>

    private bool ArrangeLocations(IEnumerable<Location> freeLocations, Location location, int x, int y, string type, HashSet<long> placeEntityIds)
    {
        var unusedFreeLocations = freeLocations.Where(l => placeEntityIds.Contains(l.Id) == false).ToList();
        if (unusedFreeLocations.Count == 0)
            return false;

        // If the boxes do not fit the plan, nothing is placed at all.
        if (GetRectangles(unusedFreeLocations.Count, x, y, out var rects) == false)
            return false;

        int cnt = 0;
        foreach (var free in unusedFreeLocations)
        {
            var rect = rects[cnt];
            addLocation(free, location, rect.X, rect.Y, rect.Width, rect.Height, type, placeEntityIds);
            cnt++;
        }
        return true;
    }

    private bool GetRectangles(int freeLocationsCount, int requestedWidth, int requestedHeight, out Rectangle[] rectangles)
    {
        // min space
        int boxColCount = (int)Ceiling(Sqrt(freeLocationsCount));
        // Uses a square-ish grid with 100-wide columns and 30 margins. For 5 locations this gives
        // 3 columns, so colSpace is 3*100+4*30=420.
        int colSpace = boxColCount * 100 + (boxColCount + 1) * 30;// 30 margin

        if (colSpace > multi.Width)
        {
            rectangles = new Rectangle[] { };
            return false;
        }

        // Rounds up, so with 5 locations and 3 columns there are 2 rows and rowSpace is
        // 2*60+3*30=210.
        int boxRowCount = (freeLocationsCount + boxColCount - 1) / boxColCount;
        int rowSpace = boxRowCount * 60 + (boxRowCount + 1) * 30;// 30 margin
        if (rowSpace > multi.Height)
        {
            rectangles = new Rectangle[] { };
            return false;
        }

        // correct x and y
        box(ref requestedWidth, colSpace, ref requestedHeight, rowSpace);

        // create boxes
        var res = new List<Rectangle>();
        for (int i = 0; i < freeLocationsCount; i++)
        {
            // +30+50 offset
            int bx = requestedWidth + 30 + 50 + i % boxColCount * 130;
            // +30+30 offset
            int by = requestedHeight + 30 + 30 + i / boxColCount * 90;
            res.Add(new Rectangle(bx, by, 100, 60));
        }
        rectangles = res.ToArray();
        return true;
    }

    private void addLocation(Location l, Location parentEntityLocation, int x, int y, int width, int height, string type, HashSet<long> exceptComponentLocations)
    {
        if (l == null)
            throw new ArgumentNullException(nameof(l));
        // A location listed twice is skipped the second time, even though it still used up a
        // rectangle.
        if (exceptComponentLocations.Contains(l.Id))
            return;

        box(ref x, width, ref y, height);
        var cl = new LocationBookingButton(l)
        {
            AbsoluteWidth = width,
            AbsoluteHeight = height,
            Type = type
        };
        if (parentEntityLocation != null)
            cl.ButtonSettings.ParentEntityId = parentEntityLocation.Id;
        if (flLocations != null)
        {
            // With no date given, the booking state shown on the button is taken for the current
            // time.
            cl.UpdateBooking(date ?? DateTime.Now);
            flLocations.AddEntity(cl, x, y);
        }
        else
        {
            // required for correct printing at Multi print
            cl.ButtonSettings.X = x;
            cl.ButtonSettings.Y = y;
        }

        cl.ButtonSettings.CommitChanges();
        // Recording the id here keeps later calls that share the same set from placing the
        // location again.
        exceptComponentLocations.Add(l.Id);
    }

    private void box(ref int x, int width, ref int y, int height)
    {
        // Converts a centre to a top-left corner, keeps it from going below 0, and keeps the box
        // inside the plan size. A null plan size counts as 0.
        x = Max(x - width / 2, 0);
        x = Min(x, multi.Width.GetValueOrDefault() - width);

        y = Max(y - height / 2, 0);
        y = Min(y, multi.Height.GetValueOrDefault() - height);
    }
}
