using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose field equals the value chosen.</summary>
	public class FilterCompare : FilterBase
	{
		public FilterCompare (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
			filterLogic = DataFilterLogic.Equal;
		}

		/// <summary>The value compared with; null lets every row through.</summary>
		public object Value { get; set; }

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (Value);
			ret.IsValid = Value != null;
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			Value = dataFilter.Values.Length > 0 ? dataFilter.Values [0] : null;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			return Value == null ?
				Translator.GetString ("Any values") :
				string.Format (Translator.GetString ("Values equal to \"{0}\""), GetFieldText (Value));
		}

		public override void Clear ()
		{
			base.Clear ();
			Value = null;
		}
	}
}
