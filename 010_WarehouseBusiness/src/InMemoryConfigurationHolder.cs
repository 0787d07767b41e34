namespace Warehouse.Business {
	// A trivial in-memory configuration holder that loads no settings of its own.
	public class InMemoryConfigurationHolder : ConfigurationHolder {
		/// <summary>
		/// Left empty, so constructing this holder reads no stored settings.
		/// </summary>
		protected override void LoadConfigSettings() {
		}
	}
}
