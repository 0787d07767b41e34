using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose field lies between the two values chosen (either may be left open).</summary>
	public class FilterRange : FilterBase
	{
		public FilterRange (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
			filterLogic = DataFilterLogic.Between;
		}

		public object From { get; set; }
		public object To { get; set; }

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (From, To);
			ret.IsValid = From != null || To != null;
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			From = dataFilter.Values.Length > 0 ? dataFilter.Values [0] : null;
			To = dataFilter.Values.Length > 1 ? dataFilter.Values [1] : null;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			if (From == null && To == null)
				return Translator.GetString ("Any values");
			if (To == null)
				return string.Format (Translator.GetString ("Values from \"{0}\""), GetFieldText (From));
			if (From == null)
				return string.Format (Translator.GetString ("Values to \"{0}\""), GetFieldText (To));
			return string.Format (Translator.GetString ("Values from \"{0}\" to \"{1}\""), GetFieldText (From), GetFieldText (To));
		}

		public override void Clear ()
		{
			base.Clear ();
			From = null;
			To = null;
		}
	}
}
