/*
 * Renders a centered link-styled list-view cell that shows an arrow for how each row's operation
 * relates to other documents. It opens an operation chooser on click and a tooltip of related
 * documents on hover. Directions are looked up lazily: ObjectToString returns a placeholder and
 * may queue a background lookup. The lookup stores its result in a cache keyed by operation id,
 * then asks the list to redraw so the arrow replaces the placeholder. The click and hover handlers
 * act only on operations whose cached direction is non-null, so they do nothing until a lookup has
 * filled the cache. directionLock serializes lookups, while the dictionary itself guards cache
 * reads and writes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using Warehouse.AdvancedOperations;
using Warehouse.Component.ListView;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Component;

using Alignment        = Pango.Alignment;
using Cursor           = Gdk.Cursor;
using CursorType       = Gdk.CursorType;
using Rectangle        = Gdk.Rectangle;
using Color            = Gdk.Color;
using Point            = Gdk.Point;

internal sealed class RelatedDocumentsCell : CellText
{
    /// <summary>
    /// Created on the first hover over a row with a known direction and reused afterwards. It is
    /// destroyed and set to null on leave, or when a hover leaves it with no rows.
    /// </summary>
    private OperationTooltip tooltip;

    /// <summary>
    /// Held for the whole of each background lookup, so lookups run one at a time. ObjectToString
    /// also probes it to decide whether to queue another lookup.
    /// </summary>
    private readonly object directionLock = new object();

    /// <summary>
    /// Cache from operation id to looked-up direction. A stored null means the lookup found no
    /// direction, which differs from a missing key, meaning not looked up yet.
    /// </summary>
    private readonly Dictionary<long, TransformationDirection?> directions = new Dictionary<long, TransformationDirection?>();

    public RelatedDocumentsCell() : base(null)
    {
        this.Alignment = Alignment.Center;
        this.IsLinkButton = true;
    }

    /// <summary>
    /// Stores the model item for the row so ObjectToString can read it. An out-of-range row is
    /// rethrown as CellNotValidException carrying that row.
    /// </summary>
    public override void BindListItem(int row)
    {
        System.Collections.IList model = base.parentColumn.ParentListView.Model;
        try
        {
            boundObject = model[row];
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new CellNotValidException(row);
        }
    }

    public override string ObjectToString(CellPosition cell, object value)
    {
        // A non-null answer from the base request hook takes precedence over the computed arrow.
        string requested = TryObjectToStringRequest(cell, value);
        if (requested != null)
        {
            return requested;
        }
        Operation operation = (boundObject as Operation);
        if (operation == null)
        {
            return string.Empty;
        }
        TransformationDirection? direction;
        // Once cached, a null direction renders as empty text and any other direction renders as
        // its arrow string.
        if (TryGetCachedDirection(operation.Id, out direction))
        {
            if (direction == null)
            {
                return string.Empty;
            }
            return RelatedDocumentsHelper.GetArrowString(direction.Value);
        }
        // TryEnter followed at once by Exit only probes whether a lookup holds the lock right now.
        // If one does, nothing is queued and the placeholder is returned, and a later call tries
        // again.
        if (Monitor.TryEnter(directionLock))
        {
            Monitor.Exit(directionLock);
            // Id and type are copied into locals so the delegate does not read boundObject, which
            // later BindListItem calls replace.
            long operationId = operation.Id;
            OperationType operationType = operation.OperationType;
            DataHelper.FireAndForget(delegate{
                    TransformationDirection? transformationDirection;
                    lock (directionLock)
                    {
                        transformationDirection = RelatedDocumentsHelper.GetRelatedDocumentsDirection(operationType, operationId);
                    }
                    // The result is stored outside the lookup lock, and the list is redrawn so the
                    // cached arrow replaces the placeholder.
                    lock (directions)
                    {
                        directions[operationId] = transformationDirection;
                    }
                    this.parentColumn.ParentListView.QueueDrawIdle();
                });
        }
        // Placeholder text shown until the cache holds a direction for this operation.
        return StringResolver.ResolveString(-1290940968);
    }

    protected override void OnButtonPressEvent(CellButtonEventArgs o)
    {
        CellPosition cell = o.Cell;
        // Uses the event's row rather than boundObject, which holds whichever row was bound last.
        Operation operation = GetOperation(cell.Row);
        if (operation == null)
        {
            return;
        }
        TransformationDirection? value;
        // Clicks are ignored before the lookup finishes or when the lookup found no direction.
        if (!TryGetCachedDirection(operation.Id, out value) || value == null)
        {
            return;
        }
        SourceItemId sourceItemId = new SourceItemId(DbTable.Operation, null)
        {
            {
                DataField.OperationType,
                operation.OperationType
            },
            {
                DataField.OperationNumber,
                operation.Id
            }
        };
        // Only the first custom action implementing IEntityMenuAction is consulted. Without one,
        // or if it rejects this one-item selection, the click is ignored.
        IEntityMenuAction customAction = EntityActionsMenu.CustomActions.OfType<IEntityMenuAction>().FirstOrDefault();
        if (customAction == null || !customAction.AvailableForSelection(new List<SourceItemId>
        {
            sourceItemId
        }))
        {
            return;
        }
        this.parentColumn.ParentListView.ResetButtonPressState();
        BusinessDomain.FeedbackProvider.TrackEvent(StringResolver.ResolveString(-1290948116), StringResolver.ResolveString(-1290948126), StringResolver.ResolveString(-1290964251));
        // The chooser is disposed once Run returns.
        using (OperationChooser operationChooser = new OperationChooser(sourceItemId))
        {
            operationChooser.Run();
        }
    }

    protected override void OnLinkButtonEnter(CellPosition o)
    {
        ListView listView = base.parentColumn.ParentListView;
        Operation operation = GetOperation(o.Row);
        if (operation == null)
        {
            return;
        }
        TransformationDirection? value;
        if (!TryGetCachedDirection(operation.Id, out value) || value == null)
        {
            return;
        }
        if (this.tooltip == null)
        {
            this.tooltip = new OperationTooltip(listView);
        }
        // The reused tooltip is cleared and refilled with this operation's header and related
        // documents on each hover.
        this.tooltip.ClearDetailRows();
        this.tooltip.SetHeader(operation);
        // At most 10 related documents become rows. For example, 13 results give 10 rows plus a
        // note row for 13 - 10 = 3 more.
        List<OperationWrapper> list = RelatedDocumentsHelper.GetRelatedDocuments(operation.OperationType, operation.Id).ToList();
        int item = 0;
        foreach (OperationWrapper current in list.Take(10))
        {
            this.tooltip.AddOperationRow(current);
            item++;
        }
        if (list.Count > 10)
        {
            this.tooltip.AddNoteRow(list.Count - item);
        }
        bool hasDetailRows;
        hasDetailRows = this.tooltip.HasDetailRows();
        // With no rows the tooltip is destroyed instead of shown, so the next hover creates a
        // fresh one.
        if (hasDetailRows)
        {
            // Positioned at the cell one row below the hovered one.
            Point point = listView.GetCellPosition(o.Column, o.Row + 1);
            this.tooltip.SetPosition(listView, point);
            this.tooltip.SlowShow();
        }
        else
        {
            this.tooltip.Destroy();
            this.tooltip = null;
        }
        base.OnLinkButtonEnter(o);
    }

    protected override void OnLinkButtonLeave(CellPosition o)
    {
        OperationTooltip current = this.tooltip;
        if (current != null)
        {
            current.Destroy();
        }
        this.tooltip = null;
        base.OnLinkButtonLeave(o);
    }

    /// <summary>
    /// Returns null for a missing model, an out-of-range row, or an item that is not an Operation,
    /// so every handler can stop early on any of these.
    /// </summary>
    private Operation GetOperation(int row)
    {
        System.Collections.IList model = base.parentColumn.ParentListView.Model;
        if (model == null || row < 0 || row >= model.Count)
        {
            return null;
        }
        return (model[row] as Operation);
    }

    /// <summary>
    /// Reads the cache under its lock, as the lookups write to it from worker threads.
    /// </summary>
    private bool TryGetCachedDirection(long operationId, out TransformationDirection? direction)
    {
        lock (directions)
        {
            return directions.TryGetValue(operationId, out direction);
        }
    }
}
