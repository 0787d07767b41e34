using Newtonsoft.Json.Serialization;

namespace Warehouse.Sync.Common
{
	/// <summary>
	/// Reads the type names of serialized objects that name the assemblies the types were kept in
	/// before (other sites still write them) as the types of this program's assembly.
	/// </summary>
	public class TypeNameCustomAssemblySerializationBinder : DefaultSerializationBinder
	{
		private readonly HashSet<string> legacyAssemblyNames;

		public TypeNameCustomAssemblySerializationBinder (IEnumerable<string> legacyAssemblyNames)
		{
			this.legacyAssemblyNames = new HashSet<string> (legacyAssemblyNames);
		}

		public override Type BindToType (string assemblyName, string typeName)
		{
			return assemblyName != null && legacyAssemblyNames.Contains (assemblyName) ? typeof (Warehouse.Business.Operations.Operation).Assembly.GetType (typeName, true) :
				base.BindToType (assemblyName, typeName);
		}
	}
}
