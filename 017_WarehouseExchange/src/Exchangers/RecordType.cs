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

	internal partial class ItemsFromStoryDataImporter
	{
		/// <summary>
		/// The item's measure from the MU field: the main measure, before a ';' that adds others,
		/// trimmed.
		/// </summary>
		private static string NormalizeCommon (string measureUnit)
		{
			return (measureUnit ?? string.Empty).Split (';') [0].Trim ();
		}
	}
}
