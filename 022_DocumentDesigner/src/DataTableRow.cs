/*
 * A table row that works as a designer page: its display name and editor depend on whether it is
 * its parent table's header, its footer or a body row. Cloning runs inside a DesignScope.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

internal sealed class DataTableRow : TableRow, IDocumentPage
{
    public DataTableRow() { }
    public DataTableRow(IEnumerable<TableColumn> cols, BindableFieldsContainer bcont) : base(cols, bcont) { }
    public DataTableRow(XElement e, BindableFieldsContainer bcont) : base(e, bcont) { }
    public DataTableRow(int columns) : base(columns) { }

    public string Name
    {
        get
        {
            // Parent must be a Table, or this cast throws.
            Table parentTable = (Table)Parent;
            if (parentTable.Header == this) { return Translator.GetString(StringDecoder.Decode(-653588059)); }
            if (parentTable.Footer == this) { return Translator.GetString(StringDecoder.Decode(-653588152)); }
            // Body rows are numbered from one unless the table has a header and a non-empty source
            // table; for example, ParentPosition 2 shows as 3 without that header and 2 with it.
            var p = ParentPosition + (parentTable.HasHeader && !string.IsNullOrEmpty(parentTable.SourceTable) ? 0 : 1);
            return string.Format(StringDecoder.Decode(-653588020), Translator.GetString(StringDecoder.Decode(-653588166)), p);
        }
    }
    public IPageView View()
    {
        Table parentTable = (Table)Parent;
        if (parentTable.Header == this) { return new HeaderRowEditor(); }
        if (parentTable.Footer == this) { return new TableRowStyleBinder(); }
        return new NullEditor();
    }
    public override object Clone()
    {
        using (var scope = new DesignScope())
        {
            return base.Clone();
        }
    }
}
