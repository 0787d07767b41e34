using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose date and time compare with the moment chosen as the filter's logic says.</summary>
	public class FilterDateTimeCompare : FilterCompare
	{
		public FilterDateTimeCompare (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}

		public override string GetExplanation ()
		{
			return Value == null ? Translator.GetString ("Any values") :
				string.Format (Translator.GetString ("Compared with \"{0}\""), GetFieldText (Value));
		}
	}
}
