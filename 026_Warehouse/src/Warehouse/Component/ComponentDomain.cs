using System.Reflection;

namespace Warehouse.Component
{
	/// <summary>
	/// Settings of the component library shared by the program.
	/// </summary>
	public static class ComponentDomain
	{
		/// <summary>
		/// The assembly whose module name prefixes the names of the shared images; they ship in
		/// this library.
		/// </summary>
		public static Assembly EntryAssembly { get; set; } = typeof (ComponentDomain).Assembly;
	}
}
