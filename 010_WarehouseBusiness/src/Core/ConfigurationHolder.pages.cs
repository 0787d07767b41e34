using Mono.Addins;

namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		Dictionary<Type, IConfigurationAddin> addins;

		/// <summary>
		/// The settings of the add-ins, by the type of each: one of each registered at
		/// /Warehouse/Business/Config, made and loaded at the first read once the add-ins are up.
		/// </summary>
		public Dictionary<Type, IConfigurationAddin> Addins
		{
			get
			{
				if (addins != null || !AddinManager.IsInitialized)
					return addins ?? new Dictionary<Type, IConfigurationAddin> ();

				addins = new Dictionary<Type, IConfigurationAddin> ();
				foreach (IConfigurationAddin addin in AddinManager.GetExtensionObjects<IConfigurationAddin> ("/Warehouse/Business/Config", false)) {
					(addin as ConfigurationBase)?.Load (this);
					addins [addin.GetType ()] = addin;
				}
				return addins;
			}
		}
	}
}
