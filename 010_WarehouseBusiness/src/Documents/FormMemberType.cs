namespace Warehouse.Business.Documents
{
    /// <summary>
    /// What a document member mapped to a form field holds: a value to show (Default, Field,
    /// String, Primitive, Text, Constant, Localized, Member, Setter), the format of other
    /// fields (Format), the rows of a table (Table), the values of a table's footer (Footer) or
    /// a picture (Image, BinaryData).
    /// </summary>
    public enum FormMemberType
    {
        Default,
        Field,
        String,
        Primitive,
        Text,
        Constant,
        Localized,
        Format,
        Setter,
        Member,
        Table,
        Footer,
        Image,
        BinaryData
    }
}
