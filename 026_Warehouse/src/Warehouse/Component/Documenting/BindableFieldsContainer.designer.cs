using System.Collections;
using System.Collections.Generic;
using Warehouse.Business.Documents;

namespace Warehouse.Component.Documenting
{
	public partial class BindableFieldsContainer
	{
		/// <summary>The fields of a document's mapped members, and those members.</summary>
		public BindableFieldsContainer (object document) : this (CustomFormProvider.GetFormFields (document))
		{
			if (document != null)
				FormMembers = Warehouse.Business.Documents.FormMembers.GetInstance (document.GetType ()).ByField;
		}

		/// <summary>The members that feed the fields, by field; empty for fields given by value.</summary>
		public Dictionary<string, FormMember> FormMembers { get; } = new Dictionary<string, FormMember> ();

		/// <summary>The fields, each with its name (Key) and value (Value).</summary>
		public new IEnumerable<KeyValuePair<string, object>> Values => this;

		public bool TryGetValue (string field, ref object value)
		{
			bool found = base.TryGetValue (field, out object fieldValue);
			if (found)
				value = fieldValue;
			return found;
		}
	}

	public abstract partial class FormObject
	{
		/// <summary>The fields the object's template binds it to.</summary>
		public BindableFieldsContainer BindableFields { get; set; }

		/// <summary>The outermost container the object is in; the object itself when it is in none.</summary>
		public FormObject TopMost => Parent == null ? this : Parent.TopMost;

		/// <summary>
		/// Whether the object is in a table that shows the rows of a field; then
		/// <paramref name="inTable"/> is set and <paramref name="tableField"/> names that field.
		/// </summary>
		public bool IsInDataBoundTable (ref bool inTable, ref string tableField)
		{
			for (FormDrawableContainer parent = Parent; parent != null; parent = parent.Parent)
				if (parent is Table table && !string.IsNullOrEmpty (table.SourceTable)) {
					inTable = true;
					tableField = table.SourceTable;
					return true;
				}
			return false;
		}
	}

	public static partial class DocumentHelper
	{
		/// <summary>The fields the form fills in itself as it is drawn, by name.</summary>
		public static IDictionary Variables { get; } = new Hashtable {
			[Form.CurrentPageField] = "Current page",
			[Form.TotalPagesField] = "Total pages"
		};
	}
}
