namespace Warehouse.Business.Documents
{
	/// <summary>A document whose form binds fields that only its data names (such as a CRM activity's own fields), besides its mapped members.</summary>
	public interface IDynamicBindableFieldsProvider
	{
		/// <summary>The fields by the names the form binds them under, with their values.</summary>
		Dictionary<string, object> GetDynamicBindableFields ();
	}
}
