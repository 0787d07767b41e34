using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose field is empty, or those whose field is not, as chosen.</summary>
	public class FilterEmpty : FilterBase
	{
		public FilterEmpty (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}

		/// <summary>True for the empty fields, false for the others; null lets every row through.</summary>
		public bool? Empty { get; set; }

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (Empty);
			ret.IsValid = Empty != null;
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			Empty = dataFilter.Values.Length > 0 ? dataFilter.Values [0] as bool? : null;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			return Empty == null ? Translator.GetString ("Any values") :
				Empty.Value ? Translator.GetString ("Empty values") : Translator.GetString ("Values that are not empty");
		}

		public override void Clear ()
		{
			base.Clear ();
			Empty = null;
		}
	}
}
