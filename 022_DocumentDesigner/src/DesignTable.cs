/*
 * Keeps a designer table's column templates and its preview rows in step, in both directions.
 * TrackObject and TrackList walk the object tree and subscribe property and list handlers on
 * everything inside a cell or column; each change records changedObject and signals a debouncer,
 * whose callback SynchronizeTemplates copies the edited cell's content and style back into the
 * matching column template. In the other direction, RefreshDesignStructure rebuilds the header,
 * five sample item rows and the footer from the templates whenever structureDirty is set and
 * QueueAllocateDown runs. suppressSync stops the handlers from reacting to the table's own
 * rewrites, and designDataLock keeps sync and refresh from running at the same time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Business.Documents;
using Table = Warehouse.Component.Documenting.Table;
using TextBox = Warehouse.Component.Documenting.TextBox;
using Warehouse.DocumentDesigner;

internal sealed class DesignTable : Table, IDocumentPage
{
    /// <summary>
    /// Set while this table rewrites its own templates or rows, so the change handlers ignore those
    /// edits instead of starting another sync.
    /// </summary>
    private bool suppressSync;
    /// <summary>
    /// The last object reported by a change handler; only the latest one before the debouncer fires
    /// is used, and SynchronizeTemplates walks up its Parent chain.
    /// </summary>
    private FormObject changedObject;
    /// <summary>
    /// The focus fields are filled by SynchronizeTemplates with the template object the user was
    /// editing and its row type, row, column and template index. RefreshRowCells uses them to pass
    /// that object to the one matching cell.
    /// </summary>
    private FormObject focusedTemplateObject;
    private TableRowType focusedRowType;
    /// <summary>
    /// Each change handler sets this to -1, so no row counts as focused until a sync records a new
    /// one.
    /// </summary>
    private int focusedRowIndex;
    private int focusedColumnIndex;
    private int focusedTemplateIndex;
    /// <summary>
    /// Created on first use by GetDebouncer.
    /// </summary>
    private DebounceHelper syncDebouncer;
    /// <summary>
    /// Maps each subscribed style to the object a change of it stands for; StylePropertyChanged
    /// indexes it directly, so every style hooked to that handler needs an entry.
    /// </summary>
    private readonly Dictionary<ObjectStyle, FormObject> styleOwners = new Dictionary<ObjectStyle, FormObject>();
    /// <summary>
    /// Maps each watched template or child list to its owning column or container;
    /// TemplateListChanged uses it to find changedObject.
    /// </summary>
    private readonly Dictionary<BindList<FormObject>, FormObject> templateOwners = new Dictionary<BindList<FormObject>, FormObject>();
    /// <summary>
    /// Starts true so that the first QueueAllocateDown builds the preview rows.
    /// </summary>
    private bool structureDirty = true;
    private readonly object designDataLock = new object();

    public event EventHandler<TableRowEventArgs> ColumnTemplateChanged;

    public DesignTable()
    {
        CreateDefaultStructure();
    }

    /// <summary>
    /// Clone passes false so that CopyDataTo fills an empty table. Each column's three styles are
    /// then wired to StylePropertyChanged and mapped to the column.
    /// </summary>
    public DesignTable(bool createDefault)
    {
        if (createDefault)
        {
            CreateDefaultStructure();
        }
        foreach (TableColumn column in this.columns)
        {
            SubscribeColumnStyles(column);
            styleOwners[column.HeaderStyle] = column;
            styleOwners[column.ItemStyle] = column;
            styleOwners[column.FooterStyle] = column;
        }
    }

    /// <summary>
    /// The base constructor loads the table from XML; the loaded columns are then wired in the same
    /// way as in the other constructor.
    /// </summary>
    public DesignTable(XElement element, BindableFieldsContainer fields) : base(element, fields)
    {
        foreach (TableColumn column in this.columns)
        {
            SubscribeColumnStyles(column);
            styleOwners[column.HeaderStyle] = column;
            styleOwners[column.ItemStyle] = column;
            styleOwners[column.FooterStyle] = column;
        }
    }

    /// <summary>
    /// Callers can lock on this so their edits do not interleave with SynchronizeTemplates or
    /// RefreshDesignStructure, which both hold it.
    /// </summary>
    public object DesignDataModificationLock => designDataLock;

    public override string SourceTable
    {
        get
        {
            return base.SourceTable;
        }
        set
        {
            // Assigning the current value returns early, so it does not wipe the design.
            if (base.SourceTable == value)
            {
                return;
            }
            base.SourceTable = value;
            this.columns.Clear();
            // Also cleaning rows children.
            foreach (var row in this.rows.OfType<FormDrawableContainer>())
            {
                row.Children.Clear();
            }
            this.rows.Clear();
            // Without a source table, the header and footer are dropped and a placeholder column
            // and row are rebuilt. With one, only a default column is added, and the rows are left
            // for RefreshDesignStructure to build.
            if (string.IsNullOrEmpty(base.SourceTable))
            {
                base.Header = null;
                base.Footer = null;
                CreateDefaultStructure();
                return;
            }
            AddDefaultColumn();
        }
    }

    public override bool AutoColumns
    {
        get
        {
            return base.AutoColumns;
        }
        set
        {
            // Compares against the backing field. Turning auto columns off adds a default column
            // and row; turning it on leaves columns to RefreshDesignStructure.
            if (autoColumns == value)
            {
                return;
            }
            base.AutoColumns = value;
            if (!autoColumns)
            {
                CreateDefaultStructure();
            }
        }
    }

    /// <summary>
    /// Creates the debouncer only once, with SynchronizeTemplates as its callback and 300 as its
    /// interval.
    /// </summary>
    private DebounceHelper GetDebouncer()
    {
        return syncDebouncer ?? (syncDebouncer = new GtkDebounceHelper(SynchronizeTemplates, 300));
    }

    /// <summary>
    /// count is the target total of rows, not the number to add. For example, with 2 rows and count
    /// 5, three rows are added; a count at or below the current total adds nothing. Each new row
    /// gets cells for the current columns and the table's inner vertical border.
    /// </summary>
    public void AddRows(int count)
    {
        using (var designScope = new DesignScope())
        {
            for (int i = this.Rows.Count; i < count; i++)
            {
                var row = DocumentHelper.FormObjectCreator.CreateRow(this.Columns, bindableFields);
                this.Rows.Add(row);
                if (this.Style.InnerVerticalBorder != null)
                {
                    row.Style.InnerVerticalBorder = this.Style.InnerVerticalBorder;
                }

                row.Style.RelativeWidth = row.Style.RelativeHeight = 100;
            }
        }
    }

    /// <summary>
    /// count is the target total of columns, as in AddRows. A header textbox is added only while a
    /// header is shown, and a footer textbox only when the footer exists and the source table has
    /// one. Each textbox then replaces the column as owner of its style, so a style edit syncs from
    /// that textbox.
    /// </summary>
    public void AddColumns(int count, bool createCells)
    {
        using (var designScope = new DesignScope())
        {
            for (int i = this.Columns.Count; i < count; i++)
            {
                var column = new TableColumn();
                styleOwners[column.HeaderStyle] = column;
                styleOwners[column.FooterStyle] = column;
                if ((object) this.header != null && this.HasHeader)
                {
                    TextBox textBox = DocumentHelper.FormObjectCreator.CreateTextBox();
                    column.HeaderTemplate.Add(textBox);
                    styleOwners[column.HeaderStyle] = textBox;
                }
                TextBox itemTextBox = DocumentHelper.FormObjectCreator.CreateTextBox();
                column.ItemTemplate.Add(itemTextBox);
                styleOwners[column.ItemStyle] = itemTextBox;
                if ((object) this.footer != null && this.SourceTableHasFooter)
                {
                    TextBox footerTextBox = DocumentHelper.FormObjectCreator.CreateTextBox();
                    column.FooterTemplate.Add(footerTextBox);
                    styleOwners[column.FooterStyle] = footerTextBox;
                }
                // Cells are added to the existing rows before the column joins Columns, so every
                // row already has a cell for it when listeners react to the new column.
                if (createCells)
                {
                    foreach (var row in this.Rows.OfType<TableRow>())
                    {
                        var cell = row.CreateCell(column, row.BindableFields, TableRowType.Item, null, 0);
                        cell.Style.RelativeWidth = cell.Style.RelativeHeight = 100;
                    }
                }
                this.Columns.Add(column);
                TrackObject(column, true, 20);
                SubscribeColumnStyles(column);
            }
        }
    }

    /// <summary>
    /// Routes the column's three style changes to StylePropertyChanged; the owners of these styles
    /// must already be in styleOwners.
    /// </summary>
    private void SubscribeColumnStyles(TableColumn column)
    {
        column.HeaderStyle.PropertyChanged += StylePropertyChanged;
        column.ItemStyle.PropertyChanged += StylePropertyChanged;
        column.FooterStyle.PropertyChanged += StylePropertyChanged;
    }

    /// <summary>
    /// The header, footer and structure rebuilds of the base class run inside a DesignScope, like
    /// the other structural edits in this class.
    /// </summary>
    protected override void CreateHeader(BindableFieldsContainer fields)
    {
        using (var designScope = new DesignScope())
        {
            base.CreateHeader(fields);
        }
    }

    protected override void CreateFooter(BindableFieldsContainer fields)
    {
        using (var designScope = new DesignScope())
        {
            base.CreateFooter(fields);
        }
    }

    protected override void RefreshStructure(BindableFieldsContainer fields)
    {
        using (var designScope = new DesignScope())
        {
            base.RefreshStructure(fields);
        }
    }

    /// <summary>
    /// Any property change marks the preview as stale, so the next QueueAllocateDown rebuilds it.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName)
    {
        structureDirty = true;
        base.OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Tracks added objects and untracks removed ones before the base handling, and marks the
    /// structure as stale.
    /// </summary>
    protected override void OnChildObjectsListChanged(object sender, ListChangedEventArgs args)
    {
        structureDirty = true;
        ChildListChanged(sender, args);
        base.OnChildObjectsListChanged(sender, args);
    }

    /// <summary>
    /// An added item is read from the sender list at NewIndex. A deleted item is no longer in the
    /// list, so it comes from the DeletedObject of the event args. Other change types are ignored.
    /// </summary>
    private void ChildListChanged(object sender, ListChangedEventArgs args)
    {
        switch (args.ListChangedType)
        {
            case ListChangedType.ItemAdded:
                TrackObject((FormObject) ((IList) sender)[args.NewIndex], true, 20);
                break;
            case ListChangedType.ItemDeleted:
                TrackObject((FormObject) ((CustomListChangedEventArgs) args).DeletedObject, false, 20);
                break;
        }
    }

    /// <summary>
    /// depthLimit starts at 20 at each call site and drops by one per nested list. A tree deeper
    /// than that makes this method throw instead of recursing further.
    /// </summary>
    private void TrackObject(FormObject formObject, bool track, int depthLimit)
    {
        if (depthLimit < 0)
        {
            throw new Exception(StringDecoder.Decode(-653588009));
        }
        // Nested tables other than this one are skipped, along with all of their content.
        if (formObject is Table && (object) formObject != this)
        {
            return;
        }
        bool insideCellOrColumn = IsInsideCellOrColumn(formObject);
        if (insideCellOrColumn)
        {
            // Handlers are always removed first, so tracking the same object twice does not
            // subscribe it twice. Objects outside any cell or column get no property handlers, but
            // their child lists are still walked.
            formObject.PropertyChanged -= ObjectPropertyChanged;
            ObjectStyle style = formObject.Style;
            if (style != null)
            {
                style.PropertyChanged -= StylePropertyChanged;
                if (track)
                {
                    formObject.PropertyChanged += ObjectPropertyChanged;
                    style.PropertyChanged += StylePropertyChanged;
                    styleOwners[style] = formObject;
                }
                else
                {
                    styleOwners.Remove(style);
                }
            }
        }
        // A container's child list counts as a template list only when the container is itself
        // inside a cell or column. A column's three template lists always count.
        if (formObject is FormDrawableContainer formDrawableContainer)
        {
            TrackList(formDrawableContainer.Children, formDrawableContainer, track, insideCellOrColumn, depthLimit);
        }
        if (formObject is TableColumn tableColumn)
        {
            TrackList(tableColumn.HeaderTemplate, tableColumn, track, true, depthLimit);
            TrackList(tableColumn.ItemTemplate, tableColumn, track, true, depthLimit);
            TrackList(tableColumn.FooterTemplate, tableColumn, track, true, depthLimit);
        }
    }

    /// <summary>
    /// ChildListChanged is attached to every tracked list, so objects added later get tracked too.
    /// Template lists also get TemplateListChanged and an owner entry; untracking removes both. The
    /// children are then tracked with one less depth, for example column 20, template textbox 19,
    /// its children 18.
    /// </summary>
    private void TrackList(BindList<FormObject> list, FormObject owner, bool track, bool trackTemplate, int depthLimit)
    {
        if (list == null)
        {
            return;
        }
        list.ListChanged -= ChildListChanged;
        if (track)
        {
            list.ListChanged += ChildListChanged;
        }
        if (trackTemplate)
        {
            list.ListChanged -= TemplateListChanged;
            if (track)
            {
                templateOwners[list] = owner;
                list.ListChanged += TemplateListChanged;
            }
            else
            {
                templateOwners.Remove(list);
            }
        }
        foreach (FormObject child in list)
        {
            TrackObject(child, track, depthLimit - 1);
        }
    }

    /// <summary>
    /// The column is added first because AddDefaultRow builds its only cell against columns[0].
    /// </summary>
    private void CreateDefaultStructure()
    {
        using (var designScope = new DesignScope())
        {
            AddDefaultColumn();
            AddDefaultRow();
        }
    }

    /// <summary>
    /// Creates one data row with a single cell for the first column, full relative size, and the
    /// table's inner vertical border when one is set.
    /// </summary>
    private void AddDefaultRow()
    {
        TableRow row = new DataTableRow();
        if (style.InnerVerticalBorder.HasValue)
        {
            row.Style.InnerVerticalBorder = style.InnerVerticalBorder;
        }
        row.Style.RelativeWidth = row.Style.RelativeHeight = 100;
        TableCell tableCell = row.CreateCell(columns[0], bindableFields, TableRowType.Item, null, 0);
        tableCell.Style.RelativeWidth = tableCell.Style.RelativeHeight = 100;
        rows.Add(row);
    }

    /// <summary>
    /// Adds one column whose header, item and footer templates each hold a placeholder textbox.
    /// </summary>
    private void AddDefaultColumn()
    {
        TableColumn tableColumn;
        columns.Add(tableColumn = new TableColumn());
        tableColumn.HeaderTemplate.Add(new PlaceholderTextBox());
        tableColumn.ItemTemplate.Add(new PlaceholderTextBox());
        tableColumn.FooterTemplate.Add(new PlaceholderTextBox());
    }

    /// <summary>
    /// Column additions and removals also go through OnChildObjectsListChanged, so columns are
    /// tracked and the structure is marked stale.
    /// </summary>
    protected override void ColumnsListChanged(object sender, ListChangedEventArgs args)
    {
        base.ColumnsListChanged(sender, args);
        this.OnChildObjectsListChanged(sender, args);
    }

    /// <summary>
    /// A template list edit is reported as a change of the list's owner.
    /// </summary>
    private void TemplateListChanged(object sender, ListChangedEventArgs args)
    {
        if (IsSyncSuppressed())
        {
            return;
        }
        focusedRowIndex = -1;
        changedObject = templateOwners[(BindList<FormObject>) sender];
        GetDebouncer().Signal();
    }

    /// <summary>
    /// The three change handlers share one pattern: ignore the change when sync is suppressed,
    /// clear the focused row, record the changed object and signal the debouncer.
    /// </summary>
    private void ObjectPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (IsSyncSuppressed())
        {
            return;
        }
        focusedRowIndex = -1;
        changedObject = (FormObject) sender;
        GetDebouncer().Signal();
    }

    /// <summary>
    /// A style change is reported as a change of the object that owns the style, taken from
    /// styleOwners.
    /// </summary>
    private void StylePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (IsSyncSuppressed())
        {
            return;
        }
        focusedRowIndex = -1;
        changedObject = styleOwners[(ObjectStyle) sender];
        GetDebouncer().Signal();
    }

    /// <summary>
    /// Checks the object itself and then each ancestor through Parent.
    /// </summary>
    private static bool IsInsideCellOrColumn(FormObject formObject)
    {
        for (FormObject current = formObject; current != null; current = current.Parent)
        {
            if (current is TableCell || current is TableColumn)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks up from changedObject and remembers the nearest cell and row. For example, an edit to
    /// a textbox in the cell of column 2 of an item row leads to that cell (ParentPosition 2), then
    /// its row, then a bound DesignTable. There column 2's item style and template are replaced
    /// from the cell. A column reached directly only triggers a refresh of its table.
    /// </summary>
    private void SynchronizeTemplates()
    {
        lock (designDataLock)
        {
            using (var designScope = new DesignScope())
            {
                FormObject formObject = changedObject;
                TableCell tableCell = null;
                TableRow tableRow = null;
                while (formObject != null)
                {
                    if (formObject is TableCell cell)
                    {
                        tableCell = cell;
                        formObject = cell.Parent;
                        continue;
                    }
                    if (formObject is TableRow row)
                    {
                        tableRow = row;
                        formObject = row.Parent;
                        continue;
                    }
                    // The edit sits in a column template rather than a preview cell. The owning
                    // bound table is marked dirty and reallocated with sync suppressed, and the
                    // walk goes on above that table.
                    if (formObject is TableColumn column)
                    {
                        DesignTable columnTable = column.Parent as DesignTable;
                        if (!string.IsNullOrEmpty(columnTable?.SourceTable))
                        {
                            columnTable.suppressSync = true;
                            columnTable.structureDirty = true;
                            columnTable.QueueAllocateDown();
                            columnTable.OnPropertyChanged(StringDecoder.Decode(-653587980));
                            columnTable.suppressSync = false;
                            formObject = columnTable.Parent;
                            continue;
                        }
                    }
                    DesignTable table = formObject as DesignTable;
                    // A bound table can only be synced once both a row and a cell were met below
                    // it.
                    if (!string.IsNullOrEmpty(table?.SourceTable) && tableRow != null && tableCell != null)
                    {
                        table.suppressSync = true;
                        table.structureDirty = true;
                        int parentPosition = tableCell.ParentPosition;
                        // The cell style is copied into the column style by round-tripping through
                        // its string form.
                        ObjectStyle relColumnStyle = (ObjectStyle) tableCell.Style.Clone();
                        TableRowType rowType;
                        BindList<FormObject> bindList;
                        if (tableRow == table.header)
                        {
                            bindList = table.columns[parentPosition].HeaderTemplate;
                            table.columns[parentPosition].HeaderStyle.LoadFromString(relColumnStyle.ToString());
                            rowType = TableRowType.Header;
                        }
                        else if (tableRow == table.footer)
                        {
                            bindList = table.columns[parentPosition].FooterTemplate;
                            table.columns[parentPosition].FooterStyle.LoadFromString(relColumnStyle.ToString());
                            rowType = TableRowType.Footer;
                        }
                        else
                        {
                            bindList = table.columns[parentPosition].ItemTemplate;
                            table.columns[parentPosition].ItemStyle.LoadFromString(relColumnStyle.ToString());
                            // Item rows lie between an optional header at index 0 and an optional
                            // footer at the end. For example, with 7 rows including a header and
                            // footer, rows 1 to 5 get the cell style.
                            int firstItemRow = table.Header == null ? 0 : 1, lastItemRow = table.Rows.Count;
                            if (table.Footer != null)
                            {
                                lastItemRow--;
                            }
                            for (int i = firstItemRow; i < lastItemRow; i++)
                            {
                                if (table.Rows[i] is TableRow itemRow)
                                {
                                    (itemRow.Children[parentPosition] as TableCell)?.Style.LoadFromString(relColumnStyle.ToString());
                                }
                            }

                            rowType = TableRowType.Item;
                        }

                        // The template is rebuilt from clones of the cell's template. suppressSync
                        // stays set, so the Clear and Add calls do not trigger another sync.
                        bindList.Clear();
                        for (int templateIndex = 0; templateIndex < tableCell.Template.Count; templateIndex++)
                        {
                            var firstObj = tableCell.Template[templateIndex];
                            // The clone whose object lies on the changed object's line of ancestry
                            // marks the position that gets focus after the next rebuild.
                            if (firstObj.IsDescendantOf(changedObject) || changedObject.IsDescendantOf(firstObj))
                            {
                                table.focusedRowType = rowType;
                                table.focusedRowIndex = tableRow.ParentPosition;
                                table.focusedColumnIndex = tableCell.ParentPosition;
                                table.focusedTemplateIndex = templateIndex;
                                table.focusedTemplateObject = firstObj;
                            }
                            var clone = (FormObject) firstObj.Clone();
                            // The clone is untracked before it is added and tracked again after,
                            // so tracking runs with the clone already placed in the template list.
                            table.TrackObject(clone, false, 20);
                            bindList.Add(clone);
                            table.TrackObject(clone, true, 20);
                        }
                        table.OnColumnTemplateChanged(parentPosition, rowType);
                        table.QueueAllocateDown();
                        table.suppressSync = false;
                        // The row and cell are reset so that an enclosing table needs its own cell
                        // and row before it syncs.
                        tableRow = null;
                        tableCell = null;
                    }
                    formObject = formObject.Parent;
                }
            }
        }
    }

    /// <summary>
    /// Sync stays suppressed while the template loads. When the element carries a particular
    /// attribute whose value is a key of fields, that entry is set to true before the base builds
    /// the template.
    /// </summary>
    public override void CreateFormTemplate(XElement element, BindableFieldsContainer fields)
    {
        suppressSync = true;
        XAttribute xattribute = element.Attribute(StringDecoder.Decode(-653588094));
        if (!string.IsNullOrEmpty(xattribute?.Value) && fields.ContainsKey(xattribute.Value))
        {
            fields[xattribute.Value] = true;
        }
        base.CreateFormTemplate(element, fields);
        RefreshDesignStructure();
        suppressSync = false;
    }

    /// <summary>
    /// Rebuilds the preview only when it is stale and no reallocation pass is running, then lets
    /// the base queue the allocation.
    /// </summary>
    public override void QueueAllocateDown(bool e = false)
    {
        if (!FormDrawableObject.reAllocating && structureDirty)
        {
            RefreshDesignStructure();
        }
        base.QueueAllocateDown(e);
    }

    public void CreateDesignHeader()
    {
        // With auto columns, the columns are dropped and the base RefreshStructure regenerates
        // them.
        if (autoColumns)
        {
            columns.Clear();
            RefreshStructure(bindableFields);
            return;
        }
        // Only columns with an empty header template get a placeholder: a translated label, a
        // fixed separator and the column index, such as the label then "0" for the first column.
        for (int i = 0; i < columns.Count; i++)
        {
            TableColumn tableColumn = columns[i];
            if (tableColumn.HeaderTemplate.Count != 0)
            {
                continue;
            }
            tableColumn.HeaderTemplate.Add(new PlaceholderTextBox
            {
                Text = Translator.GetString(StringDecoder.Decode(-653588059)) + StringDecoder.Decode(-653588048) + i
            });
        }
        CreateHeader(bindableFields);
    }

    /// <summary>
    /// Works like CreateDesignHeader, but for footer templates.
    /// </summary>
    public void CreateDesignFooter()
    {
        if (autoColumns)
        {
            columns.Clear();
            RefreshStructure(bindableFields);
            return;
        }
        for (int i = 0; i < columns.Count; i++)
        {
            TableColumn tableColumn = columns[i];
            if (tableColumn.FooterTemplate.Count != 0)
            {
                continue;
            }
            tableColumn.FooterTemplate.Add(new PlaceholderTextBox
            {
                Text = Translator.GetString(StringDecoder.Decode(-653588152)) + StringDecoder.Decode(-653588048) + i
            });
        }
        CreateFooter(bindableFields);
    }

    private void RefreshDesignStructure()
    {
        lock (designDataLock)
        {
            using (var designScope = new DesignScope())
            {
                // Returns before setting suppressSync or clearing structureDirty when no source
                // table is set.
                if (string.IsNullOrEmpty(SourceTable))
                {
                    return;
                }
                suppressSync = true;
                if (autoColumns)
                {
                    // With auto columns and no columns, five columns are generated. Their header
                    // and field text come from a format string with a number from 1 to 5.
                    if (columns.Count == 0)
                    {
                        columns.Clear();
                        for (int i = 0; i < 5; i++)
                        {
                            string text = string.Format(StringDecoder.Decode(-653588153), i + 1);
                            TableColumn tableColumn = new TableColumn(text, text);
                            columns.Add(tableColumn);
                        }
                    }
                    if (header != null)
                    {
                        header.Selectable = false;
                    }
                }
                // The order matters: the header goes in at index 0 first, the item rows count on
                // it, and the footer is appended last.
                RefreshHeaderRow();
                RefreshItemRows();
                RefreshFooterRow();
                structureDirty = false;
                suppressSync = false;
            }
        }
    }

    private void RefreshHeaderRow()
    {
        // All returns true for an empty column list, so a table without columns loses its header.
        if (columns.All(column => column.HeaderTemplate.Count <= 0))
        {
            HasHeader = false;
        }
        if (header == null || !HasHeader)
        {
            return;
        }
        if (!rows.Contains(header))
        {
            rows.Insert(0, header);
        }
        RefreshRowCells(header, TableRowType.Header);
    }

    private void RefreshItemRows()
    {
        // The loop always covers five item positions after the optional header. For example, with
        // rows [header, footer], footerRows is 1, and rows are inserted at indexes 1 to 5 ahead of
        // the footer. Existing rows in those positions are reused, and extra rows past them are
        // left in place.
        int footerRows = rows.Contains(footer) ? 1 : 0, firstItemRow = HasHeader ? 1 : 0;
        for (int i = firstItemRow; i < 5 + (HasHeader ? 1 : 0); i++)
        {
            TableRow tableRow;
            if (i < rows.Count - footerRows)
            {
                tableRow = (TableRow) rows[i];
            }
            else
            {
                tableRow = new DataTableRow();
                rows.Insert(i, tableRow);
            }
            // Each item row takes the table's item style, then its border and full relative size
            // are applied again on top.
            tableRow.Style.LoadFromString(ItemStyle.ToString());
            RefreshRowCells(tableRow, TableRowType.Item);
            if (Style.InnerVerticalBorder.HasValue)
            {
                tableRow.Style.InnerVerticalBorder = Style.InnerVerticalBorder;
            }
            tableRow.Style.RelativeWidth = tableRow.Style.RelativeHeight = 100;
        }
    }

    private void RefreshFooterRow()
    {
        // The footer is appended only when it exists and the source table has one.
        if (footer != null && SourceTableHasFooter)
        {
            if (!rows.Contains(footer))
            {
                rows.Add(footer);
            }
            RefreshRowCells(footer, TableRowType.Footer);
        }
    }

    /// <summary>
    /// Each cell gets a fresh fields container copied from the table's bindableFields. The focused
    /// template object goes only to the cell that matches the recorded focus.
    /// </summary>
    private void RefreshRowCells(TableRow row, TableRowType rowType)
    {
        bool isFocusedRow = rowType == focusedRowType && row.ParentPosition == focusedRowIndex;
        for (int i = 0; i < columns.Count; i++)
        {
            var tableColumn = columns[i];
            var container = new BindableFieldsContainer(bindableFields);
            bool isFocusedCell = isFocusedRow && i == focusedColumnIndex;
            TableCell tableCell;
            if (i < row.Children.Count)
            {
                tableCell = (TableCell) row.Children[i];
                // An existing cell is untracked while InitializeCell rebuilds it, then tracked
                // again so its new children get handlers.
                TrackObject(tableCell, false, 20);
                row.InitializeCell(tableCell, tableColumn, container, rowType, isFocusedCell ? focusedTemplateObject : null, focusedTemplateIndex);
                TrackObject(tableCell, true, 20);
            }
            else
            {
                tableCell = row.CreateCell(tableColumn, container, rowType, isFocusedCell ? focusedTemplateObject : null, focusedTemplateIndex);
            }
            var textboxes = FormDrawableContainer.GetTextBoxes(tableCell.Children);
            switch (rowType)
            {
                case TableRowType.Header:
                    FillHeaderCells(tableColumn, container, textboxes);
                    OnColumnTemplateChanged(i, TableRowType.Header);
                    break;
                case TableRowType.Item:
                    FillItemCells(tableColumn, row.ParentPosition, container, textboxes);
                    // ColumnTemplateChanged fires for every header and footer cell, but for item
                    // rows only on the first item row, once per column.
                    if (row.ParentPosition != (HasHeader ? 1 : 0))
                    {
                        continue;
                    }
                    OnColumnTemplateChanged(i, TableRowType.Item);
                    break;
                case TableRowType.Footer:
                    FillFooterCells(tableColumn, container, textboxes);
                    OnColumnTemplateChanged(i, TableRowType.Footer);
                    break;
            }
        }
    }

    /// <summary>
    /// Pairs cell and template textboxes by position, up to the shorter list. Empty text is
    /// replaced by a translated default label in both.
    /// </summary>
    private void FillHeaderCells(TableColumn column, BindableFieldsContainer fields, IList<TextBox> cellTextBoxes)
    {
        var textBoxes = FormDrawableContainer.GetTextBoxes(column.HeaderTemplate);
        for (int i = 0; i < cellTextBoxes.Count && i < textBoxes.Count; i++)
        {
            textBoxes[i].RefreshBoundFields(fields);
            cellTextBoxes[i].Text = textBoxes[i].Text;
            if (string.IsNullOrEmpty(cellTextBoxes[i].Text))
            {
                cellTextBoxes[i].Text = Translator.GetString(StringDecoder.Decode(-653588059));
                textBoxes[i].Text = Translator.GetString(StringDecoder.Decode(-653588059));
            }
        }
    }

    /// <summary>
    /// Builds sample text for each cell textbox from a column title and the row index. The title
    /// comes from SourceField, capitalized and trimmed with a limit of 15, or from the first
    /// character of a translated string when the textbox is unbound. An empty field name uses a
    /// translated fallback, and auto columns use fixed text instead of the title.
    /// </summary>
    private void FillItemCells(TableColumn column, int? rowIndex, BindableFieldsContainer fields, IList<TextBox> cellTextBoxes)
    {
        List<TextBox> list = null;
        for (int i = 0; i < cellTextBoxes.Count; i++)
        {
            var textBox = cellTextBoxes[i];
            string fieldName;
            if (textBox.SourceField == null)
            {
                char placeholder = Translator.GetString(StringDecoder.Decode(-653588006))[0];
                fieldName = placeholder.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                fieldName = textBox.SourceField;
            }
            string columnTitle = fieldName == string.Empty ? Translator.GetString(StringDecoder.Decode(-653587736)) : Str.Trim(Str.ToFirstUpper(fieldName), 15, true);
            string text = string.Format(StringDecoder.Decode(-653588116), autoColumns ? StringDecoder.Decode(-653588099) : columnTitle, rowIndex);
            if (textBox.SourceField == null)
            {
                textBox.BindableFields = fields;
            }
            else
            {
                bool isDataBound = false;
                string name = null;
                bool inTable = textBox.IsInDataBoundTable(ref isDataBound, ref name);
                object fieldValue = null;
                // When the textbox sits in a data-bound table whose bound value is a non-string
                // collection, its item type is searched for a static public member mapped to this
                // report field. That member's value replaces the sample text.
                if (inTable & isDataBound && textBox.BindableFields.TryGetValue(name, ref fieldValue) && fieldValue != null && !(fieldValue is string))
                {
                    // Finds the generic IEnumerable the value implements and takes its item type;
                    // for example, a List of items yields the item class.
                    var itemType = fieldValue.GetType().GetInterface(typeof(IEnumerable<>).FullName)?.GetGenericArguments().Last();
                    if (itemType != null && itemType != typeof(string))
                    {
                        var val = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(property => property.PropertyType == typeof(string) || property.PropertyType.GetInterface(typeof(IEnumerable).FullName) == null).SelectMany(property => property.GetCustomAttributes<FormMemberMappingAttribute>(true).Select(mapping => new FormMember(property, mapping))).FirstOrDefault(member => member?.ReportField == textBox.SourceField && member?.IsStatic == true)?.GetValue(null)?.ToString();
                        if (val != null)
                        {
                            text = val;
                        }
                    }
                }
                // A bound textbox is refreshed from a copy of fields in which its own field holds
                // the sample text, so the shared container is left unchanged.
                textBox.RefreshBoundFields(new BindableFieldsContainer(fields)
                {
                    [textBox.SourceField] = text
                });
            }
            // The item template textboxes are fetched once and matched to cell textboxes by index.
            if (list == null)
            {
                list = FormDrawableContainer.GetTextBoxes(column.ItemTemplate);
            }
            if (i < list.Count)
            {
                // A template textbox gets the title wrapped in a fixed prefix and suffix as its
                // field value, and as its text only when its text is blank.
                string templateText = StringDecoder.Decode(-653588212) + (autoColumns ? StringDecoder.Decode(-653588099) : columnTitle) + StringDecoder.Decode(-653588220);
                var itemTextBox = list[i];
                var templateFields = new BindableFieldsContainer(fields);
                if (itemTextBox.SourceField != null)
                {
                    templateFields[itemTextBox.SourceField] = templateText;
                }

                itemTextBox.BindableFields = templateFields;
                if (itemTextBox.SourceField != null && string.IsNullOrWhiteSpace(itemTextBox.Text))
                {
                    itemTextBox.Text = templateText;
                }
            }
            // Textboxes left without text get full relative width and height.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Style.RelativeWidth = textBox.Style.RelativeHeight = 100;
            }
        }
    }

    /// <summary>
    /// Iterates the footer template's textboxes and copies each one's refreshed text into the cell
    /// textbox at the same index. Empty text becomes a translated default in both.
    /// </summary>
    private static void FillFooterCells(TableColumn column, BindableFieldsContainer fields, IList<TextBox> cellTextBoxes)
    {
        var textBoxes = FormDrawableContainer.GetTextBoxes(column.FooterTemplate);
        for (int i = 0; i < textBoxes.Count; i++)
        {
            textBoxes[i].RefreshBoundFields(fields);
            cellTextBoxes[i].Text = textBoxes[i].Text;
            if (string.IsNullOrEmpty(cellTextBoxes[i].Text))
            {
                cellTextBoxes[i].Text = Translator.GetString(StringDecoder.Decode(-653588152));
                textBoxes[i].Text = Translator.GetString(StringDecoder.Decode(-653588152));
            }
        }
    }

    /// <summary>
    /// Copies into a table built without a default structure, so no extra column or row is mixed
    /// into the copy.
    /// </summary>
    public override object Clone()
    {
        return CopyDataTo(new DesignTable(false));
    }

    /// <summary>
    /// A translated label, followed by the capitalized source table between fixed delimiters when
    /// one is set.
    /// </summary>
    public string Name
    {
        get
        {
            string text = Translator.GetString(StringDecoder.Decode(-653588196));
            if (string.IsNullOrWhiteSpace(SourceTable))
            {
                return text;
            }
            return text + StringDecoder.Decode(-653588184) + Str.ToFirstUpper(SourceTable) + StringDecoder.Decode(-653588190);
        }
    }

    /// <summary>
    /// Returns a new editor widget on each call.
    /// </summary>
    public IPageView View()
    {
        return new TableEditorWidget();
    }

    private void OnColumnTemplateChanged(int columnIndex, TableRowType rowType)
    {
        ColumnTemplateChanged?.Invoke(this, new TableRowEventArgs(columnIndex, rowType));
    }

    /// <summary>
    /// Sync is also skipped while the top-most object is a Form that is not allocated yet. When
    /// TopMost is not a Form, only the flag decides.
    /// </summary>
    private bool IsSyncSuppressed()
    {
        if (suppressSync)
        {
            return true;
        }
        Form form = TopMost as Form;
        return form != null && !form.IsAllocated;
    }
}
