using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose field is empty (the value true), or those whose field is not (false).</summary>
	public class FilterEmpty : FilterCompare
	{
		public FilterEmpty (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}

		public override string GetExplanation ()
		{
			return Value == null ? Translator.GetString ("Any values") :
				true.Equals (Value) ? Translator.GetString ("Empty values") : Translator.GetString ("Values that are not empty");
		}
	}
}
