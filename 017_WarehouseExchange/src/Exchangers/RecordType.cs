using System.Text.RegularExpressions;

namespace Warehouse.Exchange.Exchangers
{
	internal partial class ItemsFromStoryDataImporter
	{
		/// <summary>The field types of the Story tables, by the type byte of their field descriptors.</summary>
		enum RecordType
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

		/// <summary>The text trimmed, with each run of white space as one space.</summary>
		static string NormalizeCommon (string value)
		{
			return Regex.Replace (value ?? string.Empty, @"\s+", " ").Trim ();
		}
	}
}
