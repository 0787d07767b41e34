using System.Collections.Generic;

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
	}
}
