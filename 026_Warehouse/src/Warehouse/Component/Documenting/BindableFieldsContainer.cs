using System.Collections.Generic;
using System.Collections;
using Warehouse.Business.Documents;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// The values a form's objects show, by the field names the template binds them to
	/// (sourceField, sourceFormat). A field that isn't there reads as null.
	/// </summary>
	public partial class BindableFieldsContainer : Dictionary<string, object>
	{
		public BindableFieldsContainer ()
		{
		}

		public BindableFieldsContainer (IDictionary<string, object> fields) : base (fields)
		{
		}

		public new object this [string field]
		{
			get => field != null && TryGetValue (field, out object value) ? value : null;
			set => base [field] = value;
		}

		/// <summary>The fields of a document's mapped members, and those members.</summary>
		public BindableFieldsContainer (object document) : this (CustomFormProvider.GetFormFields (document))
		{
			Source = document;
			if (document != null)
				FormMembers = Warehouse.Business.Documents.FormMembers.GetInstance (document.GetType ()).ByField;
		}

		/// <summary>The document the fields were read from, when they were.</summary>
		public object Source { get; }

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
}
