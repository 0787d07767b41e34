namespace Warehouse.Exchange.Exchangers
{
	internal partial class DBFDataExporter
	{
		/// <summary>The dBase field types the exporter writes, by their type letter: C, D, F, L and N.</summary>
		enum CDataType
		{
			Character,
			Date,
			Float,
			Logical,
			Numeric
		}
	}
}
