using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// Lets through the rows whose field holds the value chosen from a list of values with their
	/// names; the value marked invalid (such as an "all" entry) lets every row through.
	/// </summary>
	public class FilterChoose<T> : FilterBase
	{
		public FilterChoose (bool constantVisibility, bool columnVisible, KeyValuePair<T, string> [] choices, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
			filterLogic = DataFilterLogic.Equal;
			Choices = choices ?? new KeyValuePair<T, string> [0];
			Value = Choices.Length > 0 ? Choices [0].Key : default;
		}

		public KeyValuePair<T, string> [] Choices { get; }

		/// <summary>The value chosen.</summary>
		public T Value { get; set; }

		/// <summary>The value that chooses nothing and lets every row through.</summary>
		public T InvalidValue { get; set; }

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (Value);
			ret.IsValid = !EqualityComparer<T>.Default.Equals (Value, InvalidValue);
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			Value = dataFilter.Values.Length > 0 && dataFilter.Values [0] is T value ? value : InvalidValue;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			return EqualityComparer<T>.Default.Equals (Value, InvalidValue) ?
				Translator.GetString ("Any values") :
				string.Format (Translator.GetString ("Values equal to \"{0}\""), Choices.FirstOrDefault (c => EqualityComparer<T>.Default.Equals (c.Key, Value)).Value ?? GetFieldText (Value));
		}

		public override void Clear ()
		{
			base.Clear ();
			Value = InvalidValue;
		}
	}

	/// <summary>A choice among values numbered by int.</summary>
	public class FilterChoose : FilterChoose<int>
	{
		public FilterChoose (bool constantVisibility, bool columnVisible, KeyValuePair<int, string> [] choices, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, choices, filter, fNames)
		{
		}
	}
}
