using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose fields hold the text searched for.</summary>
	public class FilterFind : FilterBase
	{
		public FilterFind (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
			filterLogic = DataFilterLogic.Include;
		}

		public string Text { get; set; } = string.Empty;

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (Text);
			ret.IsValid = !string.IsNullOrEmpty (Text);
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			Text = dataFilter.Values.Length > 0 ? GetFieldText (dataFilter.Values [0]) : string.Empty;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			return string.IsNullOrEmpty (Text) ?
				Translator.GetString ("Any values") :
				string.Format (Translator.GetString ("Values containing \"{0}\""), Text);
		}

		public override void Clear ()
		{
			base.Clear ();
			Text = string.Empty;
		}
	}
}
