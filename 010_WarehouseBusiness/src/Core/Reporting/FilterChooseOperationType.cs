using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// A choice among the kinds of operation, after the entry (-1) that lets every kind through; the
	/// credit and debit notes, which correct other operations, only when asked for.
	/// </summary>
	public class FilterChooseOperationType : FilterChoose
	{
		public FilterChooseOperationType (bool constantVisibility, bool columnVisible, bool withCorrections, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, GetChoices (withCorrections), filter, fNames)
		{
			InvalidValue = -1;
		}

		static KeyValuePair<int, string> [] GetChoices (bool withCorrections)
		{
			return new [] { new KeyValuePair<int, string> (-1, Translator.GetString ("All")) }
				.Concat (System.Enum.GetValues (typeof (OperationType)).Cast<OperationType> ().Distinct ()
					.Where (type => type > OperationType.Unknown && (withCorrections || type != OperationType.CreditNote && type != OperationType.DebitNote))
					.Select (type => new KeyValuePair<int, string> ((int) type, Translator.GetOperationTypeGlobalName (type)))).ToArray ();
		}
	}
}
