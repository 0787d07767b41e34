namespace Warehouse.Exchange.Exchangers
{
	/// <summary>The kinds of field the Story DBF files hold, by the type byte of a field's descriptor.</summary>
	internal enum RecordType
	{
		Undefined,
		TypeFloat,
		Integer,
		Double,
		Number,
		String,
		Byte,
		Date,
		DateTime,
		Logical
	}
}
