/*
 * Lays out locations that have no floor-plan entity yet as a grid of 100x60 cells and saves an
 * entity for each. The public PlaceLocations collects the ids already used by location entities.
 * The private overload drops those items, GetItemsListPositions computes one cell centre per item,
 * and PutItemOnTouchScreen turns each centre into a clamped top-left corner. That step optionally
 * creates a button in the container, commits the entity and adds the id to the shared exclusion
 * set. FindOrCreateRootEntity separately supplies the LocationsGrid entity for a parent location,
 * and every bound check uses the size of the location passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.TouchScreen;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Entity = Warehouse.TouchScreen.Entity;

internal sealed class FloorPlanLayout
{
    /// <summary>
    /// Supplies the width and height that both the grid size check and every clamp compare against.
    /// </summary>
    private readonly EntityBase<Entity> _location;
    private readonly DateTime? _date;
    private readonly CustomDrawFlowLayout<LocationButton, Entity> _container;
    private readonly ButtonTheme _theme;

    public FloorPlanLayout(EntityBase<Entity> location, DateTime? date = null, CustomDrawFlowLayout<LocationButton, Entity> container = null, ButtonTheme theme = null)
    {
        _location = location;
        _date = date;
        _container = container;
        _theme = theme;
    }

    /// <summary>
    /// Find or create the first entity to be used as base for all child entities.
    /// </summary>
    public static Entity FindOrCreateRootEntity(Location location)
    {
        // Only an entity of type LocationsGrid whose parent matches the location's id counts as
        // the root.
        var id = location?.Id;
        var entity = Entity.Get(true)
            .FirstOrDefault(l => l.ParentEntityId == id && l.Type == Entity.Types.LocationsGrid);
        // When none exists, a new 2000x2000 grid is committed, so later calls find it instead of
        // creating another.
        if (entity == null)
        {
            entity = new Entity
            {
                Type = Entity.Types.LocationsGrid
            };
            if (location != null)
            {
                entity.ParentEntityId = location.Id;
            }
            entity.Width = 2000;
            entity.Height = 2000;
            entity.CommitChanges();
        }

        return entity;
    }

    public bool PlaceLocations(IEnumerable<Location> items, Location container, int width, int height, string itemType)
    {
        // Any location already referenced by a LocationGroup or Location entity counts as placed,
        // so repeated calls only lay out newcomers.
        var excludedIds = new HashSet<long>(Entity.Get(true)
            .Where(s => s.Type == Entity.Types.LocationGroup || s.Type == Entity.Types.Location)
            .Select(item => item.EntityId));

        return PlaceLocations(items, container, width, height, itemType, excludedIds);
    }

    /// <returns>False, if no free space or items or if such space is larger than the screen.</returns>
    private bool PlaceLocations(IEnumerable<Location> items, Location container, int width, int height, string itemType, HashSet<long> excludedIds)
    {
        var itemList = items.Where(fkb => !excludedIds.Contains(fkb.Id)).ToList();

        if (itemList.Count == 0) // skip cycle
        {
            return false;
        }
        

        /// X 30 X X
        ///   +----+
        ///   |    | 60
        ///   +----+
        /// 100

        if (!GetItemsListPositions(itemList.Count, width, height, out var positions))
        {
            return false;
        }
        
        // Positions were computed for the filtered list in the same order, so the counter pairs
        // each item with its own cell.
        var itemCounter = 0;

        foreach (var item in itemList)
        {
            var position = positions[itemCounter];
            // A location listed twice in items passes the filter twice but is placed only once,
            // because the first placement adds its id to excludedIds; its second cell stays empty.
            PutItemOnTouchScreen(item, container, position.X, position.Y, position.Width, position.Height, itemType, excludedIds);
            itemCounter++;
        }

        return true;
    }

    /// <summary>
    /// Treats x and y as the centre of the whole block. With 5 items: rowSize 3, rowWidth
    /// 3*100+4*30=420, 2 rows, columnHeight 2*60+3*30=210; if either exceeds the location's size,
    /// the method fails with an empty array.
    /// </summary>
    private bool GetItemsListPositions(int itemsCount, int x, int y, out Gdk.Rectangle[] positions)
    {
        var rowSize = (int)Math.Ceiling(Math.Sqrt(itemsCount));

        var rowWidth = rowSize * 100 + (rowSize + 1) * 30;

        // If the location has no width, this lifted comparison is false, so the check passes.
        if (rowWidth > _location.Width)
        {
            positions = new Gdk.Rectangle[0];
            return false;
        }

        // Integer ceiling of itemsCount / rowSize, that is, the number of rows.
        var height = (itemsCount + rowSize - 1) / rowSize;
        var columnHeight = height * 60 + (height + 1) * 30;

        if (columnHeight > _location.Height)
        {
            positions = new Gdk.Rectangle[0];
            return false;
        }

        // Moves the centre to the block's top-left corner and keeps the block inside the location;
        // with x=1000 and rowWidth 420, x becomes 790 unless that would cross the right edge.
        FittingDimensionsForItem(ref x, rowWidth, ref y, columnHeight);
        
        var tempArray = new List<Gdk.Rectangle>();
        
        for (var i = 0; i < itemsCount; i++)
        {
            // Each stored X,Y is a cell centre: a 30 margin plus half the 100 width (or half the
            // 60 height), stepping 130 across and 90 down. Item 4 of 5 sits in column 1, row 1,
            // giving x+210 and y+150.
            var positionX = x + 30 + 50 + i % rowSize * (100 + 30);
            var positionY = y + 30 + 30 + (i / rowSize) * (60 + 30);
            tempArray.Add(new Gdk.Rectangle(positionX, positionY, 100, 60));
        }

        positions = tempArray.ToArray();
        return true;
    }

    private void PutItemOnTouchScreen(Location location, Location parentLocation, int x, int y, int width, int height, string type, HashSet<long> excludedIds)
    {
        if (location == null)
            throw new ArgumentNullException(nameof(location));

        // Skips ids already placed, including those added earlier in the same pass.
        if (excludedIds.Contains(location.Id))
            return;

        // Turns the cell centre into a top-left corner clamped to the location, subtracting 50 and
        // 30 for a 100x60 cell.
        FittingDimensionsForItem(ref x, width, ref y, height);
        
        Entity entity;
        // With a container, a visible button is created and its ButtonSettings become the saved
        // entity; without one, only a bare entity carrying the location id and position is
        // committed.
        if (_container != null)
        {
            var button = new LocationButton(_container, location)
            {
                AbsoluteWidth = width,
                AbsoluteHeight = height,
                Type = type,
                Theme = _theme
            };

            // Status is evaluated for the constructor's date, or for the current time when none
            // was given.
            button.UpdateStatus(_date ?? DateTime.Now);

            _container.AddEntity(button, x, y);
            entity = button.ButtonSettings;
        }
        else
        {
            entity = new Entity
            {
                Width = width,
                Height = height,
                Type = type,
                EntityId = location.Id,
                X = x,
                Y = y
            };
        }

        if (parentLocation != null)
        {
            entity.ParentEntityId = parentLocation.Id;
        }

        entity.CommitChanges();

        // Recording the id here is what keeps the same location from being placed twice.
        excludedIds.Add(location.Id);
    }
    
    private void FittingDimensionsForItem(ref int initialPositionX, int itemWidth, ref int initialPositionY, int itemHeight)
    {
        initialPositionX = Math.Max(initialPositionX - itemWidth / 2, 0);
        initialPositionX = Math.Min(initialPositionX, _location.Width.GetValueOrDefault() - itemWidth);

        initialPositionY = Math.Max(initialPositionY - itemHeight / 2, 0);
        initialPositionY = Math.Min(initialPositionY, _location.Height.GetValueOrDefault() - itemHeight);
    }
}
