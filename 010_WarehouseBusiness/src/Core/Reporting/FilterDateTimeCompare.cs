using System;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose date and time compare with the moment chosen as the filter's logic says.</summary>
	public class FilterDateTimeCompare : FilterBase
	{
		public FilterDateTimeCompare (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}

		/// <summary>The moment compared with; null lets every row through.</summary>
		public DateTime? Value { get; set; }

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (Value);
			ret.IsValid = Value != null;
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			Value = dataFilter.Values.Length > 0 ? dataFilter.Values [0] as DateTime? : null;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			return Value == null ? Translator.GetString ("Any values") :
				string.Format (Translator.GetString ("Compared with \"{0}\""), GetFieldText (Value.Value));
		}

		public override void Clear ()
		{
			base.Clear ();
			Value = null;
		}
	}
}
