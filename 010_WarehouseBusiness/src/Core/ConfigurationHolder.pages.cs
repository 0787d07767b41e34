using Mono.Addins;

namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		Dictionary<Type, IConfigurationAddin> addins;

		/// <summary>
		/// The settings of the add-ins, by the type of each: one of each registered at
		/// /Warehouse/Business/Config, made and loaded at the first read once the add-ins are up;
		/// one that fails to load is logged and left out.
		/// </summary>
		public Dictionary<Type, IConfigurationAddin> Addins
		{
			get
			{
				if (addins != null || !AddinManager.IsInitialized)
					return addins ?? new Dictionary<Type, IConfigurationAddin> ();

				addins = new Dictionary<Type, IConfigurationAddin> ();
				foreach (IConfigurationAddin addin in AddinManager.GetExtensionObjects<IConfigurationAddin> ("/Warehouse/Business/Config", false)) {
					try {
						(addin as ConfigurationBase)?.Load (this);
					} catch (Exception ex) {
						ErrorHandling.LogException (ex);
						continue;
					}
					addins [addin.GetType ()] = addin;
				}
				return addins;
			}
		}
	}
}
